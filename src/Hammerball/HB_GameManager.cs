// The game's registry and loader: holds the ball, the goals, the six players, their maces and the
// shared particle systems, and builds all of them (plus arena, crowd and cameras) in LoadGame.
using System;
using System.Collections.Generic;
using Belvavio.Engine.Collision;
using Belvavio.Engine.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Belvavio.Hammerball
{
    /// <summary>
    /// Singleton owner of everything on the field. The blue goal stands at +X and is where blue
    /// scores; the red goal stands at -X, so each team defends the other team's goal.
    /// </summary>
    public class HB_GameManager
    {
        #region Singleton
        private static HB_GameManager instance = null;
        public static HB_GameManager Instance
        {
            get
            {
                // Lazy, not thread-safe. HB_Rules' constructor may be the first caller, so the
                // constructor below must never touch HB_Rules.
                if (instance == null)
                    return instance = new HB_GameManager();
                else
                    return instance;
            }
        }
        #endregion

        // Resources
        private const string ArenaAsset = "HB_arena";               // HB_Scene.Load adds ".lvl"
        private const string AnimationAsset = "hammerball.anim";    // shared by every character
        private const string MaceAsset = "mace_hammer";
        private const string ResourceGroup = "Persistent";
        private const string CrowdInstance = "HB_crowd";            // Content/Models/HB_crowd.aim
        private const string StaticCrowdInstance = "HB_crowd_static";   // Content/Models/HB_crowd_static.sim
        private const string CrowdPositions = "HB_crowd_animated.dat";  // under HB_Scene.LevelPath
        private const string StaticCrowdPositions = "HB_crowd_static.dat";
        private static readonly string[] CrowdTextures = new string[] { "crowd_01", "crowd_02", "crowd_03" };

        // Characters worn until the menu picks others (HB_MainMenuScreen rebuilds third players the same way)
        private const int BlueCharacter = (int)CharacterType.DARKO;
        private const int RedCharacter = (int)CharacterType.ANT;

        private const float GOAL_RADIUS = 2.5f;

        // Members
        public HB_Ball Ball;
        public HB_Player PlayerOneBlue;
        public HB_Player PlayerTwoBlue;
        public HB_Player PlayerThreeBlue;
        public HB_Player PlayerOneRed;
        public HB_Player PlayerTwoRed;
        public HB_Player PlayerThreeRed;
        /// <summary>
        /// Blue players first, then red; HB_Rules.ResetMatch gives starting slots in this order.
        /// </summary>
        public List<HB_Player> PlayerList = new List<HB_Player>();
        public List<HB_Player> BlueList = new List<HB_Player>();
        public List<HB_Player> RedList = new List<HB_Player>();
        public List<HB_Goal> GoalList = new List<HB_Goal>();
        public HB_Goal BlueGoal;
        public HB_Goal RedGoal;
        /// <summary>
        /// One mace per player: 0-2 blue one to three, 3-5 red one to three.
        /// </summary>
        public Entity[] MaceEntityArr = new Entity[6];

        // Starting positions; fixed values, as HB_Rules reads them before LoadGame may have run.
        // The ball rests at 0.28, the height HB_Ball resets a grounded ball to.
        public Vector3 BallStartingPosition = new Vector3(0f, 0.28f, 0f);
        public Vector3 PlayerOneBlueStartingPosition = new Vector3(-5f, 0f, 0f);
        public Vector3 PlayerTwoBlueStartingPosition = new Vector3(-10f, 0f, -6f);
        public Vector3 PlayerThreeBlueStartingPosition = new Vector3(-10f, 0f, 6f);
        public Vector3 PlayerOneRedStartingPosition = new Vector3(5f, 0f, 0f);
        public Vector3 PlayerTwoRedStartingPosition = new Vector3(10f, 0f, 6f);
        public Vector3 PlayerThreeRedStartingPosition = new Vector3(10f, 0f, -6f);
        public Vector3 BlueGoalEllipseCenterPosition = new Vector3(15f, 0f, 0f);
        public Vector3 RedGoalEllipseCenterPosition = new Vector3(-15f, 0f, 0f);

        // Shared particle systems
        public ParticleSystem ParticleSystemBallDust;
        public ParticleSystem ParticleSystemBallSparks;
        public ParticleSystem ParticleSystemGoalOpenBlue;
        public ParticleSystem ParticleSystemGoalOpenRed;
        public ParticleSystem ParticleSystemScoreFireBlue;
        public ParticleSystem ParticleSystemScoreFireRed;
        public ParticleSystem ParticleSystemShadow;
        public ParticleSystem ParticleSystemSparks;
        public ParticleSystem ParticleSystemTraceIdle;

        private HB_GameManager()
        {
        }

        #region Loading
        /// <summary>
        /// Runs once, on the loading thread, from the main menu's constructor. The level comes
        /// first because its light setting clears every light, goal lights included.
        /// </summary>
        public void LoadGame()
        {
            // Cameras the screens switch to by name; "StandardCamera" comes from BeginRun
            AddCamera("BirdCamera");
            AddCamera("StatsCamera");
            AddCamera("ZoomedCamera");
            AddCamera("NearCamera");

            // Arena
            HB_Scene.Load(ArenaAsset);
            if (HB_Scene.Instance.SpawnPoints.Count == 0)
                HB_Scene.Instance.GenerateSpawnPoints();
            Ellipse arenaBounds = HB_Scene.Instance.Arena.Bounds;

            // Ball
            Ball = new HB_Ball(arenaBounds);
            Ball.Position = BallStartingPosition;
            SceneManager.Instance.Root.AttachChild(Ball);

            // Goals: GoalList[0] is blue and [1] red
            BlueGoal = CreateGoal(TeamEnum.BLUE, BlueGoalEllipseCenterPosition);
            RedGoal = CreateGoal(TeamEnum.RED, RedGoalEllipseCenterPosition);
            GoalList.Add(BlueGoal);
            GoalList.Add(RedGoal);

            // Shared particle systems. Those the code moves to world positions hang from the
            // root; the rest follow the ball or a goal. Each starts off until its event, except
            // the ball's shadow.
            ParticleSystemShadow = LoadSharedSystem("HB_Shadow.ps", SceneManager.Instance.Root, true);
            ParticleSystemBallDust = LoadSharedSystem("HB_BallDust.ps", SceneManager.Instance.Root, false);
            ParticleSystemBallSparks = LoadSharedSystem("HB_BallSparks.ps", SceneManager.Instance.Root, false);
            ParticleSystemTraceIdle = LoadSharedSystem("HB_TraceIdle.ps", Ball, false);
            ParticleSystemSparks = LoadSharedSystem("HB_Sparks.ps", Ball, false);
            ParticleSystemGoalOpenBlue = LoadSharedSystem("HB_GoalOpenBlue.ps", BlueGoal, false);
            ParticleSystemGoalOpenRed = LoadSharedSystem("HB_GoalOpenRed.ps", RedGoal, false);
            // A score in the red goal lights the blue fire and the reverse (HB_Goal.Update), so
            // each fire burns at the goal it answers.
            ParticleSystemScoreFireBlue = LoadSharedSystem("HB_ScoreFireBlue.ps", RedGoal, false);
            ParticleSystemScoreFireRed = LoadSharedSystem("HB_ScoreFireRed.ps", BlueGoal, false);

            // Players
            HB_PlayerBlueprint blueBlueprint = HB_PlayerBlueprint.DeSerialise_NEW(HB_PlayerBlueprint.GetIndexedCharacter(BlueCharacter));
            HB_PlayerBlueprint redBlueprint = HB_PlayerBlueprint.DeSerialise_NEW(HB_PlayerBlueprint.GetIndexedCharacter(RedCharacter));

            PlayerOneBlue = CreatePlayer("PlayerOneBlue", blueBlueprint, BlueCharacter, PlayerOneBlueStartingPosition, 0);
            PlayerTwoBlue = CreatePlayer("PlayerTwoBlue", blueBlueprint, BlueCharacter, PlayerTwoBlueStartingPosition, 1);
            PlayerThreeBlue = CreatePlayer("PlayerThreeBlue", blueBlueprint, BlueCharacter, PlayerThreeBlueStartingPosition, 2);
            PlayerOneRed = CreatePlayer("PlayerOneRed", redBlueprint, RedCharacter, PlayerOneRedStartingPosition, 3);
            PlayerTwoRed = CreatePlayer("PlayerTwoRed", redBlueprint, RedCharacter, PlayerTwoRedStartingPosition, 4);
            PlayerThreeRed = CreatePlayer("PlayerThreeRed", redBlueprint, RedCharacter, PlayerThreeRedStartingPosition, 5);

            BlueList.Add(PlayerOneBlue);
            BlueList.Add(PlayerTwoBlue);
            BlueList.Add(PlayerThreeBlue);
            RedList.Add(PlayerOneRed);
            RedList.Add(PlayerTwoRed);
            RedList.Add(PlayerThreeRed);
            PlayerList.AddRange(BlueList);
            PlayerList.AddRange(RedList);

            // Teammates are the whole team list, the player included. A team defends the goal
            // the other team scores in.
            foreach (HB_Player player in BlueList)
                InitializePlayer(player, BlueList, TeamEnum.BLUE, RedGoal, BlueGoal);
            foreach (HB_Player player in RedList)
                InitializePlayer(player, RedList, TeamEnum.RED, BlueGoal, RedGoal);

            // Crowd: the level holds how many seats of each kind to fill
            string positionPath = ContentLoader.ContentPath + HB_Scene.LevelPath;
            HB_Crowd.InitStatic(StaticCrowdInstance, positionPath + StaticCrowdPositions, CrowdTextures);
            HB_Crowd.Init(CrowdInstance, positionPath + CrowdPositions, CrowdTextures);
            HB_Crowd.PopulateStatic(HB_Scene.Instance.StaticCrowd);
            HB_Crowd.Populate(HB_Scene.Instance.AnimatedCrowd);

            // Rules, collision and AI share this manager's ball, players and goals
            HB_Rules.Instance.Initialize(Ball, PlayerList, GoalList);
            HB_Collision.Instance.SetParameters(PlayerList, Ball, arenaBounds, GoalList);
            HB_HiveMind.Instance.Initialize();
        }

        /// <summary>
        /// Called at a new match (not a rematch), with the bandanas stopped: each team wears the
        /// character picked in the outfit menu. Indices follow the menu's roster and
        /// HB_PlayerBlueprint's character order.
        /// </summary>
        public void ChangeModels()
        {
            int blue = HB_Rules.Instance.BlueModelIndex;
            int red = HB_Rules.Instance.RedModelIndex;
            HB_PlayerBlueprint blueBlueprint = HB_PlayerBlueprint.DeSerialise_NEW(HB_PlayerBlueprint.GetIndexedCharacter(blue));
            HB_PlayerBlueprint redBlueprint = HB_PlayerBlueprint.DeSerialise_NEW(HB_PlayerBlueprint.GetIndexedCharacter(red));

            DressPlayer(PlayerOneBlue, blueBlueprint, blue, 0);
            DressPlayer(PlayerTwoBlue, blueBlueprint, blue, 1);
            DressPlayer(PlayerThreeBlue, blueBlueprint, blue, 2);
            DressPlayer(PlayerOneRed, redBlueprint, red, 3);
            DressPlayer(PlayerTwoRed, redBlueprint, red, 4);
            DressPlayer(PlayerThreeRed, redBlueprint, red, 5);
        }
        #endregion

        #region Subroutines
        private void AddCamera(string name)
        {
            // Same set-up as BeginRun's "StandardCamera"; SetCamera places and aims it on use.
            Camera camera = new Camera(name, SceneManager.Instance.root,
                (float)Math.PI / 4.0f, RenderWindow.AspectRatio, 0.1f, 150.0f);
            HB_CameraManager.Instance.AddCamera(name, camera);
        }

        private HB_Goal CreateGoal(TeamEnum team, Vector3 center)
        {
            HB_Goal goal = new HB_Goal(team, new Ellipse(GOAL_RADIUS, GOAL_RADIUS, center));
            goal.Position = center;
            SceneManager.Instance.Root.AttachChild(goal);
            goal.AttachChild(goal.GoalLight);
            return goal;
        }

        /// <summary>
        /// Character models are text descriptors loaded like HB_MainMenuScreen's third players,
        /// with the shared animation library.
        /// </summary>
        private static ModelInstance LoadCharacterModel(int character)
        {
            ModelInstance model = ModelManager.Load(HB_PlayerBlueprint.GetModelFileFromIndex(character), ContentLoader.Instance, RenderWindow.GraphicsDevice, BufferUsage.WriteOnly, ResourceGroup);
            ModelManager.LoadAnnimations(AnimationAsset, model);
            return model;
        }

        private HB_Player CreatePlayer(string name, HB_PlayerBlueprint blueprint, int character, Vector3 position, int index)
        {
            HB_Player player = new HB_Player(new HB_PlayerBlueprint(blueprint), LoadCharacterModel(character), name);
            player.Position = position;
            SceneManager.Instance.Root.AttachChild(player);

            MaceEntityArr[index] = new Entity(ModelManager.LoadModel(MaceAsset, ContentLoader.Instance, RenderWindow.GraphicsDevice, BufferUsage.WriteOnly, ResourceGroup));
            player.AttachObjectToBone(MaceEntityArr[index], "l_weapon_rotate");

            // State changes read the main track, so an animation must run from the start
            player.ChangeAnimation("idle", TrackMode.LOOP);
            return player;
        }

        /// <summary>
        /// Each player has its own copy of every action effect; InitializeParticles then hangs the
        /// emitters on the player and switches them off.
        /// </summary>
        private static void InitializePlayer(HB_Player player, List<HB_Player> team, TeamEnum teamEnum, HB_Goal homeGoal, HB_Goal enemyGoal)
        {
            player.Initialize(team, teamEnum, homeGoal, enemyGoal, new HB_AIController(), ControllerType.AI);

            // HB_Player.Update sets the charge emitter's affector 0-2, so HB_Charge.ps needs
            // three affectors.
            LoadPlayerEmitters("HB_Push.ps", player.PushEmitters);
            LoadPlayerEmitters("HB_Pull.ps", player.PullEmitters);
            LoadPlayerEmitters("HB_Charge.ps", player.ChargeEmitters);
            LoadPlayerEmitters("HB_Tackle.ps", player.TackleEmitters);
            LoadPlayerEmitters("HB_Smashed.ps", player.SmashedEmitters);
            LoadPlayerEmitters("HB_Death.ps", player.DeathEmitters);
            LoadPlayerEmitters("HB_PlayerBlood.ps", player.BloodEmitters);
            LoadPlayerEmitters("HB_PlayerBlood2.ps", player.BloodEmitters2);
            LoadPlayerEmitters("HB_Owner.ps", player.OwnerEmitters);
            player.InitializeParticles();
        }

        private static void LoadPlayerEmitters(string asset, List<ParticleEmitter> emitters)
        {
            ParticleSystem ps = ParticleManager.LoadSystem_NEW(asset, ResourceGroup);
            ParticleManager.AddSystem(ps);
            emitters.AddRange(ps.Emitters);
        }

        private static ParticleSystem LoadSharedSystem(string asset, SceneObject parent, bool enable)
        {
            ParticleSystem ps = ParticleManager.LoadSystem_NEW(asset, ResourceGroup);
            ParticleManager.AddSystem(ps);
            foreach (ParticleEmitter emitter in ps.Emitters)
            {
                parent.AttachChild(emitter);
                emitter.Enable = enable;
            }
            return ps;
        }

        /// <summary>
        /// A new model has new bones, so the mace is hung again; the bandana hangs itself on the
        /// neck every frame, and is re-added here if a 2v2 match disposed it.
        /// </summary>
        private void DressPlayer(HB_Player player, HB_PlayerBlueprint blueprint, int character, int index)
        {
            player.Blueprint = new HB_PlayerBlueprint(blueprint);
            player.SetModel(LoadCharacterModel(character));
            player.AttachObjectToBone(MaceEntityArr[index], "l_weapon_rotate");
            player.ChangeAnimation("idle", TrackMode.LOOP);
            player.CreateBandana();
        }
        #endregion
    }
}
