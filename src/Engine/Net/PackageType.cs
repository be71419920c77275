/*
 * Tags each package kind with one byte, since the enum is byte-backed.
 */
namespace Belvavio.Engine.Net
{
    public enum PackageType : byte
    {
        EVENT = 0x57,
        DATA = 0x58
    }
}
