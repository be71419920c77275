/*
 * Byte-backed values MALE 0, FEMALE 1 and CUSTOM 2; COUNT equals 3.
 */
namespace Belvavio.Hammerball
{
    public enum Sex : byte
    {
        MALE,
        FEMALE,
        CUSTOM,
        COUNT
    }
}
