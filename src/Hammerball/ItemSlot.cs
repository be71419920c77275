/*
 * Six item slots numbered 0 to 5; COUNT equals 6, the number of slots.
 */
namespace Belvavio.Hammerball
{
    public enum ItemSlot
    {
        LEFT_HAND,
        RIGHT_HAND,
        HELMET,
        LEFT_SHOULDER,
        RIGHT_SHOULDER,
        ACCESSORY,
        COUNT
    }
}
