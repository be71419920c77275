/*
 * Teams with explicit values NONE 0, BLUE 1 and RED 2; NONE is also the default value.
 */
namespace Belvavio.Hammerball
{
    public enum TeamEnum
    {
        NONE = 0,
        BLUE = 1,
        RED = 2
    }
}
