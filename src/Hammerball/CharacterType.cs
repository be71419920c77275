/*
 * Byte-backed character types starting with ANT at 0; COUNT equals 12, the number of entries
 * before it.
 */
namespace Belvavio.Hammerball
{
    public enum CharacterType : byte
    {
        ANT,
        PLATE,
        BIRDIE,
        SHARKY,
        REDDEMON,
        AMAZON,
        FISHY,
        PIXIE,
        ELEPHANT,
        SCUBA,
        MONEY,
        DARKO,
        COUNT
    }
}
