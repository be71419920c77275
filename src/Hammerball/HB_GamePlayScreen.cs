/*
 * Game screen that runs a match. Activate sets AI team states from the team size and human player
 * counts, resets the players, ball and rules, and starts the countdown. Update advances the scene,
 * particles, collision, camera, HUD, AI and rules each frame, and Draw renders the scene followed
 * by the arrow and HUD layers. Gameplay time is scaled by the rules' DeltaModifier, while the
 * crowd, the cheer timer and the countdown use raw time. When both teams are all AI, Update also
 * lets the first signed-in gamer toggle pause with Start.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

using Belvavio.Engine.Core;
using Belvavio.Engine.Graphics;

namespace Belvavio.Hammerball
{
    /// <summary>
    /// Gameplay State where the actual game is played.
    /// </summary>
    public class HB_GamePlayScreen : GameScreen
    {
        /// <summary>
        /// Seconds left until the crowd cheers after activation; Activate sets it to 3.
        /// </summary>
        private float StartCheerTimer;
        private bool StartCheer;

        private PlayerIndex ActivePlayer;
        private GamePadState Gps;
        private GamePadState oldGps;
        /// <summary>
        /// Seconds since activation; once it reaches 0.5, Update clears
        /// Application.SuspendAllInput.
        /// </summary>
        private float InputSuspendTimer = 0f;

        public HB_GamePlayScreen() : base("GamePlayScreen")
        {
        }

        public override void Activate()
        {
            HB_Bandana.StopBandanas();
            if (!HB_Rules.Instance.Rematch)
            {
                HB_GameManager.Instance.ChangeModels();
                HB_Rules.Instance.Rematch = false;
            }
            HB_Rules.Instance.GameStarted = true;
            HB_CameraManager.Instance.SetCamera("StandardCamera");
            // TeamSize 0 selects 2v2 states and 1 selects 3v3 states. RedPlayers and BluePlayers
            // count human players, so RedPlayers 1 in 2v2 gives the state with one AI. A count
            // that matches no branch leaves that team's state unchanged.
            if (HB_Rules.Instance.TeamSize == 0)
            {
                if (HB_Rules.Instance.RedPlayers == 0)
                {
                    HB_HiveMind.Instance.ChangeRedState(HB_State_2v2_2AI.Instance);
                }
                else if (HB_Rules.Instance.RedPlayers == 1)
                {
                    HB_HiveMind.Instance.ChangeRedState(HB_State_2v2_1AI.Instance);
                }

                if (HB_Rules.Instance.BluePlayers == 0)
                {
                    HB_HiveMind.Instance.ChangeBlueState(HB_State_2v2_2AI.Instance);
                }
                else if (HB_Rules.Instance.BluePlayers == 1)
                {
                    HB_HiveMind.Instance.ChangeBlueState(HB_State_2v2_1AI.Instance);
                }

                // 2v2 has no third player, so each team's third player and its bandana are
                // disposed.
                HB_Bandana.Dispose(HB_GameManager.Instance.PlayerThreeBlue.Bandana);
                HB_GameManager.Instance.PlayerThreeBlue.Dispose(true);
               
                HB_Bandana.Dispose(HB_GameManager.Instance.PlayerThreeRed.Bandana);
                HB_GameManager.Instance.PlayerThreeRed.Dispose(true);
            }

            if (HB_Rules.Instance.TeamSize == 1)
            {
                if (HB_Rules.Instance.RedPlayers == 0)
                {
                    HB_HiveMind.Instance.ChangeRedState(HB_State_3v3_3AI.Instance);
                }
                else if (HB_Rules.Instance.RedPlayers == 1)
                {
                    HB_HiveMind.Instance.ChangeRedState(HB_State_3v3_2AI.Instance);
                }
                else if (HB_Rules.Instance.RedPlayers == 2)
                {
                    HB_HiveMind.Instance.ChangeRedState(HB_State_3v3_1AI.Instance);
                }

                if (HB_Rules.Instance.BluePlayers == 0)
                {
                    HB_HiveMind.Instance.ChangeBlueState(HB_State_3v3_3AI.Instance);
                }
                else if (HB_Rules.Instance.BluePlayers == 1)
                {
                    HB_HiveMind.Instance.ChangeBlueState(HB_State_3v3_2AI.Instance);
                }
                else if (HB_Rules.Instance.BluePlayers == 2)
                {
                    HB_HiveMind.Instance.ChangeBlueState(HB_State_3v3_1AI.Instance);
                }
            }

            HB_Rules.Instance.InitializeControllers();

            // Set all characters in the game back to normal
            foreach (HB_Player player in HB_GameManager.Instance.PlayerList)
            {
                player.FSM.ChangeState(HB_State_Round_Start.Instance);
                player.InitializeLabel();
            }
            HB_Rules.Instance.ResetMatch(true);
            HB_GameManager.Instance.Ball.Show();
            HB_GameManager.Instance.Ball.Force = Vector3.Zero;
            HB_Rules.Instance.StartCountDown = true;
            // A zero time step refreshes the scene with the reset positions without advancing
            // time.
            SceneManager.Instance.Update(0);
            HB_Rules.Instance.SetPauseOnly(true);
            HB_GUI.Instance.ActivateHud();
            HB_Bandana.StartBandanas();
            // These per-match timers are restarted so the cheer and the input unlock happen again
            // on every activation.
            StartCheerTimer = 3;
            StartCheer = false;
            InputSuspendTimer = 0;
            
            base.Activate();
        }

        public override void Deactivate()
        {
            // Restores normal time scaling and stops all rumble so that neither carries over to
            // the next screen.
            HB_Rules.Instance.DeltaModifier = 1f;
            HB_GUI.Instance.Deactivate();
            foreach (HB_Player player in HB_GameManager.Instance.PlayerList)
            {
                player.SetVibration(0f);
            }
            base.Deactivate();
        }

        public override void Update(GameTime gameTime)
        {
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

            InputSuspendTimer += dt;
            // This screen never sets the flag; it only clears it once half a second has passed.
            if (InputSuspendTimer >= 0.5f) Application.SuspendAllInput = false;

            HB_Crowd.Update(dt);

            float unscaledDt = dt;
            // From here on dt is the scaled step, e.g. 0.016 s times a DeltaModifier of 0.5 gives
            // 0.008 s, while unscaledDt keeps the raw value.
            dt *= HB_Rules.Instance.DeltaModifier;
            // The scene freezes, updated with 0, only when both the "pause" and
            // "hammerball_controls" panels are enabled; if either is disabled, it runs.
            if (   !HB_Rules.Instance.PauseGui.Root.GetChild("pause").Enabled
                || !HB_Rules.Instance.PauseGui.Root.GetChild("hammerball_controls").Enabled)
            {
                // Counts down on raw time so slow motion does not delay the cheer. The else branch
                // calls PleaseCrowd once, and StartCheer blocks repeats until the next Activate.
                if (StartCheerTimer >= 0)
                {
                    StartCheerTimer -= unscaledDt;
                }
                else if (StartCheerTimer < 0 && !StartCheer)
                {
                    HB_Crowd.PleaseCrowd();
                    StartCheer = true;
                }

                // Update the game


                if (HB_Rules.Instance.StartCountDown)
                {
                    // During the countdown the scene runs with the unmodified time step
                    SceneManager.Instance.Update(unscaledDt);
                }
                else  //Else, update Scene elements with the modified time step
                    SceneManager.Instance.Update(dt);
            }
            else
            {
                SceneManager.Instance.Update(0f);
            }
            #region Particle Specific Code
            ParticleManager.Update();
            ParticleManager.Update2();
            ParticleManager.Update3();
     
            #endregion
            #region COLLISION Specific Code
            HB_Collision.Instance.HandlePlayerCollision();
            // Ball collision gets the scaled step, so it slows down along with the scene.
            HB_Collision.Instance.HandleBallCollision(dt);
            #endregion
            #region Camera Specific Code
            // Updates the Camera's position and the view of the camera
            // It does not handle any actual input handling, which is why it is in the gameplay function
            HB_CameraManager.Instance.Update(gameTime);
            #endregion
            
            if (HB_Rules.Instance.StartCountDown)
            {
                // Set after the camera manager's update so that, during the countdown, it
                // overrides the position computed there.
                SceneManager.Instance.ActiveCamera.Position = new Vector3(-15, 10, 0);
            }
       
            #region HUD Specific Code

            HB_GUI.Instance.Update(gameTime);
                   
            #endregion
            if (!HB_Rules.Instance.Pause)
            {
                // AI decisions are skipped while the game is paused.
                HB_HiveMind.Instance.Update(dt);
            }

            HB_Rules.Instance.Update(gameTime);

            if (!HB_GameManager.Instance.Ball.Hidden)
            {
                // Keeps the shadow emitter under the ball at height 0.01; when the ball is hidden,
                // the emitter is moved to Y -10 instead.
                HB_GameManager.Instance.ParticleSystemShadow.Emitters[0].Position = new Vector3(HB_GameManager.Instance.Ball.WorldPosition.X, (0.01f), HB_GameManager.Instance.Ball.WorldPosition.Z);
            }
            else
                HB_GameManager.Instance.ParticleSystemShadow.Emitters[0].Position.Y = -10f;


            #region Pause functionality with start

            // Runs only when both teams are all AI. The first signed-in gamer becomes the pausing
            // controller, and with nobody signed in ActivePlayer keeps its previous value.
            if (HB_Rules.Instance.BluePlayers == 0 && HB_Rules.Instance.RedPlayers == 0)
            {
                foreach (SignedInGamer player in SignedInGamer.SignedInGamers)
                {
                    ActivePlayer = player.PlayerIndex;
                    break;
                }

                Gps = Application.GetGamePadState(ActivePlayer);

                // Start reacts only on the press edge, found by comparing with last frame's state.
                // During the countdown it always pauses; otherwise it toggles.
                if (Gps.IsButtonDown(Buttons.Start) && oldGps.IsButtonUp(Buttons.Start))
                {
                    if (HB_Rules.Instance.StartCountDown)
                    {
                        HB_Rules.Instance.Pause = true;
                    }
                    else
                    {
                        HB_Rules.Instance.Pause = !HB_Rules.Instance.Pause;
                    }
                    HB_Rules.Instance.SetPauseController(ActivePlayer);
                }

                // Saved only inside this branch, so edge detection works only while both teams are
                // all AI.
                oldGps = Gps;
            }

            #endregion
        }

        public override void Draw(GameTime gameTime)
        {
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

            #region Scene Specific Code
            // Main rendering for the Scene
            SceneManager.Instance.SceneCombiner.RenderScene();
            #endregion

            //DRAW HUD STUFF HERE
            foreach (HB_Player player in HB_GameManager.Instance.PlayerList)
            {
                // Player arrows are drawn after the scene, then the ball arrow when the ball is
                // visible, then the HUD and the rules overlay.
                player.ArrowGui.Render(dt);
            }

            if (!HB_GameManager.Instance.Ball.Hidden)
            {
                HB_GameManager.Instance.Ball.ArrowGui.Render(dt);
            }
            HB_GUI.Instance.Render(gameTime);
            HB_Rules.Instance.Render(dt);
        }
    }
}
