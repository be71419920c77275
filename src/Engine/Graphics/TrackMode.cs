/*
 * Names two track modes, LOOP at 0 and HOLD at 1.
 */
namespace Belvavio.Engine.Graphics
{
    public enum TrackMode
    {
        LOOP,
        HOLD
    }
}
