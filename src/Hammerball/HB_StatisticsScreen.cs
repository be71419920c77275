/*
 * Shows the end-of-match scoreboard while the arena keeps simulating behind it, then sends players
 * either to a menu or into a rematch. Activate fills every row through Statistics, which also
 * writes the winning team into HB_Rules. Only then does it give every player a new AI controller,
 * because the per-player goals and kills are read off the controllers being replaced. Update
 * advances the background world each frame and ignores the pads while the scoreboard's select
 * effect is active, then acts on B or Start. Deactivate resets the match rules and zeroes the
 * current controllers' goals and kills.
 */
using System.Collections.Generic;

#region Using Statments
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Belvavio.Engine.Audio;
using Belvavio.Engine.Core;
using Belvavio.Engine.Graphics;
using Belvavio.Engine.Gui;
#endregion

namespace Belvavio.Hammerball
{
    public class HB_StatisticsScreen : GameScreen
    {
        /// <summary>
        /// Loaded once in the constructor and reused on every activation; Activate and Deactivate
        /// only select or deactivate its panels.
        /// </summary>
        private GuiScreen StatsGui;
        private GuiPanel statsPanel;
        /// <summary>
        /// Set by Update when Start is pressed outside trial mode, and cleared on the next Update,
        /// which then switches to the gameplay screen.
        /// </summary>
        private bool StartRematch;

        /// <summary>
        /// Pad snapshots for the four player indexes, refreshed in Activate and on every Update
        /// once the scoreboard effect has finished.
        /// </summary>
        private GamePadState currentStateOne;
        private GamePadState currentStateTwo;
        private GamePadState currentStateThree;
        private GamePadState currentStateFour;

        /// <summary>
        /// Scratch slot reused for each human row; null when nobody is signed in on that row's
        /// controller, which makes the row fall back to a generic name.
        /// </summary>
        private SignedInGamer gamer;
        private List<GamePadState> currentStates = new List<GamePadState>();

        /// <summary>
        /// TotalKills and TotalGoals add up one team at a time and are zeroed between teams.
        /// BlueKills and RedKills keep each team's kill sum for the tiebreak in Statistics.
        /// </summary>
        int TotalGoals = 0;
        int TotalKills = 0;
        int BlueKills = 0;
        int RedKills = 0;

        public HB_StatisticsScreen()
            : base("StatisticsScreen")
        {
            // The root and the winner panel both start deactivated, so nothing of the scoreboard
            // shows until Activate selects the root.
            StatsGui = GuiScreen.DeSerialise_NEW("HammerballScoreBoard.gui");
            StatsGui.Root.GetChild("winner").OnDeactivate();
            StatsGui.Root.OnDeactivate();
        }

        public override void Activate()
        {
            // Any rumble left over from the match is stopped before the scoreboard appears.
            foreach (HB_Player Player in HB_GameManager.Instance.PlayerList)
            {
                Player.SetVibration(0.0f);
            }

            // Selecting the root starts the effects bound to its select event, including the
            // scoreboard effect whose Active flag Update polls before it accepts input.
            StatsGui.Root.OnSelect();

            currentStateOne = Application.GetGamePadState(PlayerIndex.One);
            currentStateTwo = Application.GetGamePadState(PlayerIndex.Two);
            currentStateThree = Application.GetGamePadState(PlayerIndex.Three);
            currentStateFour = Application.GetGamePadState(PlayerIndex.Four);

            if (currentStateOne.IsConnected)
            {
                currentStates.Add(currentStateOne);
            }
            if (currentStateTwo.IsConnected)
            {
                currentStates.Add(currentStateTwo);
            }
            if (currentStateThree.IsConnected)
            {
                currentStates.Add(currentStateThree);
            }
            if (currentStateFour.IsConnected)
            {
                currentStates.Add(currentStateFour);
            }

            // A fixed camera 30 units up and 30 units back from the origin, looking at the origin
            // with a 45 degree angle.
            HB_CameraManager.Instance.SetCamera("StatsCamera", null, new Vector3(0.0f, 30.0f, 30.0f), Vector3.Zero, Vector3.Up, MathHelper.ToRadians(45.0f));

            // A MaxPlayers of zero puts both team AIs into the 2v2 state; any other value selects
            // the 3v3 state.
            if (HB_Rules.Instance.MaxPlayers == 0)
            {
                HB_HiveMind.Instance.ChangeBlueState(HB_State_2v2_2AI.Instance);
                HB_HiveMind.Instance.ChangeRedState(HB_State_2v2_2AI.Instance);
            }
            else
            {
                HB_HiveMind.Instance.ChangeBlueState(HB_State_3v3_3AI.Instance);
                HB_HiveMind.Instance.ChangeRedState(HB_State_3v3_3AI.Instance);
            }

            // Must run before the winner label is filled below, because it is what writes
            // WinningTeam and WinningTeamColor.
            Statistics();

            (StatsGui.Root.GetChild("winner").GetChild("Name") as Label).Text = HB_Rules.Instance.WinningTeam;
            (StatsGui.Root.GetChild("winner").GetChild("Name") as Label).ImageColor = HB_Rules.Instance.WinningTeamColor;


            // Controllers are replaced only after Statistics has read their goals and kills; from
            // here on the scene runs with every player on a fresh AI controller.
            foreach (HB_Player Player in HB_GameManager.Instance.PlayerList)
            {
                Player.controllerType = ControllerType.AI;
                Player.SceneController = new HB_AIController();
            }



            base.Activate();
        }

        /// <summary>
        /// Fills the three player rows and the sum row for each team, then decides the winner. A
        /// human row shows the signed-in gamertag for its controller, or, if there is none, "Player
        /// " plus the PlayerIndex name, such as "Player Two". An AI row shows "AI One", "AI Two" or
        /// "AI Three" by row. The casts require any controller that is not an HB_PlayerController
        /// to be an HB_AIController.
        /// </summary>
        private void Statistics()
        {
            // Blue Player One
            statsPanel = StatsGui.Root.GetChild("scoreboard").GetChild("blue").GetChild("row0");
            if (HB_GameManager.Instance.PlayerOneBlue.SceneController is HB_PlayerController)
            {
                // SignedInGamers is indexed by the controller's PlayerIndex, so a pad with nobody
                // signed in yields null and takes the fallback name below.
                gamer = SignedInGamer.SignedInGamers[(HB_GameManager.Instance.PlayerOneBlue.SceneController as HB_PlayerController).Controller];
                (statsPanel.GetChild("goals") as Label).Text = (HB_GameManager.Instance.PlayerOneBlue.SceneController as HB_PlayerController).Goals.ToString();
                (statsPanel.GetChild("kills") as Label).Text = (HB_GameManager.Instance.PlayerOneBlue.SceneController as HB_PlayerController).Kills.ToString();
                if (gamer == null)
                {
                    (statsPanel.GetChild("name") as Label).Text = "Player " + (HB_GameManager.Instance.PlayerOneBlue.SceneController as HB_PlayerController).Controller.ToString();
                }
                else
                {
                    (statsPanel.GetChild("name") as Label).Text = gamer.Gamertag;
                }
                
            }
            else
            {
                (statsPanel.GetChild("goals") as Label).Text = (HB_GameManager.Instance.PlayerOneBlue.SceneController as HB_AIController).Goals.ToString();
                (statsPanel.GetChild("kills") as Label).Text = (HB_GameManager.Instance.PlayerOneBlue.SceneController as HB_AIController).Kills.ToString();
                (statsPanel.GetChild("name") as Label).Text = "AI One";
            }

            // Blue Player Two
            statsPanel = StatsGui.Root.GetChild("scoreboard").GetChild("blue").GetChild("row1");
            if (HB_GameManager.Instance.PlayerTwoBlue.SceneController is HB_PlayerController)
            {
                gamer = SignedInGamer.SignedInGamers[(HB_GameManager.Instance.PlayerTwoBlue.SceneController as HB_PlayerController).Controller];
                (statsPanel.GetChild("goals") as Label).Text = (HB_GameManager.Instance.PlayerTwoBlue.SceneController as HB_PlayerController).Goals.ToString();
                (statsPanel.GetChild("kills") as Label).Text = (HB_GameManager.Instance.PlayerTwoBlue.SceneController as HB_PlayerController).Kills.ToString();
                if (gamer == null)
                {
                    (statsPanel.GetChild("name") as Label).Text = "Player " + (HB_GameManager.Instance.PlayerTwoBlue.SceneController as HB_PlayerController).Controller.ToString();
                }
                else
                {
                    (statsPanel.GetChild("name") as Label).Text = gamer.Gamertag;
                }
                
            }
            else
            {
                (statsPanel.GetChild("goals") as Label).Text = (HB_GameManager.Instance.PlayerTwoBlue.SceneController as HB_AIController).Goals.ToString();
                (statsPanel.GetChild("kills") as Label).Text = (HB_GameManager.Instance.PlayerTwoBlue.SceneController as HB_AIController).Kills.ToString();
                (statsPanel.GetChild("name") as Label).Text = "AI Two";
            }

            // Blue Player Three
            statsPanel = StatsGui.Root.GetChild("scoreboard").GetChild("blue").GetChild("row2");
            // With TeamSize zero, the third row, style column included, is filled with dashes and
            // the third player's controller is not read.
            if (HB_Rules.Instance.TeamSize == 0)
            {
                (statsPanel.GetChild("goals") as Label).Text = "-";
                (statsPanel.GetChild("kills") as Label).Text = "-";
                (statsPanel.GetChild("style") as Label).Text = "-";
                (statsPanel.GetChild("name") as Label).Text = "-";
            }
            else if (HB_GameManager.Instance.PlayerThreeBlue.SceneController is HB_PlayerController)
            {
                gamer = SignedInGamer.SignedInGamers[(HB_GameManager.Instance.PlayerThreeBlue.SceneController as HB_PlayerController).Controller];
                (statsPanel.GetChild("goals") as Label).Text = (HB_GameManager.Instance.PlayerThreeBlue.SceneController as HB_PlayerController).Goals.ToString();
                (statsPanel.GetChild("kills") as Label).Text = (HB_GameManager.Instance.PlayerThreeBlue.SceneController as HB_PlayerController).Kills.ToString();
                if (gamer == null)
                {
                    (statsPanel.GetChild("name") as Label).Text = "Player " + (HB_GameManager.Instance.PlayerThreeBlue.SceneController as HB_PlayerController).Controller.ToString();
                }
                else
                {
                    (statsPanel.GetChild("name") as Label).Text = gamer.Gamertag;
                }
                
            }
            else
            {
                (statsPanel.GetChild("goals") as Label).Text = (HB_GameManager.Instance.PlayerThreeBlue.SceneController as HB_AIController).Goals.ToString();
                (statsPanel.GetChild("kills") as Label).Text = (HB_GameManager.Instance.PlayerThreeBlue.SceneController as HB_AIController).Kills.ToString();
                (statsPanel.GetChild("name") as Label).Text = "AI Three";
            }
            // The counters are zeroed on each call because the same screen object is activated
            // again after later matches.
            BlueKills = 0;
            RedKills = 0;
            TotalKills = 0;
            TotalGoals = 0;

            // The sum row's kills come from every player in BlueList. The goals cell shows the
            // goal object's NumberOfScores instead, so TotalGoals is not what appears on screen.
            foreach (HB_Player Player in HB_GameManager.Instance.BlueList)
            {
                if (Player.SceneController is HB_PlayerController)
                {
                    TotalKills += (Player.SceneController as HB_PlayerController).Kills;
                    TotalGoals += (Player.SceneController as HB_PlayerController).Goals;
                }
                else
                {
                    TotalKills += (Player.SceneController as HB_AIController).Kills;
                    TotalGoals += (Player.SceneController as HB_AIController).Goals;
                }
            }

            (StatsGui.Root.GetChild("scoreboard").GetChild("blue").GetChild("sum").GetChild("kills") as Label).Text = TotalKills.ToString();
            (StatsGui.Root.GetChild("scoreboard").GetChild("blue").GetChild("sum").GetChild("goals") as Label).Text = HB_GameManager.Instance.BlueGoal.NumberOfScores.ToString();

            // Blue's kill total is kept for the tiebreak, then the accumulators are cleared for
            // the red team.
            BlueKills = TotalKills;
            TotalKills = 0;
            TotalGoals = 0;

            // Red Player One
            statsPanel = StatsGui.Root.GetChild("scoreboard").GetChild("red").GetChild("row0");
            // The red rows follow the same steps as the blue ones, using the same row names under
            // the "red" panel.
            if (HB_GameManager.Instance.PlayerOneRed.SceneController is HB_PlayerController)
            {
                gamer = SignedInGamer.SignedInGamers[(HB_GameManager.Instance.PlayerOneRed.SceneController as HB_PlayerController).Controller];
                (statsPanel.GetChild("goals") as Label).Text = (HB_GameManager.Instance.PlayerOneRed.SceneController as HB_PlayerController).Goals.ToString();
                (statsPanel.GetChild("kills") as Label).Text = (HB_GameManager.Instance.PlayerOneRed.SceneController as HB_PlayerController).Kills.ToString();
                if (gamer == null)
                {
                    (statsPanel.GetChild("name") as Label).Text = "Player " + (HB_GameManager.Instance.PlayerOneRed.SceneController as HB_PlayerController).Controller.ToString();
                }
                else
                {
                    (statsPanel.GetChild("name") as Label).Text = gamer.Gamertag;
                }
                
            }
            else
            {
                (statsPanel.GetChild("goals") as Label).Text = (HB_GameManager.Instance.PlayerOneRed.SceneController as HB_AIController).Goals.ToString();
                (statsPanel.GetChild("kills") as Label).Text = (HB_GameManager.Instance.PlayerOneRed.SceneController as HB_AIController).Kills.ToString();
                (statsPanel.GetChild("name") as Label).Text = "AI One";
            }
            // Red Player Two
            statsPanel = StatsGui.Root.GetChild("scoreboard").GetChild("red").GetChild("row1");
            if (HB_GameManager.Instance.PlayerTwoRed.SceneController is HB_PlayerController)
            {
                gamer = SignedInGamer.SignedInGamers[(HB_GameManager.Instance.PlayerTwoRed.SceneController as HB_PlayerController).Controller];
                (statsPanel.GetChild("goals") as Label).Text = (HB_GameManager.Instance.PlayerTwoRed.SceneController as HB_PlayerController).Goals.ToString();
                (statsPanel.GetChild("kills") as Label).Text = (HB_GameManager.Instance.PlayerTwoRed.SceneController as HB_PlayerController).Kills.ToString();
                if (gamer == null)
                {
                    (statsPanel.GetChild("name") as Label).Text = "Player " + (HB_GameManager.Instance.PlayerTwoRed.SceneController as HB_PlayerController).Controller.ToString();
                }
                else
                {
                    (statsPanel.GetChild("name") as Label).Text = gamer.Gamertag;
                }

            }
            else
            {
                (statsPanel.GetChild("goals") as Label).Text = (HB_GameManager.Instance.PlayerTwoRed.SceneController as HB_AIController).Goals.ToString();
                (statsPanel.GetChild("kills") as Label).Text = (HB_GameManager.Instance.PlayerTwoRed.SceneController as HB_AIController).Kills.ToString();
                (statsPanel.GetChild("name") as Label).Text = "AI Two";
            }
            // Red Player Three
            statsPanel = StatsGui.Root.GetChild("scoreboard").GetChild("red").GetChild("row2");
            // The same TeamSize rule as for blue: with zero, the third red row shows dashes.
            if (HB_Rules.Instance.TeamSize == 0)
            {
                (statsPanel.GetChild("goals") as Label).Text = "-";
                (statsPanel.GetChild("kills") as Label).Text = "-";
                (statsPanel.GetChild("style") as Label).Text = "-";
                (statsPanel.GetChild("name") as Label).Text = "-";
            }
            else if (HB_GameManager.Instance.PlayerThreeRed.SceneController is HB_PlayerController)
            {
                gamer = SignedInGamer.SignedInGamers[(HB_GameManager.Instance.PlayerThreeRed.SceneController as HB_PlayerController).Controller];
                (statsPanel.GetChild("goals") as Label).Text = (HB_GameManager.Instance.PlayerThreeRed.SceneController as HB_PlayerController).Goals.ToString();
                (statsPanel.GetChild("kills") as Label).Text = (HB_GameManager.Instance.PlayerThreeRed.SceneController as HB_PlayerController).Kills.ToString();
                if (gamer == null)
                {
                    (statsPanel.GetChild("name") as Label).Text = "Player " + (HB_GameManager.Instance.PlayerThreeRed.SceneController as HB_PlayerController).Controller.ToString();
                }
                else
                {
                    (statsPanel.GetChild("name") as Label).Text = gamer.Gamertag;
                }

            }
            else
            {
                (statsPanel.GetChild("goals") as Label).Text = (HB_GameManager.Instance.PlayerThreeRed.SceneController as HB_AIController).Goals.ToString();
                (statsPanel.GetChild("kills") as Label).Text = (HB_GameManager.Instance.PlayerThreeRed.SceneController as HB_AIController).Kills.ToString();
                (statsPanel.GetChild("name") as Label).Text = "AI Three";
            }

            // Total Team
            foreach (HB_Player Player in HB_GameManager.Instance.RedList)
            {
                if (Player.SceneController is HB_PlayerController)
                {
                    TotalKills += (Player.SceneController as HB_PlayerController).Kills;
                    TotalGoals += (Player.SceneController as HB_PlayerController).Goals;
                }
                else
                {
                    TotalKills += (Player.SceneController as HB_AIController).Kills;
                    TotalGoals += (Player.SceneController as HB_AIController).Goals;
                }
            }

            (StatsGui.Root.GetChild("scoreboard").GetChild("red").GetChild("sum").GetChild("kills") as Label).Text = TotalKills.ToString();
            (StatsGui.Root.GetChild("scoreboard").GetChild("red").GetChild("sum").GetChild("goals") as Label).Text = HB_GameManager.Instance.RedGoal.NumberOfScores.ToString();

            // Red's kill total, compared against BlueKills if the scores are level.
            RedKills = TotalKills;

            // Goals decide first. Red wins only with strictly more scores, so a tie falls into the
            // blue branch and is then overwritten by the tie check below.
            if (HB_GameManager.Instance.RedGoal.NumberOfScores > HB_GameManager.Instance.BlueGoal.NumberOfScores)
            {
                HB_Rules.Instance.WinningTeam = HB_GameManager.Instance.RedGoal.TeamToString();
                HB_Rules.Instance.WinningTeamColor = Color.Red.ToVector4();
            }
            else
            {
                HB_Rules.Instance.WinningTeam = HB_GameManager.Instance.BlueGoal.TeamToString();
                HB_Rules.Instance.WinningTeamColor = Color.Blue.ToVector4();
            }

            // On equal scores, kills decide. For example, 2 to 2 with red on 5 kills and blue on 3
            // gives "team red - by kills" in red; equal kills give a draw in white.
            if (HB_GameManager.Instance.RedGoal.NumberOfScores == HB_GameManager.Instance.BlueGoal.NumberOfScores)
            {
                if (RedKills > BlueKills)
                {
                    HB_Rules.Instance.WinningTeam = "team red - by kills";
                    HB_Rules.Instance.WinningTeamColor = Color.Red.ToVector4();
                }
                else if (BlueKills > RedKills)
                {
                    HB_Rules.Instance.WinningTeam = "team blue - by kills";
                    HB_Rules.Instance.WinningTeamColor = Color.Blue.ToVector4();
                }
                else
                {
                    HB_Rules.Instance.WinningTeam = "it's a draw";
                    HB_Rules.Instance.WinningTeamColor = Color.White.ToVector4();
                }
            }
        }

        public override void Deactivate()
        {
            // ResetMatch runs first; then the goals and kills on each player's current controller
            // are set to zero.
            HB_Rules.Instance.ResetMatch(false);

            foreach (HB_Player Player in HB_GameManager.Instance.PlayerList)
            {
                if (Player.SceneController is HB_PlayerController)
                {
                    (Player.SceneController as HB_PlayerController).Goals = 0;
                    (Player.SceneController as HB_PlayerController).Kills = 0;
                }
                else
                {
                    (Player.SceneController as HB_AIController).Goals = 0;
                    (Player.SceneController as HB_AIController).Kills = 0;
                }
            }

            // Both panels are deactivated again, returning the GUI to the state the constructor
            // left it in, ready for the next Activate.
            StatsGui.Root.OnDeactivate();
            StatsGui.Root.GetChild("winner").OnDeactivate();

            base.Deactivate();
        }

        public override void Draw(GameTime gameTime)
        {
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // The scene is rendered first so the scoreboard GUI draws over it.
            DrawBackground(dt);

            StatsGui.Render(dt);
        }

        public override void Update(GameTime gameTime)
        {
            // The rematch starts on the update after Start, with input suspended as the loading
            // screen does, so the same press does not pause the new match.
            if (StartRematch)
            {
                // The flag is cleared before switching so the switch happens only once; returning
                // skips all other updates this frame.
                StartRematch = false;
                ScreenManager.SetActiveScreenByName("GamePlayScreen");
                return;
            }

            HB_GUI.Instance.Update(gameTime);

            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // The world keeps simulating behind the scoreboard every frame, whether or not input
            // is being accepted.
            UpdateBackground(gameTime);

            StatsGui.Update(dt);

            // Input is ignored while the first effect run by the root's select event on the
            // scoreboard panel is still active. Indexing element zero requires the GUI file to
            // define at least one such effect.
            if (StatsGui.GetEffectsByTargetAndActivator(StatsGui.Root.GetChild("scoreboard"), StatsGui.Root, GuiPanel.EventType.SELECT)[0].Active)
            {
            }
            else
            {
                // Pads are polled on every update once the effect has ended. A button that is
                // already held acts on the first frame it is seen, since only its down state is
                // checked.
                currentStateOne = Application.GetGamePadState(PlayerIndex.One);
                currentStateTwo = Application.GetGamePadState(PlayerIndex.Two);
                currentStateThree = Application.GetGamePadState(PlayerIndex.Three);
                currentStateFour = Application.GetGamePadState(PlayerIndex.Four);

                // B from any pad is checked before Start, so B wins when both are down. Trial mode
                // leads to the upsell screen; otherwise B leads to the main menu.
                if (currentStateOne.IsButtonDown(Buttons.B) || currentStateTwo.IsButtonDown(Buttons.B) || currentStateThree.IsButtonDown(Buttons.B) || currentStateFour.IsButtonDown(Buttons.B))
                {
                    if (Guide.IsTrialMode)
                    {
                        ScreenManager.SetActiveScreenByName("UpSellScreen");
                    }
                    else
                    {
                        ScreenManager.SetActiveScreenByName("MainMenuScreen");
                    }
                }
                else if (currentStateOne.IsButtonDown(Buttons.Start) || currentStateTwo.IsButtonDown(Buttons.Start) || currentStateThree.IsButtonDown(Buttons.Start) || currentStateFour.IsButtonDown(Buttons.Start))
                {
                    if (Guide.IsTrialMode)
                    {
                        ScreenManager.SetActiveScreenByName("UpSellScreen");
                        // In trial mode the Rematch flag is still set on HB_Rules, while the
                        // upsell screen is shown instead of the gameplay screen.
                        HB_Rules.Instance.Rematch = true;
                    }
                    else if (!Guide.IsTrialMode)
                    {
                        Application.SuspendAllInput = true;
                        StartRematch = true;
                        HB_Rules.Instance.Rematch = true;
                    }
                }
            }
        }

        /// <summary>
        /// Advances the arena behind the scoreboard in a fixed order each frame: the three particle
        /// sets, player and ball collisions, camera, scene, team AI, crowd and match clock.
        /// </summary>
        private void UpdateBackground(GameTime gameTime)
        {
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

            ParticleManager.Update(); //< Regular world particles
            ParticleManager.Update2();//< Screen space particles
            ParticleManager.Update3();
            HB_Collision.Instance.HandlePlayerCollision();
            HB_Collision.Instance.HandleBallCollision(dt);

            HB_CameraManager.Instance.Update(gameTime);

            SceneManager.Instance.Update(dt);
            // Runs the team states that Activate chose for both sides.
            HB_HiveMind.Instance.Update(dt);
            HB_Crowd.Update(dt);

            HB_Rules.Instance.UpdateTime(gameTime);

            // The ball's shadow emitter follows the ball's X and Z at a fixed height of 0.01; this
            // requires at least one emitter in the shadow particle system.
            HB_GameManager.Instance.ParticleSystemShadow.Emitters[0].WorldPosition = new Vector3(HB_GameManager.Instance.Ball.WorldPosition.X, 0.01f, HB_GameManager.Instance.Ball.WorldPosition.Z);
        }

        /// <summary>
        /// Renders only the combined 3D scene; Draw renders the scoreboard GUI over it afterwards.
        /// </summary>
        private void DrawBackground(float dt)
        {
            SceneManager.Instance.SceneCombiner.RenderScene();
        }
    }
}
