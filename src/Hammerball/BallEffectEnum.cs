/*
 * Gives each ball effect an explicit integer from 0 to 10, so the values stay fixed even if
 * entries are reordered.
 */
namespace Belvavio.Hammerball
{
    public enum BallEffectEnum
    {
        NONE = 0,
        PASS = 1,
        SHOOT = 2,
        PUSH = 3,
        PULL = 4,
        ALLEYOOP = 5,
        CHARGED_ALLEYOOP = 6,
        INTERCEPT = 7,
        MIRROR_SHOT = 8,
        CURVE_BALL = 9,
        CHARGED_SHOT = 10
    }
}
