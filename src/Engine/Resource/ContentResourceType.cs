/*
 * Enumerates content resource kinds in order, from BIN at 0 through UNKNOWN at 17.
 */
namespace Belvavio.Engine.Resource
{
    public enum ContentResourceType
    {
        BIN,
        MESH,
        ANIM,
        BONE,
        MATERIAL,
        COLLISION,
        PARTICLE_SYSTEM,
        GUI_SCREEN,
        LEVEL,
        FIGHTING_STYLE,
        WEAPON_DB,
        ITEM_DB,
        CHARACTER_TEMPLATE,
        DATA,
        CREATURE,
        SFX,
        DYNAMIC_WAVE,
        UNKNOWN,
        /// <summary>
        /// COUNT equals 18, one past UNKNOWN, so it counts every kind including UNKNOWN.
        /// </summary>
        COUNT
    }
}
