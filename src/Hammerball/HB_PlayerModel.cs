// Bone slots of a player model: indices into the six-name bone arrays of HB_Item, numbered like
// ItemSlot because HB_Player.EquipItem indexes the same arrays by (int)ItemSlot.
namespace Belvavio.Hammerball
{
    /// <summary>
    /// BONE_LENGTH is 6, the size of every bone-name array.
    /// </summary>
    public enum HB_PlayerModel
    {
        BONE_LEFT_WEAPON_ATTACH,    // ItemSlot.LEFT_HAND
        BONE_RIGHT_WEAPON_ATTACH,   // ItemSlot.RIGHT_HAND
        BONE_HEAD,                  // ItemSlot.HELMET
        BONE_LEFT_SHOULDER,         // ItemSlot.LEFT_SHOULDER
        BONE_RIGHT_SHOULDER,        // ItemSlot.RIGHT_SHOULDER
        BONE_ROOT,                  // ItemSlot.ACCESSORY
        BONE_LENGTH
    }
}
