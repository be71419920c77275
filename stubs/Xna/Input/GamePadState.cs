// Stands in for XNA 3.1's GamePadState and its parts (buttons, d-pad, thumbsticks, triggers).
// default(GamePadState) is disconnected with everything released and centred; so is a state built
// with the public constructor. Only InputScript makes connected states.
namespace Microsoft.Xna.Framework.Input
{
    /// <summary>
    /// XNA's GamePadState also has PacketNumber and a constructor taking GamePadThumbSticks,
    /// GamePadTriggers, GamePadButtons and GamePadDPad; this stub has neither.
    /// </summary>
    public struct GamePadState
    {
        private readonly bool isConnected;
        private readonly Buttons buttons;
        private readonly Vector2 leftStick;
        private readonly Vector2 rightStick;
        private readonly float leftTrigger;
        private readonly float rightTrigger;

        public GamePadState(Vector2 leftThumbStick, Vector2 rightThumbStick, float leftTrigger, float rightTrigger, params Buttons[] buttons)
            : this(false, leftThumbStick, rightThumbStick, leftTrigger, rightTrigger, Combine(buttons))
        {
        }

        internal GamePadState(bool isConnected, Vector2 leftThumbStick, Vector2 rightThumbStick, float leftTrigger, float rightTrigger, Buttons buttons)
        {
            this.isConnected = isConnected;
            this.buttons = buttons;
            this.leftStick = new Vector2(Clamp(leftThumbStick.X, -1f), Clamp(leftThumbStick.Y, -1f));
            this.rightStick = new Vector2(Clamp(rightThumbStick.X, -1f), Clamp(rightThumbStick.Y, -1f));
            this.leftTrigger = Clamp(leftTrigger, 0f);
            this.rightTrigger = Clamp(rightTrigger, 0f);
        }

        public bool IsConnected
        {
            get { return this.isConnected; }
        }

        public GamePadButtons Buttons
        {
            get { return new GamePadButtons(this.buttons); }
        }

        public GamePadDPad DPad
        {
            get
            {
                return new GamePadDPad(Get(this.buttons, Input.Buttons.DPadUp), Get(this.buttons, Input.Buttons.DPadDown),
                    Get(this.buttons, Input.Buttons.DPadLeft), Get(this.buttons, Input.Buttons.DPadRight));
            }
        }

        public GamePadThumbSticks ThumbSticks
        {
            get { return new GamePadThumbSticks(this.leftStick, this.rightStick); }
        }

        public GamePadTriggers Triggers
        {
            get { return new GamePadTriggers(this.leftTrigger, this.rightTrigger); }
        }

        public bool IsButtonDown(Buttons button)
        {
            return (this.buttons & button) == button;
        }

        public bool IsButtonUp(Buttons button)
        {
            return (this.buttons & button) != button;
        }

        internal static ButtonState Get(Buttons set, Buttons button)
        {
            return (set & button) == button ? ButtonState.Pressed : ButtonState.Released;
        }

        private static Buttons Combine(Buttons[] buttons)
        {
            Buttons set = 0;
            if (buttons != null)
            {
                foreach (Buttons button in buttons)
                {
                    set |= button;
                }
            }
            return set;
        }

        private static float Clamp(float value, float min)
        {
            return value < min ? min : (value > 1f ? 1f : value);
        }
    }

    /// <summary>
    /// XNA's GamePadButtons also has LeftStick, RightStick and BigButton; here those buttons can
    /// only be read with GamePadState.IsButtonDown or IsButtonUp.
    /// </summary>
    public struct GamePadButtons
    {
        private readonly Buttons buttons;

        public GamePadButtons(Buttons buttons)
        {
            this.buttons = buttons;
        }

        public ButtonState A { get { return GamePadState.Get(this.buttons, Buttons.A); } }
        public ButtonState B { get { return GamePadState.Get(this.buttons, Buttons.B); } }
        public ButtonState X { get { return GamePadState.Get(this.buttons, Buttons.X); } }
        public ButtonState Y { get { return GamePadState.Get(this.buttons, Buttons.Y); } }
        public ButtonState Start { get { return GamePadState.Get(this.buttons, Buttons.Start); } }
        public ButtonState Back { get { return GamePadState.Get(this.buttons, Buttons.Back); } }
        public ButtonState LeftShoulder { get { return GamePadState.Get(this.buttons, Buttons.LeftShoulder); } }
        public ButtonState RightShoulder { get { return GamePadState.Get(this.buttons, Buttons.RightShoulder); } }
    }

    public struct GamePadDPad
    {
        private readonly ButtonState up;
        private readonly ButtonState down;
        private readonly ButtonState left;
        private readonly ButtonState right;

        public GamePadDPad(ButtonState upValue, ButtonState downValue, ButtonState leftValue, ButtonState rightValue)
        {
            this.up = upValue;
            this.down = downValue;
            this.left = leftValue;
            this.right = rightValue;
        }

        public ButtonState Up { get { return this.up; } }
        public ButtonState Down { get { return this.down; } }
        public ButtonState Left { get { return this.left; } }
        public ButtonState Right { get { return this.right; } }
    }

    public struct GamePadThumbSticks
    {
        private readonly Vector2 left;
        private readonly Vector2 right;

        public GamePadThumbSticks(Vector2 leftThumbstick, Vector2 rightThumbstick)
        {
            this.left = leftThumbstick;
            this.right = rightThumbstick;
        }

        public Vector2 Left { get { return this.left; } }
        public Vector2 Right { get { return this.right; } }
    }

    public struct GamePadTriggers
    {
        private readonly float left;
        private readonly float right;

        public GamePadTriggers(float leftTrigger, float rightTrigger)
        {
            this.left = leftTrigger;
            this.right = rightTrigger;
        }

        public float Left { get { return this.left; } }
        public float Right { get { return this.right; } }
    }
}
