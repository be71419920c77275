/*
 * Turns one gamepad's input into actions for the team player it currently drives. Each Update
 * reads the pad and decays any active rumble. When the match is running and the player is free to
 * act, it sets the movement target from the camera-relative left stick and changes the player's
 * state machine on button presses and holds. The shoulder buttons swap this controller with a
 * teammate's, picked by distance to the ball or by AI control, and Start toggles the shared pause.
 * Button edges come from comparing Gps with OldGps, which is saved only at the end of Update.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Belvavio.Engine.Core;
using Belvavio.Engine.Graphics;
using Belvavio.Hammerball;


namespace Belvavio.Hammerball
{
    public class HB_PlayerController : SceneObjectController
    {
        /// <summary>
        /// The physical pad this controller reads and rumbles. It also sets the arrow color.
        /// </summary>
        public PlayerIndex Controller;
        public GamePadState OldGps;
        public GamePadState Gps;
        Vector2 LeftStick;

        HB_Player PlayerClosestToBall;
        HB_Player PlayerFarthestFromBall;
        HB_Player PlayerInTheMiddle;
        HB_Player PlayerToSwitchTo;

        /// <summary>
        /// Running minimum and maximum for the teammate scan on a shoulder press. Both are reset to
        /// these starting values after each scan.
        /// </summary>
        float PlayerClosestToBallDistance = 100.0f;
        float PlayerFarthestFromBallDistance = 0.0f; 

        /// <summary>
        /// Set when the previous frame's input matched no button case. A still stick on the next
        /// frame then drops the player to idle.
        /// </summary>
        bool NoButtonsDown;

        /// <summary>
        /// Holds this player's controller during a swap so the two controllers can be exchanged.
        /// </summary>
        SceneObjectController TempController;
        
public int Kills;
public int Goals;
        public bool smashed;

        public ControllerType controllerType = ControllerType.HUMAN;

        //VIBRATION
        public float LeftMotor;
        public float RightMotor;
        public float DiminishingFactor;
        public bool VibrationIsActive;

        //Arrow
        public Color ArrowColor = Color.White;
        #region initial constructor
        public HB_PlayerController(PlayerIndex controller)
        {
            Controller = controller;
            //Arrow Switch
            switch (Controller)
            {
                case PlayerIndex.One:
                    ArrowColor = Color.LimeGreen;
                    break;
                case PlayerIndex.Two:
                    ArrowColor = Color.Orange;
                    break;
                case PlayerIndex.Three:
                    ArrowColor = Color.Magenta;
                    break;
                case PlayerIndex.Four:
                    ArrowColor = Color.Gray;
                    break;
                default:
                    ArrowColor = Color.White;
                    break;
            }
        }
        #endregion
        #region Activated Vibration
        /// <summary>
        /// Starts a rumble that Update shrinks each frame by multiplying both motors by dim. It
        /// ends only when both motors fall to 0.1 or less, which needs a dim below 1 when the
        /// starting values are above 0.1.
        /// </summary>
        public void ActivateVibration(float left, float right, float dim)
        {
            VibrationIsActive = true;
            LeftMotor = left;
            RightMotor = right;
            DiminishingFactor = dim;
        }
        #endregion

        #region Controller Updates
        public override void Update(SceneObject player, float dt)
        {
            
            Gps = Application.GetGamePadState(Controller);
            //Vibration Controller commands
            if (VibrationIsActive)
            {
                // The decay is geometric. With 1.0 and dim 0.9 the motors go 0.9, 0.81 and so on,
                // reaching 0.1 or less after 22 frames, when everything is set to zero.
                LeftMotor *= DiminishingFactor;
                RightMotor *= DiminishingFactor;
                if (LeftMotor <= 0.1f && RightMotor <= 0.1f)
                {
                    DiminishingFactor = 0;
                    LeftMotor = 0;
                    RightMotor = 0;
                    VibrationIsActive = false;
                }
                // With the rules' vibration option off, the motors still decay but the values are
                // never sent to the pad.
                if (HB_Rules.Instance.Vibration == true)
                {
                    GamePad.SetVibration(Controller, LeftMotor, RightMotor);
                }
            }
            else
            {
                // Sent every frame while no rumble is active, which keeps the motors off.
                GamePad.SetVibration(Controller, 0, 0);
            }
            LeftStick = Gps.ThumbSticks.Left;
            // Input moves the player only while it is alive and the match has started, is not
            // paused and is past the countdown.
            if (!(player as HB_Player).Dead && HB_Rules.Instance.StartCountDown == false && HB_Rules.Instance.Pause == false && HB_Rules.Instance.GameStarted == true)
            {
                // The player can act unless it is in the Cheer or Aww state or its main animation
                // is death, tackle or tackled_heavy. A finished main animation always allows
                // control.
                if ((((player as HB_Player).FSM.CurrentState != HB_State_Cheer.Instance && (player as HB_Player).FSM.CurrentState != HB_State_Aww.Instance) && (player as HB_Player).GetTrack((player as HB_Player).MainTrack).Name != "death" && (player as HB_Player).GetTrack((player as HB_Player).MainTrack).Name != "tackle" && ((player as HB_Player).GetTrack((player as HB_Player).MainTrack).Name != "tackled_heavy")) || ((player as HB_Player).GetTrack((player as HB_Player).MainTrack).Done))
                {
                    (player as HB_Player).Direction = new Vector3(LeftStick.X + player.WorldPosition.X, 0, player.WorldPosition.Z - LeftStick.Y);

                    // A squared length of 0.25 is a stick tilt of 0.5, and smaller tilts count as
                    // no movement. Direction becomes a target point (the camera-relative unit
                    // vector plus the world position), while LastKnownDirection keeps the unit
                    // direction.
                    if (LeftStick.LengthSquared() > .25f)
                    {
                        (player as HB_Player).FSM.ChangeState(HB_State_Move.Instance);
                        (player as HB_Player).Direction = TransformStickDirection(LeftStick);
                        (player as HB_Player).LastKnownDirection = (player as HB_Player).Direction;
                        (player as HB_Player).Direction += player.WorldPosition;
                        (player as HB_Player).LastKnownDirection.Normalize();
                    }
                    else
                    {
                        (player as HB_Player).Direction = player.WorldTransform.Backward;
                        // NoButtonsDown comes from the previous frame. Idle therefore follows one
                        // frame after all buttons are released, or at once when the current
                        // animation finishes.
                        if (NoButtonsDown || (player as HB_Player).GetTrack((player as HB_Player).MainTrack).Done)
                        {
                            (player as HB_Player).FSM.ChangeState(HB_State_Idle.Instance);
                        }
                    }

                    // Cleared here and set again only by the last else, so it records whether this
                    // frame matched any button case.
                    NoButtonsDown = false;

                    // The branches form a priority chain: A release, A hold, B release, B hold, Y
                    // press, X press. Only the first match acts this frame.
                    if (Gps.IsButtonUp(Buttons.A) && OldGps.IsButtonDown(Buttons.A))
                    {
                        if (HB_GameManager.Instance.Ball.Owner == (player as HB_Player) && HB_GameManager.Instance.Ball.IsCarried)
                        {
                            (player as HB_Player).FSM.ChangeState(HB_State_Pass.Instance);
                        }
                        else
                        {
                            (player as HB_Player).FSM.ChangeState(HB_State_Tackle.Instance);
                        }
                    
                    }
                    else if (Gps.IsButtonDown(Buttons.A) && OldGps.IsButtonDown(Buttons.A))
                    {
                        // Holding A with the ball charges a pass. Without the ball the player
                        // keeps tackling.
                        if (HB_GameManager.Instance.Ball.Owner == (player as HB_Player) && HB_GameManager.Instance.Ball.IsCarried)
                        {
                            (player as HB_Player).FSM.ChangeState(HB_State_Charge_Pass.Instance);
                        }
                        else
                        {
                            (player as HB_Player).FSM.ChangeState(HB_State_Tackle.Instance);
                        }
                    }
                    else if (Gps.IsButtonUp(Buttons.B) && OldGps.IsButtonDown(Buttons.B) && (player as HB_Player).SmashCooldown <= 0)
                    {
                        // Releasing B shoots with the ball or smashes without it, and clears the
                        // charge time. This works only once SmashCooldown has run out.
                        if (HB_GameManager.Instance.Ball.Owner == (player as HB_Player) && HB_GameManager.Instance.Ball.IsCarried)
                        {
                            (player as HB_Player).FSM.ChangeState(HB_State_Shoot.Instance);
                        }
                        else
                        {
                            (player as HB_Player).FSM.ChangeState(HB_State_Smash.Instance);
                        }
                        (player as HB_Player).ChargeTimer = 0.0f;
                    }
                    else if (Gps.IsButtonDown(Buttons.B) && OldGps.IsButtonDown(Buttons.B) && (player as HB_Player).SmashCooldown <= 0)
                    {
                        (player as HB_Player).ChargeTimer += dt;
                        // B must be held for more than 0.15 seconds of summed dt before charging
                        // starts. A quick tap falls through to the release case as a plain shot or
                        // smash.
                        if ((player as HB_Player).ChargeTimer > .15f)
                        {
                            (player as HB_Player).FSM.ChangeState(HB_State_Charge_Up.Instance);
                        }
                    }
                    else if (Gps.IsButtonDown(Buttons.Y) && OldGps.IsButtonUp(Buttons.Y))
                    {
                        (player as HB_Player).FSM.ChangeState(HB_State_Push.Instance);
                    }
                    else if (Gps.IsButtonDown(Buttons.X) && OldGps.IsButtonUp(Buttons.X))
                    {
                        (player as HB_Player).FSM.ChangeState(HB_State_Pull.Instance);
                    }
                    else
                    {
                        NoButtonsDown = true;
                    }
                }
            }
            // A fresh press of either shoulder button hands this controller to a teammate. It is
            // ignored while this player owns the ball or the game is paused.
            if ((Gps.IsButtonDown(Buttons.RightShoulder) && OldGps.IsButtonUp(Buttons.RightShoulder)) || (Gps.IsButtonDown(Buttons.LeftShoulder) && OldGps.IsButtonUp(Buttons.LeftShoulder)))
            {
                if (HB_GameManager.Instance.Ball.Owner != player)
                {
                    if (HB_Rules.Instance.Pause == false)
                    {
                        foreach (HB_Player data in (player as HB_Player).TeamMates)
                        {
                            // Dead teammates, and teammates 100 or more away from the ball, are
                            // never picked as closest.
                            if (Vector3.Distance(HB_GameManager.Instance.Ball.WorldPosition, data.WorldPosition) < PlayerClosestToBallDistance && (!data.Dead))
                            {
                                PlayerClosestToBall = data;
                                PlayerClosestToBallDistance = Vector3.Distance(HB_GameManager.Instance.Ball.WorldPosition, data.WorldPosition);
                            }
                        }
                        foreach (HB_Player data in (player as HB_Player).TeamMates)
                        {
                            if (Vector3.Distance(HB_GameManager.Instance.Ball.WorldPosition, data.WorldPosition) > PlayerFarthestFromBallDistance && (!data.Dead))
                            {
                                PlayerFarthestFromBall = data;
                                PlayerFarthestFromBallDistance = Vector3.Distance(HB_GameManager.Instance.Ball.WorldPosition, data.WorldPosition);
                            }
                        }
                        foreach (HB_Player data in (player as HB_Player).TeamMates)
                        {
                            if (data != PlayerClosestToBall && data != PlayerFarthestFromBall)
                            {
                                // Takes the last teammate in the list that is neither the closest
                                // nor the farthest.
                                PlayerInTheMiddle = data;
                            }
                        }
                        // The mode comes from the team's count in HB_Rules. A count of 1 uses the
                        // ball-distance rotation and 2 picks an AI teammate. Any other count
                        // leaves mode 0, and nothing is switched.
                        int mode = 0;
                        if ((player as HB_Player).TeamAssociation == TeamEnum.BLUE)
                        {
                            if (HB_Rules.Instance.BluePlayers == 1)
                            {
                                mode = 1;
                            }
                            else if (HB_Rules.Instance.BluePlayers == 2)
                            {
                                mode = 2;
                            }
                        }
                        else if ((player as HB_Player).TeamAssociation == TeamEnum.RED)
                        {
                            if (HB_Rules.Instance.RedPlayers == 1)
                            {
                                mode = 1;
                            }
                            else if (HB_Rules.Instance.RedPlayers == 2)
                            {
                                mode = 2;
                            }
                        }
                        PlayerToSwitchTo = null;
                        if (mode == 1)
                        {
                            // In the rotation, the closest player hands over to the middle
                            // teammate, or to the farthest when there is no separate middle one.
                            // The middle and farthest players both hand over to the closest.
                            if (player == PlayerClosestToBall)
                            {
                                if (PlayerInTheMiddle == null || player == PlayerInTheMiddle)
                                {
                                    PlayerToSwitchTo = PlayerFarthestFromBall;
                                }
                                else
                                {
                                    PlayerToSwitchTo = PlayerInTheMiddle;
                                }
                            }
                            else if (player == PlayerInTheMiddle)
                            {
                                PlayerToSwitchTo = PlayerClosestToBall;
                            }
                            else if (player == PlayerFarthestFromBall)
                            {
                                PlayerToSwitchTo = PlayerClosestToBall;
                            }
                        }
                        else if (mode == 2)
                        {
                            // Picks the last AI-controlled teammate in the list.
                            foreach (HB_Player data in (player as HB_Player).TeamMates)
                            {
                                if (data.controllerType == ControllerType.AI)
                                {
                                    PlayerToSwitchTo = data;
                                }
                                
                            }
                        }
                        if (PlayerToSwitchTo != null && (!PlayerToSwitchTo.Dead))
                        {
                            // Swaps the two controller objects and flips their controller types.
                            // Both players are then set to idle so neither keeps an action started
                            // under the other controller.
                            TempController = player.SceneController;
                            player.SceneController = PlayerToSwitchTo.SceneController;
                            (player as HB_Player).controllerType = ControllerType.AI;
                            PlayerToSwitchTo.SceneController = TempController;
                            PlayerToSwitchTo.controllerType = ControllerType.HUMAN;
                            (player as HB_Player).FSM.ChangeState(HB_State_Idle.Instance);
                            PlayerToSwitchTo.FSM.ChangeState(HB_State_Idle.Instance);
                            PlayerToSwitchTo.InitializeLabel();
                        }
                        // Only the distances are reset here. The chosen player references keep
                        // their values until the next scan overwrites them.
                        PlayerClosestToBallDistance = 100.0f;
                        PlayerFarthestFromBallDistance = 0.0f;
                    }
                }
            }
            // Start works only on the gameplay screen. During the countdown it can only unpause,
            // and only while the pause or controls menu is shown. Otherwise it toggles pause.
            if (Gps.IsButtonDown(Buttons.Start) && OldGps.IsButtonUp(Buttons.Start) && ScreenManager.Instance.ActiveScreen.Name == "GamePlayScreen")
            {
                //Pause
                if (HB_Rules.Instance.StartCountDown == true)
                {
                    if (HB_Rules.Instance.PauseGui.Root.GetChild("pause").Enabled == true || HB_Rules.Instance.PauseGui.Root.GetChild("hammerball_controls").Enabled == true)
                    {
                        HB_Rules.Instance.Pause = false;
                    }
                    else if (HB_Rules.Instance.Pause == true)
                    {
                        HB_Rules.Instance.Pause = true;
                    }
                }
                else
                {
                    if (HB_Rules.Instance.Pause == false)
                    {
                        HB_Rules.Instance.Pause = true;
                    }
                    else
                    {
                        HB_Rules.Instance.Pause = false;
                    }
                }
                // Records which pad changed the pause.
                HB_Rules.Instance.SetPauseController(Controller);
            }
            // Must stay last so that every edge test above compares this frame with the previous
            // one.
            OldGps = Gps;
        }
        #endregion
        #region Begin of Functions
        //Functions go here
        public static Vector3 TransformStickDirection(Vector2 stickVector)
        {
            // Rotates the stick vector, read as (X, 0, -Y) so that stick-up points along -Z, by
            // the active camera's rotation. It then drops the height and normalizes, giving a unit
            // direction on the ground relative to the camera. Returns the zero vector when there
            // is no active camera.
            Vector3 direction = Vector3.Zero;
            if (SceneManager.Instance.ActiveCamera != null)
            {
                //Convert from unit quaternion to rotation matrix
                Quaternion quaternion = SceneManager.Instance.ActiveCamera.Rotation;

                // The doubled components build the needed entries of the rotation matrix: 1 - yy2
                // - zz2 and 1 - xx2 - yy2 on the diagonal, and xz2 plus or minus wy2 off it.
                float x2 = quaternion.X + quaternion.X;
                float y2 = quaternion.Y + quaternion.Y;
                float z2 = quaternion.Z + quaternion.Z;
                float wy2 = y2 * quaternion.W;
                float xx2 = x2 * quaternion.X;
                float xz2 = z2 * quaternion.X;
                float yy2 = y2 * quaternion.Y;
                float zz2 = z2 * quaternion.Z;

                // Example with an identity rotation: every product is zero, so stick (0, 1) gives
                // X = 0 and Z = -1, straight ahead.
                direction.X = (stickVector.X * (1 - zz2 - yy2) + (-stickVector.Y * (xz2 + wy2)));

                direction.Y = 0;
                direction.Z = (stickVector.X * (xz2 - wy2)) + (-stickVector.Y * (1 - xx2 - yy2));
                //Normalize vector direction
                float length = direction.X * direction.X + direction.Z * direction.Z;

                // Normalizes over X and Z only, since Y was set to zero.
                float invLength = 1.0f / (float)System.Math.Sqrt((double)length);
                direction.X = direction.X * invLength;
                direction.Z = direction.Z * invLength;
            }
            return direction;
        }
        #endregion
    }
}
