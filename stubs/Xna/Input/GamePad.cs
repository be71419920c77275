// Stands in for XNA 3.1's GamePad: the four pads are those InputScript builds from its lines.
namespace Microsoft.Xna.Framework.Input
{
    public static class GamePad
    {
        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            return InputScript.Pads[(int)playerIndex];
        }

        // Accepted and ignored: the stand-in pads do not rumble.
        public static bool SetVibration(PlayerIndex playerIndex, float leftMotor, float rightMotor)
        {
            return true;
        }
    }
}
