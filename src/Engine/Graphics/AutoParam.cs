/*
 * Lists automatic parameter kinds, with NONE at zero as the default value.
 */
namespace Belvavio.Engine.Graphics
{
    public enum AutoParam
    {
        NONE,
        WORLD_VIEW_PROJ,
        OBJECT_WORLD,
        OBJECT_SKINNING,
        CAMERA_WORLD,
        CAMERA_VIEW,
        CAMERA_VIEW_PROJ,
        LIGHT_DIRECTIONAL,
        TIME,
        SIN_TIME,
        COS_TIME,
        CAMERA_PROJ,
        /// <summary>
        /// COUNT takes the value 12, one past CAMERA_PROJ, which equals the number of entries
        /// before it.
        /// </summary>
        COUNT
    }
}
