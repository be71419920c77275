/*
 * Byte-backed styles; COUNT is 4, counting only the entries above it, while CUSTOM follows at 5.
 */
namespace Belvavio.Hammerball
{
    public enum FightingStyleType : byte
    {
        DUAL_WIELD,
        MACE,
        SPEAR,
        SHIELD,
        COUNT,
        CUSTOM
    }
}
