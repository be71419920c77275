/*
 * Holds Hammerball match settings and tuning values, runs the round clock, settles the result when
 * time runs out, resets players, ball and goals between rounds, binds gamepads to players and
 * drives the pause menu. Initialize links the ball, players and goals. Each frame, Update calls
 * UpdateTime, refreshes the HUD time label, updates the pause GUI and checks the time limit.
 * Render draws the pause GUI only while paused. Pad choices are recorded by SaveController and
 * applied later by InitializeControllers, which hands an AI player on the chosen team to a human
 * controller.
 */
using System;
using System.Collections.Generic;
using Belvavio.Engine;
using Belvavio.Engine.Gui;
using Belvavio.Engine.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Belvavio.Engine.Core;

namespace Belvavio.Hammerball
{
    public class HB_Rules
    {
        #region Singleton
        private static HB_Rules instance = null;
        /// <summary>
        /// The instance is built on first access. Its constructor needs HB_GameManager.Instance and
        /// the "HammerballPause.gui" layout to be available at that moment.
        /// </summary>
        public static HB_Rules Instance
        {
            get
            {
                if (instance == null)
                    return instance = new HB_Rules();
                else
                    return instance;
            }
        }
        #endregion
        /// <summary>
        /// Pairs a pad with a team so the choice can be recorded before players exist and applied
        /// later by InitializeControllers.
        /// </summary>
        public struct PlayerControllers
        {
            public PlayerIndex playerIndex;
            public TeamEnum teamEnum;
            public PlayerControllers(PlayerIndex playerindex, TeamEnum teamenum)
            {
                this.playerIndex = playerindex; this.teamEnum = teamenum;
            }
        }

        // Global Variables
        private float EndMatchTime;   // Stored end match time(used when reseting match time)
        /// <summary>
        /// Recomputed each UpdateTime from real total time, less EndMatchTime and PauseTime, and
        /// then scaled by DeltaModifier. It counts up from the start of the round.
        /// </summary>
        private float RoundSeconds;    // Ongoing time in seconds
        private float PauseTime;     // In case of pause, it will subtract pause time from round time
        private int mins;   // Minutes remaining
        private int secs;    // Seconds remaining
        /// <summary>
        /// The last minute and second shown before a pause. Update displays these while paused so
        /// the HUD clock appears frozen.
        /// </summary>
        private int prevframemin;   // Previous frame minutes
        private int prevframesecs;  // Previous frame ongoing seconds
        private Random random = new Random();
        private float[] LaunchDirection = new float[3]; // Launch direction
        private Vector3 LaunchVector = Vector3.Zero;    // Launch vector
        private HB_Ball Ball;   // Ball link
        public List<Vector3> PlayerStartingPositions = new List<Vector3>();    //Default staring positions fo players
        public List<HB_Player> PlayerList = new List<HB_Player>();  // All players {Running}
        private List<HB_Goal> GoalList = new List<HB_Goal>();   // Goal list
        public bool Vibration = true;   // Vibration?
        public bool Music = true;   // Music?
        public int MaxAllowedScore = 3; // Max score limit
        public int RoundMaxTime = 60;   // Max time limit
        public int TeamSize = 1;    // Team player amount
        public int MaxPlayers = 0;  // Max players
        public int RedPlayers = 0;  // Players on Red Team
        public int BluePlayers = 0; // Players on Blue Team
        public bool GameStarted = false;    // Game started already
        public float DeltaModifier = 1f;    // Delta time modifier (pause)
        public int BlueModelIndex;  // Blue team player model index
        public int RedModelIndex;   // Red team player model index
        public bool Rematch = false;    // Rematch flag
        public int MinDisturbance = -35;    // Minimumm of random ball launch
        public int MaxDisturbance = 35;     // Maximum of random ball launch
        public float PassStrength = 200f;   // Strength of ball pass
        public float ShootStrength = 350f;  // Shoot strength of ball in player
        public float MaxSmashModifier = 1.6f;   // Maximum smash strength modifier
        public bool TrialMode = true;   // Trial mode flag
        public PlayerIndex ActivePlayer;    // Currently active player index
        public bool StartCountDown = false; // Start countdown flag
        public float HelmetSize = 1f;   // Helmet size
        public bool FirstStart = true;  // Is this first start or new round
        public string WinningTeam = "draw"; // Winning team
        public Vector4 WinningTeamColor = Color.White.ToVector4();  // Winning team color

        public List<PlayerControllers> Controllers = new List<PlayerControllers>();

        public float TACKLE_RADIUS = 4.0f;
        public float BAD_TACKLE_RADIUS = 1.9f;
        public float TACKLE_ANGLE = 0.75f;
        public float SMASH_BALL_RADIUS = 3.5f;
        public float SMASH_RADIUS = 3.5f;
        public float BAD_SMASH_RADIUS = 1.5f;
        public float SMASH_ANGLE = 0.5f;

        private HB_Rules()
        {
            // Order matters: indexes 0–2 are blue slots one to three and 3–5 are red slots one to
            // three. ResetMatch picks slots by these indexes.
            PlayerStartingPositions.Add(HB_GameManager.Instance.PlayerOneBlueStartingPosition);
            PlayerStartingPositions.Add(HB_GameManager.Instance.PlayerTwoBlueStartingPosition);
            PlayerStartingPositions.Add(HB_GameManager.Instance.PlayerThreeBlueStartingPosition);
            PlayerStartingPositions.Add(HB_GameManager.Instance.PlayerOneRedStartingPosition);
            PlayerStartingPositions.Add(HB_GameManager.Instance.PlayerTwoRedStartingPosition);
            PlayerStartingPositions.Add(HB_GameManager.Instance.PlayerThreeRedStartingPosition);

            PauseGui = GuiScreen.DeSerialise_NEW("HammerballPause.gui");
            pausePanel = PauseGui.GetPanel("pause");
            // The menu starts bound to PlayerIndex.One. SetPauseController rebinds it to another
            // pad.
            pauseController = new MenuController(pausePanel, PlayerIndex.One);
            pauseController.AddListener_OnSelect(new GuiController.SelectItemDelegate(OnPauseGuiSelect));
            pauseController.AddListener_OnBack(new GuiController.BackDelegate(OnPauseGuiBack));
        }

        #region Pause
        public GuiScreen PauseGui;  // Link to GUI
        private GuiPanel pausePanel;    // Link to pause panel
        private MenuController pauseController; // Link to pause panel controls

        /// <summary>
        /// Never assigned, so it holds the default GamePadState. Resuming copies it into the OldGps
        /// of each player controller on the pause pad, replacing the previous-frame state they
        /// held.
        /// </summary>
        private static GamePadState DummyState;
        private bool pause = false; // Pause default = false

        public bool Pause
        {
            get                 //Setting Pause = true will stop 
            {                   //Everything Except Gui Controls
                return pause;
            }
            set
            {
                // Pausing always takes effect. Unpausing takes effect only when StartCountDown is
                // false. The panel and audio branches below depend on value and the active screen,
                // not on whether pause actually changed.
                if (value || !StartCountDown) // pause with no start countdown
                    pause = value;
                if (ScreenManager.Instance.ActiveScreen is HB_GamePlayScreen && value)
                {
                    //While Pausing The Game
                    PauseGui.Root.GetChild("pause").Enabled = true;    //Activate Pause Panel
                    PauseGui.AddController(pauseController);
                    pausePanel.OnFocus();
                    pauseController.RebuildIndexer();
                    // Focus moves to the resume item so it is selected first when the menu opens.
                    pausePanel.GetChild("resume").OnFocus();
                    //___________________________________Sound__________//
                    HB_AudioManager.PauseAll(); 
                    //_____________________________________Sound__ended__//
                }
                else if (ScreenManager.Instance.ActiveScreen is HB_GamePlayScreen && !value)
                {
                    //While Returning To the game from Pause
                    //Zero Guycontroller state
                    foreach (HB_Player l in HB_GameManager.Instance.PlayerList)
                        if (l.SceneController is HB_PlayerController && (l.SceneController as HB_PlayerController).Controller == this.pauseController.PlayerIndex)
                            (l.SceneController as HB_PlayerController).OldGps = DummyState;
                    PauseGui.Root.GetChild("pause").Enabled = false;   //Deactivate Pause Panel
                    PauseGui.RemoveController(pausePanel);
                    

                    //___________________________________Sound__________//
                    HB_AudioManager.PlayAll();
                    //_____________________________________Sound__ended__//
                }
                // Any assignment to Pause hides the controls panel.
                if (PauseGui.Root.GetChild("hammerball_controls").Enabled)
                {
                    PauseGui.Root.GetChild("hammerball_controls").Enabled = false;
                }
            }
        }

        public void OnPauseGuiSelect(PlayerIndex index, GuiPanel panel)
        {
            // Selections count only while the pause panel is shown, so input made while the
            // controls panel is open is ignored here. Items are resume (0), controls (1) and quit
            // (2).
            if (PauseGui.Root.GetChild("pause").Enabled)
            {
                switch (panel.SelectIndex)
                {
                    case 0:             //When Resume Button is selected
                        this.Pause = false;
                        PauseGui.Root.GetChild("pause").Enabled = false;
                        PauseGui.RemoveController(pausePanel);
                        break;
                    case 1:             //When Controls Is Selected
                        PauseGui.Root.GetChild("hammerball_controls").OnFocus();
                        PauseGui.Root.GetChild("hammerball_controls").Enabled = true;
                        PauseGui.Root.GetChild("pause").Enabled = false;
                        break;
                    case 2:             //When Quit is Selected
                        PauseGui.Root.GetChild("pause").Enabled = false;
                        PauseGui.RemoveController(pausePanel);
                        // Pause is cleared before the screen switch, while the active screen is
                        // unchanged, so the setter's resume branch can still run.
                        this.Pause = false;
                        Instance.GameStarted = false;
                        ScreenManager.Instance.SetActiveScreenByName("StatisticsScreen");
                        break;
                }
            }
        }

        public void OnPauseGuiBack(PlayerIndex index)
        {
            // Back from the controls panel returns to the pause panel. Back from the pause panel
            // resumes play.
            if (PauseGui.Root.GetChild("hammerball_controls").Enabled)
            {
                PauseGui.Root.GetChild("pause").Enabled = true;
                PauseGui.Root.GetChild("pause").OnFocus();
                pausePanel.OnFocus();
                PauseGui.Root.GetChild("hammerball_controls").Enabled = false;
            }
            else
            {
                this.Pause = false;
                PauseGui.Root.GetChild("pause").Enabled = false;
                PauseGui.RemoveController(pausePanel);
            }
        }

        public void SetPauseController(PlayerIndex index)
        {
            // This pad drives the menu, and its players' OldGps is reset on resume.
            pauseController.PlayerIndex = index;
        }
        #endregion
        #region Subroutines
        /// <summary>
        /// Initializes the rules.
        /// </summary>
        public void Initialize(HB_Ball ball, List<HB_Player> playerList, List<HB_Goal> goals)
        {
            // Stores the caller's list objects themselves, so later changes to them are seen here.
            Ball = ball;
            GoalList = goals;
            PlayerList = playerList;

            TrialMode = Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode;
        }

        public void InitializeController(PlayerIndex playerIndex, TeamEnum team)
        {
            // Returns early if a human controller already uses this pad, so one pad is never bound
            // twice.
            foreach (HB_Player l in this.PlayerList)
                if (l.SceneController is HB_PlayerController && (l.SceneController as HB_PlayerController).Controller == playerIndex)
                    return;

            // Takes the first AI player on the team. If there is none, nothing changes.
            foreach (HB_Player l in this.PlayerList)
                if (l.TeamAssociation == team && l.controllerType == ControllerType.AI)
                {
                    l.SceneController = new HB_PlayerController(playerIndex);
                    l.controllerType = ControllerType.HUMAN;
                    return;
                }
        }
        /// <summary>
        /// Update time routine.
        /// </summary>
        public void UpdateTime(GameTime gameTime)
        {
            // Example: total real time 130 s, EndMatchTime 60 and PauseTime 10 give RoundSeconds
            // 60, so mins is 1 and secs is 0. RoundSeconds is computed before the pause check, so
            // DeltaModifier becomes 0 only from the frame after pausing, and returns to 1 only
            // after a frame that still reads 0.
            this.RoundSeconds = ((float)gameTime.TotalRealTime.TotalSeconds - this.EndMatchTime - this.PauseTime) * this.DeltaModifier;

            this.mins = (int)(RoundSeconds / 60f);
            this.secs = (int)(RoundSeconds % 60f);

            #region Pause
            if (this.Pause)
            {
                DeltaModifier = 0;
                // Time spent paused is added here and subtracted from later rounds' readings.
                this.PauseTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
            }
            else if (!this.Pause && DeltaModifier == 0)
                DeltaModifier = 1;
            #endregion
        }
        /// <summary>
        /// Update the rules.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            UpdateTime(gameTime);
            if (Pause)
                HB_GUI.Instance.ChangeLabel("hud", "time", this.prevframemin + " : " + this.prevframesecs);
            else
            {
                HB_GUI.Instance.ChangeLabel("hud", "time", this.mins + " : " + this.secs);
                this.prevframemin = this.mins; this.prevframesecs = this.secs;
            }
            this.PauseGui.Update((float)gameTime.ElapsedGameTime.TotalSeconds);
            // RoundMaxTime / 60 is integer division, so 60 and 90 both end the round at 1 minute.
            // A value of 0 disables the limit. The check needs at least two goals. A higher score
            // calls that goal's Win; a tie ends the game and opens the statistics screen.
            if (mins >= this.RoundMaxTime / 60 && RoundMaxTime != 0)
            {
                if (GoalList[0].NumberOfScores > GoalList[1].NumberOfScores)
                    GoalList[0].Win();
                else if (GoalList[1].NumberOfScores > GoalList[0].NumberOfScores)
                    GoalList[1].Win();
                else
                {
                    this.GameStarted = false;
                    ScreenManager.Instance.SetActiveScreenByName("StatisticsScreen");
                }
            }
        }
        /// <summary>
        /// Reset time and re initialize players
        /// </summary>
        public void ResetMatch(bool ResetTime)
        {
            int index = 0;
            //Reinitialize Player Positions
            foreach (HB_Player l in this.PlayerList)
            {
                // With four players, index 2 is skipped. Players 0 and 1 take blue slots one and
                // two, and players 2 and 3 take red slots one and two (indexes 3 and 4). More than
                // six players would run past the list.
                if (index == 2 && PlayerList.Count == 4)
                    index++;
                l.Position = this.PlayerStartingPositions[index];
                l.FSM.ChangeState(HB_State_Round_Start.Instance);
                index++;
                if (l.SceneController is HB_PlayerController)
                {
                    (l.SceneController as HB_PlayerController).Goals = 0;
                    (l.SceneController as HB_PlayerController).Kills = 0;
                }
                else if (l.SceneController is HB_AIController)
                {
                    (l.SceneController as HB_AIController).Goals = 0;
                    (l.SceneController as HB_AIController).Kills = 0;
                }
                l.Cheers = false;
                l.Aaws = false;
            }

            //Reinitialize Ball
            Ball.Drop(false);
            Ball.Position = HB_GameManager.Instance.BallStartingPosition;
            Ball.Owner = Ball; Ball.GhostMode = false;
            Ball.Velocity = Vector3.Zero;

            //Reinitialize Camera
            SceneManager.Instance.ActiveCamera.Position = new Vector3(0f, 10f, 0f);

            // Reinitialize Goals
            foreach (HB_Goal l in GoalList)
            {
                // Scores are cleared whether or not the time is reset.
                l.NumberOfScores = 0;
                l.BallPresent = false;
                l.Scored = false;
                l.UpdateLabel();
            }
            if (ResetTime)
            {
                GoalList[0].BallLaunchCounter = 0;
                GoalList[1].BallLaunchCounter = 0;
                // Moves the clock base forward by the time played. For example, EndMatchTime 0 and
                // RoundSeconds 60 become 60, so the next UpdateTime starts near zero.
                this.EndMatchTime = this.RoundSeconds + this.EndMatchTime;
                this.prevframemin = 0; this.prevframesecs = 0;
            }
            ParticleManager.KillAllParticles();
        }

        public void SaveController(PlayerIndex playerIndex, TeamEnum teamEnum)
        {
            // Duplicates are kept. GetTeamByIndex returns the first match, and
            // InitializeController skips a pad that already has a controller.
            Controllers.Add(new PlayerControllers(playerIndex, teamEnum));
        }

        public void InitializeControllers()
        {
            foreach (PlayerControllers l in Controllers)
                InitializeController(l.playerIndex, l.teamEnum);
        }

        public void Render(float dt)
        {
            if (this.Pause)
            {
                this.PauseGui.Render(dt);
            }
        }

        public TeamEnum GetTeamByIndex(PlayerIndex index)
        {
            foreach (PlayerControllers l in this.Controllers)
                if (l.playerIndex == index)
                    return l.teamEnum;

            // NONE means the pad was never saved with SaveController.
            return TeamEnum.NONE;
        }

        internal void SetPauseOnly(bool value)
        {
            // Sets the flag directly, without the countdown check, GUI changes or audio calls made
            // by the Pause setter.
            this.pause = value;
        }
        #endregion
    }
}
