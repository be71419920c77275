/*
 * Three controller kinds: NONE, which is zero and the default, then HUMAN and AI.
 */
namespace Belvavio.Hammerball
{
    public enum ControllerType
    {
        NONE,
        HUMAN,
        AI
    }
}
