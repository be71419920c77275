/*
 * Turns per-player gamepad state, plus a few keyboard keys, into at most one menu Action per
 * player per update. GuiInput owns one XController for each of the four PlayerIndex values.
 * GatherXInput must run each frame before GetControllerAction, because Update clears the stored
 * action and rebuilds it from the current and previous pad states supplied by Application. The
 * checks run in a fixed order and each match overwrites the last, so later checks win: trigger
 * movement beats bumpers, bumpers beat directional input, and directional input beats face buttons
 * and the right stick.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Belvavio.Engine.Core;

namespace Belvavio.Engine.Gui
{
    public class GuiInput
    {
        /// <summary>
        /// Result of one controller update; NONE means no check matched on that pass.
        /// </summary>
        public enum Action
        {
            NONE,
            DOWN,           // left down
            UP,             // left up
            LEFT,           // left left
            RIGHT,          // left right
            SELECT,         // A
            BACK,           // B
            START,          // start
            RS_LEFT,        // right left
            RS_RIGHT,       // right right
            RS_UP,          // right up
            RS_DOWN,        // right down
            LEFT_BUMPER,    // LB
            RIGHT_BUMPER,   // RB
            X,              // X
            Y,              // Y
            LEFT_TRIGGER,   // LT
            RIGHT_TRIGGER   // RT
        };

        /**************************/
        // INPUT
        /**************************/

        XController[] xControllers = new XController[4];

        /// <summary>
        /// Slot order follows the PlayerIndex numbering, One through Four as 0 through 3, which
        /// every accessor relies on when it casts the index to int.
        /// </summary>
        public GuiInput()
        {
            xControllers[0] = new XController(PlayerIndex.One);
            xControllers[1] = new XController(PlayerIndex.Two);
            xControllers[2] = new XController(PlayerIndex.Three);
            xControllers[3] = new XController(PlayerIndex.Four);
        }

        /// <summary>
        /// Returns the value cached during the last GatherXInput for that player, not a fresh read
        /// of the pad.
        /// </summary>
        public float LeftTriggerValue(PlayerIndex index)
        {
            return xControllers[(int)index].LeftTriggerValue;
        }


        public float RightTriggerValue(PlayerIndex index)
        {
            return xControllers[(int)index].RightTriggerValue;
        }

        public void GatherXInput(PlayerIndex index, float dt)
        {
            xControllers[(int)index].Update(dt);
        }

        public Action GetControllerAction(PlayerIndex index)
        {
            return xControllers[(int)index].Action;
        }

        /// <summary>
        /// Per-player state: edge detection for buttons, a latch for the right stick, and
        /// hold-to-repeat timers for the left stick and D-pad.
        /// </summary>
        private class XController
        {
            public Action Action
            {
                get { return action; }
            }

            public float LeftTriggerValue
            {
                get { return leftTriggerValue; }
            }

            public float RightTriggerValue
            {
                get { return rightTriggerValue; }
            }
            PlayerIndex index;
            GamePadState lastState;
            /// <summary>
            /// Keyboard history is kept per controller and only updated in Update, so key edges for
            /// an instance depend on that instance being updated every frame.
            /// </summary>
            KeyboardState lastKeyState;
            Action action;
            float time;
            /// <summary>
            /// Seconds each left-stick axis has been held past 0.5; reset to zero once that axis
            /// drops back.
            /// </summary>
            Vector2 leftStickHoldTimer = Vector2.Zero;
            /// <summary>
            /// Seconds since the last repeated direction on each axis, counted only after the hold
            /// passes 0.5 s.
            /// </summary>
            Vector2 leftStickIterationTimer = Vector2.Zero;
            float leftTriggerValue;
            float rightTriggerValue;
            /// <summary>
            /// Set after a right-stick action fires; it blocks further right-stick actions until
            /// the stick returns near centre.
            /// </summary>
            bool rightWaitCenter = false;

            public XController(PlayerIndex index)
            {
                this.index = index;
            }

            public void Update(float dt)
            {
                // Cleared first so an action lasts for exactly one update.
                action = Action.NONE;
                time += dt;

                if (time > .5f)
                {
                    time = 0;
                }
                GamePadState state = Application.GetGamePadState(index);
                lastState = Application.GetPrevGamePadState(index);
                KeyboardState keyState = Keyboard.GetState();

                Vector2 rightStick = state.ThumbSticks.Right;

                // Firing needs length squared above 0.5 (length about 0.71), but re-arming needs
                // length below 0.5 (squared 0.25), so a stick resting near the edge does not
                // retrigger.
                if (rightWaitCenter)
                {
                    if (rightStick.LengthSquared() < .5f * .5f)
                    {
                        rightWaitCenter = false;
                    }
                }
                else
                {
                    if (rightStick.LengthSquared() > .5f)
                    {

                        // Direction is tested on the unit vector, so only pushes within about 37
                        // degrees of an axis count. Example: (0.9, 0.1) has length squared 0.82,
                        // normalises to x ≈ 0.99 and gives RS_RIGHT; the diagonal (0.6, 0.6)
                        // normalises to 0.71 on both axes, matches nothing and leaves the latch
                        // unset.
                        rightStick.Normalize();
                        float rightX = Vector2.Dot(Vector2.UnitX, rightStick);
                        if (rightX > .8f)
                        {
                            action = Action.RS_RIGHT;
                            rightWaitCenter = true;
                        }
                        else if (rightX < -.8f)
                        {
                            action = Action.RS_LEFT;
                            rightWaitCenter = true;
                        }
                        else
                        {
                            float rightY = Vector2.Dot(Vector2.UnitY, rightStick);
                            if (rightY > .8f)
                            {
                                action = Action.RS_UP;
                                rightWaitCenter = true;
                            }
                            else if (rightY < -.8f)
                            {
                                action = Action.RS_DOWN;
                                rightWaitCenter = true;
                            }
                        }
                    }
                }

                // START fires when the pad button goes down or when S is released on the keyboard,
                // whereas Enter and B fire on key press.
                if ((state.Buttons.Start == ButtonState.Pressed && lastState.Buttons.Start == ButtonState.Released) ||
                    keyState.IsKeyUp(Keys.S) && lastKeyState.IsKeyDown(Keys.S))
                {
                    action = Action.START;
                }

                if ((state.Buttons.A == ButtonState.Pressed && lastState.Buttons.A == ButtonState.Released) ||
                    keyState.IsKeyDown(Keys.Enter) && lastKeyState.IsKeyUp(Keys.Enter))
                {
                    action = Action.SELECT;
                }

                if ((state.Buttons.B == ButtonState.Pressed && lastState.Buttons.B == ButtonState.Released) ||
                    keyState.IsKeyDown(Keys.B) && lastKeyState.IsKeyUp(Keys.B))
                {
                    action = Action.BACK;
                }

                if (state.Buttons.X == ButtonState.Pressed && lastState.Buttons.X == ButtonState.Released)
                {
                    action = Action.X;
                }
                if (state.Buttons.Y == ButtonState.Pressed && lastState.Buttons.Y == ButtonState.Released)
                {
                    action = Action.Y;
                }

                // The previous frame's stick gets the same D-pad override as the current one, so a
                // D-pad press counts as a fresh crossing of 0.5.
                Vector2 lastLeftStick = lastState.ThumbSticks.Left;
                lastLeftStick.X = lastState.DPad.Right == ButtonState.Pressed ? 1f : lastLeftStick.X;
                lastLeftStick.X = lastState.DPad.Left == ButtonState.Pressed ? -1f : lastLeftStick.X;

                Vector2 leftStick = state.ThumbSticks.Left;
                {
                    //Controller
                    leftStick.X = state.DPad.Right == ButtonState.Pressed ? 1f : leftStick.X;
                    // Left is applied after Right, so if both D-pad directions read pressed, Left
                    // wins.
                    leftStick.X = state.DPad.Left == ButtonState.Pressed ? -1f : leftStick.X;

                    // Crossing 0.5 from below fires at once; staying past 0.5 for more than 0.5 s
                    // then repeats about every 0.15 s. At 60 updates per second, a held right
                    // fires on the first frame. The hold timer passes 0.5 s after 31 frames, and
                    // the repeat timer passes 0.15 s about ten frames later, then again about
                    // every ten frames.
                    if (Math.Abs(leftStick.X) > .5f)
                    {
                        leftStickHoldTimer.X += dt;
                        if (Math.Abs(lastLeftStick.X) < .5f)
                        {
                            action = leftStick.X > 0 ? Action.RIGHT : Action.LEFT;
                            time = 0f;
                            leftStickIterationTimer.X = 0;
                        }
                        else if (leftStickHoldTimer.X > 0.5f)
                        {
                            leftStickIterationTimer.X += dt;
                            if (leftStickIterationTimer.X > 0.15f)
                            {
                                action = leftStick.X > 0 ? Action.RIGHT : Action.LEFT;
                                time = 0f;
                                leftStickIterationTimer.X = 0;
                            }
                        }
                    }
                    else
                    {
                        leftStickHoldTimer.X = 0;
                    }

                    leftStick.Y = state.DPad.Up == ButtonState.Pressed ? 1.0f : leftStick.Y;
                    leftStick.Y = state.DPad.Down == ButtonState.Pressed ? -1f : leftStick.Y;

                    lastLeftStick.Y = lastState.DPad.Up == ButtonState.Pressed ? 1.0f : lastLeftStick.Y;
                    lastLeftStick.Y = lastState.DPad.Down == ButtonState.Pressed ? -1f : lastLeftStick.Y;

                    // Same press-then-repeat rule as the X axis; with the stick diagonal both axes
                    // run, and a Y result overwrites an X action fired in the same update.
                    if (Math.Abs(leftStick.Y) > .5f)
                    {
                        leftStickHoldTimer.Y += dt;
                        if (Math.Abs(lastLeftStick.Y) < .5f)
                        {
                            action = leftStick.Y > 0 ? Action.UP : Action.DOWN;
                            time = 0f;
                            leftStickIterationTimer.Y = 0;
                        }
                        else if (leftStickHoldTimer.Y > 0.5f)
                        {
                            leftStickIterationTimer.Y += dt;
                            if (leftStickIterationTimer.Y > 0.15f)
                            {
                                action = leftStick.Y > 0 ? Action.UP : Action.DOWN;
                                time = 0f;
                                leftStickIterationTimer.Y = 0;
                            }
                        }
                    }
                    else
                    {
                        leftStickHoldTimer.Y = 0;
                    }
                }

                // Bumpers fire on release: the button reads released now but differed last frame.
                if (state.Buttons.LeftShoulder == ButtonState.Released &&
                    lastState.Buttons.LeftShoulder != state.Buttons.LeftShoulder)
                {
                    action = Action.LEFT_BUMPER;
                    time = 0f;
                }

                if (state.Buttons.RightShoulder == ButtonState.Released &&
                   lastState.Buttons.RightShoulder != state.Buttons.RightShoulder)
                {
                    action = Action.RIGHT_BUMPER;
                    time = 0f;
                }

                // Compares against the value cached here on the previous update, not the previous
                // pad state. Any trigger movement, pressing or letting go, therefore yields
                // LEFT_TRIGGER on each update where the value changes, overriding all earlier
                // actions.
                if (leftTriggerValue < state.Triggers.Left || leftTriggerValue > state.Triggers.Left)
                {
                    action = Action.LEFT_TRIGGER;
                }

                // Checked last, so a moving right trigger takes precedence over everything,
                // including the left trigger.
                if (rightTriggerValue < state.Triggers.Right || rightTriggerValue > state.Triggers.Right)
                {
                    action = Action.RIGHT_TRIGGER;
                }

                leftTriggerValue = state.Triggers.Left;
                rightTriggerValue = state.Triggers.Right;

                lastKeyState = keyState;
            }
        }
    }
}
