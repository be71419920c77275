/*
 * Lists four ball states, with NONE at zero as the default value.
 */
namespace Belvavio.Hammerball
{
    public enum BallStateEnum
    {
        NONE,
        INGOAL,
        INPLAY,
        INLAUNCH
    }
}
