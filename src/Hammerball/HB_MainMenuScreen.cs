/*
 * Runs the main-menu screen: a press-Start screen, the main menu, options with settings,
 * how-to-play and credits, game setup, and team and character selection, all drawn over a live AI
 * match in the background. The constructor loads six GUI layouts and wires MenuControllers for
 * their panels to the select, back and selection-changed handlers below, which pass focus and
 * controllers between layouts. Each frame Update advances every layout, the background scene and
 * SidewaysController, which reads four pads and acts on whatever currentSliderPanel points to: the
 * volume bar, a setup value, the sides panel or the outfit panel. Choices go into the HB_Rules
 * singleton, and once characters are confirmed Update switches to the loading screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using Belvavio.Engine.Audio;
using Belvavio.Engine.Core;
using Belvavio.Engine.Graphics;
using Belvavio.Engine.Physics;
using Belvavio.Engine.Util;
using Belvavio.Engine.Gui;

namespace Belvavio.Hammerball
{
	/// <summary>
	/// A GameScreen constructed with the name "MainMenuScreen". Its state lives partly in its own
	/// fields and partly in the HB_Rules, HB_GameManager and HB_AudioManager singletons, which the
	/// handlers below read and write directly.
	/// </summary>
	public class HB_MainMenuScreen : GameScreen
	{
#region Identifiers

        private float MainMenuTimer = 1f;

		/// <summary>
		/// Team names shown under the outfit portrait. Entry i goes with PortraitIndex entry i, so
		/// both lists must keep the same length (twelve) and the same order.
		/// </summary>
		private List<string> NameIndex = new List<string>();
		/// <summary>
		/// Offset of each character's portrait inside one shared image, in 128-unit steps laid out
		/// four across and three down. It is written to the portrait Sprite's ImagePosition.
		/// </summary>
		private List<Vector2> PortraitIndex = new List<Vector2>();
		
        /// <summary>
        /// Seconds since the last Activate, advanced in Draw; the scene is drawn only once this
        /// passes 0.05.
        /// </summary>
        private float timeSinceActivate;

		/// <summary>
		/// Character currently shown for each team on the outfit panel, as an index into
		/// PortraitIndex and NameIndex. There is one value per team, shared by every pad on that
		/// team, and it is copied into HB_Rules when the outfit is confirmed.
		/// </summary>
		private int PortraitIndexRed = 0;
		private int PortraitIndexBlue = 0;

		/// <summary>
		/// Scale of BarVolume: at 1, a full bar means volume 1.
		/// </summary>
		private int maxMusicVolume = 1;
        /// <summary>
        /// While false, the stick no longer moves the volume bar or the setup values, even if
        /// currentSliderPanel is set. The handlers switch it on when entering the settings' volume
        /// row or game setup, and off when leaving them.
        /// </summary>
        private bool useSlider = true;

        /// <summary>
        /// Each GuiScreen below is one loaded layout, and its GuiPanel is the part a MenuController
        /// navigates. A layout only reacts to a pad while that controller is added to it.
        /// </summary>
        private GuiScreen  MainGui;
        private GuiPanel   main;
        private MenuController mainController;

        private GuiScreen OptionsGui;
        private GuiPanel  options;
        private MenuController optionsController;

        /// <summary>
        /// Settings and how-to-play are sub-panels of OptionsGui. They have their own controllers
        /// but no layout of their own.
        /// </summary>
        private GuiPanel settings;
        private MenuController settingsController;

        private GuiPanel howtoplay;
        private MenuController howtoplayController;

        private GuiScreen GameSetupGui;
        private GuiPanel  gamesetup;
        private MenuController gameSetupController;

        private GuiScreen TeamSelectGui;
        private GuiPanel sides;
        private MenuController sidesController;

        /// <summary>
        /// Second panel of TeamSelectGui, where each team's character is picked after sides are
        /// chosen.
        /// </summary>
        private GuiPanel outfit;
        private MenuController outfitController;

        /// <summary>
        /// The one place SidewaysController looks to decide what left and right do. It holds the
        /// volume slider, a setup row's value box, the sides panel, the outfit panel, or null for
        /// nothing. The select, back and selection-changed handlers must repoint it whenever focus
        /// moves.
        /// </summary>
        private GuiPanel currentSliderPanel = null;

        /// <summary>
        /// The volume bar. Its ImageWidth is the bar's fill and so the stored crowd and effect
        /// volume.
        /// </summary>
        private Sprite volumeSprite;

        private GuiScreen CreditsGui;
        private GuiPanel  credits;
        private MenuController creditsController;

        private GuiScreen StartGui;
        private GuiPanel start;

        /// <summary>
        /// Holds start while the press-Start screen is up and null once a pad has pressed Start.
        /// OnMainBack sets it back to start.
        /// </summary>
        private GuiPanel ActivePanel;

        /// <summary>
        /// Full width of the volume bar as loaded. It is the upper bound for ImageWidth and the
        /// divisor in BarVolume.
        /// </summary>
        private int volumeSpriteWidth;

        /// <summary>
        /// The crowd and effect volume that the settings' bar shows.
        /// </summary>
        private float BarVolume
        {
            // Worked example: with a full width of 200 and the bar cut to 150, this gives 1 * 150
            // / 200 = 0.75. An empty bar gives 0.
            get { return ((float)maxMusicVolume * (float)volumeSprite.ImageWidth) / (float)volumeSpriteWidth; }
        }

        /// <summary>
        /// Each pad's horizontal input from the previous frame. A step in the sides and outfit
        /// panels fires only when the input's size passes 0.5 this frame after being at most 0.5
        /// the frame before, so holding the stick counts once.
        /// </summary>
        private float previousInputDirectionOne;
        private float previousInputDirectionTwo;
        private float previousInputDirectionThree;
        private float previousInputDirectionFour;
        /// <summary>
        /// The same, for ActivePlayer's pad, used by the setup value boxes.
        /// </summary>
        private float previousMainInputDirection;

        /// <summary>
        /// Set once a team with no human player has been given a random character on the outfit
        /// panel, so the pick is not redone every frame. It is cleared whenever the outfit panel is
        /// left.
        /// </summary>
        private bool BlueCharsRandomized = false;
        private bool RedCharsRandomized = false;
        /// <summary>
        /// Pad states read at the start of each SidewaysController call.
        /// </summary>
        private GamePadState currentStateOne;
        private GamePadState currentStateTwo;
        private GamePadState currentStateThree;
        private GamePadState currentStateFour;

        /// <summary>
        /// State of the pad that owns the menus (ActivePlayer), which alone steers the volume bar
        /// and the setup values.
        /// </summary>
        private GamePadState mainGamePadState;

        /// <summary>
        /// Right-stick targets for the credits sequence: up, right, left, then up again. Only the
        /// axis tested in each step of Update matters.
        /// </summary>
        private Vector2[] EasterStates = new Vector2[] { new Vector2(0, .5f), new Vector2(.5f, 0), new Vector2(-.5f, 0), new Vector2(0, .5f) };
        /// <summary>
        /// True while the credits are open; only then does Update track the sequence.
        /// </summary>
        private bool EasterEggTry = false;
        /// <summary>
        /// Player one's pad on the previous frame. A step counts only if its right stick was
        /// exactly centred then.
        /// </summary>
        private GamePadState oldGps;
        /// <summary>
        /// Steps of the sequence done so far; 4 means finished.
        /// </summary>
        private int EasterCounter = 0;
        /// <summary>
        /// Set when the right stick is seen centred and cleared after each counted step, so each
        /// step needs the stick to return to centre first.
        /// </summary>
        private bool ResetToInitial = false;

        /// <summary>
        /// Set when characters are confirmed. Update then waits for TeamSelectGui's effects to
        /// finish before switching screens.
        /// </summary>
        private bool IsLastGuiScreenDone = false;

        /// <summary>
        /// Scratch reference that PlayerNames reuses for each pad in turn.
        /// </summary>
        private SignedInGamer gamer;

        /// <summary>
        /// Pad that owns the menus. It is the first signed-in gamer's pad at construction, then
        /// whichever pad pressed Start.
        /// </summary>
        private PlayerIndex ActivePlayer;

        /// <summary>
        /// Count of signed-in gamers, taken in Activate and refreshed by Update while the sides
        /// panel is current.
        /// </summary>
        private int NumberOfGamers;

        /// <summary>
        /// Gamertags longer than this are cut to this many characters plus "...".
        /// </summary>
        private int MaxGamerTagLength = 8;
        /// <summary>
        /// Also written by TrimGamerTag, which returns it.
        /// </summary>
        private string TrimmedGamerTag = string.Empty;
        private string gamertag = string.Empty;

#endregion
#region Constructor

		/// <summary>
		/// Builds every menu once. It loads the six layouts, pairs each navigable panel with a
		/// MenuController bound to ActivePlayer and hooks up its handlers, then fills the portrait
		/// and name tables and loads the game through HB_GameManager. Only MainGui gets its
		/// controller here; the others are added as their menus are entered.
		/// </summary>
		public HB_MainMenuScreen() : base("MainMenuScreen")
		{
            // Takes only the first signed-in gamer. With none, ActivePlayer keeps its default,
            // PlayerIndex.One.
            foreach (SignedInGamer a in Gamer.SignedInGamers)
            {
                ActivePlayer = a.PlayerIndex;
                break;
            }

            // DeSerialise_NEW builds a GuiScreen from a layout file. The panel names passed to
            // GetPanel and GetChild below must match names in these files.
            MainGui = GuiScreen.DeSerialise_NEW("HammerballMainMenu.gui");

            main = MainGui.GetPanel("menu");
            mainController = new MenuController(main, ActivePlayer);
            mainController.AddListener_OnSelect(OnSelectMenuItem);
            mainController.AddListener_OnBack(OnMainBack);
            mainController.AddListener_OnXButton(OnMainXButton);
            // At start only the main menu listens to its pad; the other controllers are added on
            // demand.
            MainGui.AddController(mainController);

            OptionsGui = GuiScreen.DeSerialise_NEW("HammerballOptions.gui");

            // Options, settings and how-to-play are three children of the same "options" panel and
            // share the OptionsGui layout, each with its own controller.
            options = OptionsGui.GetPanel("options").GetChild("menu");
            optionsController = new MenuController(options, ActivePlayer);
            optionsController.AddListener_OnSelect(OnSelectOptionsItem);
            optionsController.AddListener_OnBack(OnOptionsBack);

            settings = OptionsGui.GetPanel("options").GetChild("settings");
            settingsController = new MenuController(settings, ActivePlayer);
            settingsController.AddListener_OnSelect(OnSelectSettingsItem);
            settingsController.AddListener_OnBack(OnSettingsBack);
            // Selection changes on the settings panel decide whether the stick drives the volume
            // bar; see OnSelectionChangedSettings.
            settingsController.AddListener_OnSelectionChanged(OnSelectionChangedSettings);

            howtoplay = OptionsGui.GetPanel("options").GetChild("howtoplay");
            howtoplayController = new MenuController(howtoplay, ActivePlayer);
            howtoplayController.AddListener_OnBack(OnHowtoplayBack);
            howtoplayController.AddListener_OnSelect(OnHowtoplaySelect);

            GameSetupGui = GuiScreen.DeSerialise_NEW("HammerballSetupGame.gui");

            gamesetup = GameSetupGui.GetPanel("setup").GetChild("menu");
            gameSetupController = new MenuController(gamesetup, ActivePlayer);
            gameSetupController.AddListener_OnSelect(OnSelectGameSetupItem);
            gameSetupController.AddListener_OnBack(OnGameSetupBack);
            // Moving between setup rows repoints currentSliderPanel at the focused row's value
            // box.
            gameSetupController.AddListener_OnSelectionChanged(OnSelectionChangedGameSetup);

            TeamSelectGui = GuiScreen.DeSerialise_NEW("HammerballTeams.gui");

            // The sides panel holds "unassigned", "blue" and "red" columns with one slot per pad.
            // Whichever column has that pad's slot enabled records its team.
            sides = TeamSelectGui.GetPanel("sides");
            sidesController = new MenuController(sides, ActivePlayer);
            sidesController.AddListener_OnSelect(OnSelectTeamSelectItem);
            sidesController.AddListener_OnBack(OnSideSelectBack);

            outfit = TeamSelectGui.GetPanel("teams");
            outfitController = new MenuController(outfit, ActivePlayer);
            outfitController.AddListener_OnSelect(OnSelectOutfitSelectItem);
            outfitController.AddListener_OnBack(OnOutfitSelectBack);

            CreditsGui = GuiScreen.DeSerialise_NEW("HammerballCredits.gui");

            // The credits have a controller only for going back.
            credits = CreditsGui.Root.GetChild("selector");
            creditsController = new MenuController(credits, ActivePlayer);
            creditsController.AddListener_OnBack(OnCreditsBack);

            StartGui = GuiScreen.DeSerialise_NEW("HammerballStart.gui");

            // The press-Start panel has no controller. SidewaysController polls all four pads for
            // Start while ActivePanel is start.
            start = StartGui.Root.GetChild("start");
            ActivePanel = start;

            // Points at the volume slider before any menu is entered.
            currentSliderPanel = settings.GetChild("volume").GetChild("slider");

            // The same panel as currentSliderPanel above, reached through the indexer and cast to
            // Sprite so its width can be read and changed.
            volumeSprite = (Sprite)settings["volume"]["slider"];

            // Read before any input, so the width at load becomes the bar's full scale.
            volumeSpriteWidth = volumeSprite.ImageWidth;

            // Twelve cells: four across at x 0, 128, 256 and 384, and three down at y 0, 128 and
            // 256.
            PortraitIndex.Add(new Vector2(0, 0));
            PortraitIndex.Add(new Vector2(128, 0));
            PortraitIndex.Add(new Vector2(256, 0));
            PortraitIndex.Add(new Vector2(384, 0));
            PortraitIndex.Add(new Vector2(0, 128));
            PortraitIndex.Add(new Vector2(128, 128));
            PortraitIndex.Add(new Vector2(256, 128));
            PortraitIndex.Add(new Vector2(384, 128));
            PortraitIndex.Add(new Vector2(0, 256));
            PortraitIndex.Add(new Vector2(128, 256));
            PortraitIndex.Add(new Vector2(256, 256));
            PortraitIndex.Add(new Vector2(384, 256));

            // Names in the same order as the cells above.
            NameIndex.Add("Ants");
			NameIndex.Add("Plates");
			NameIndex.Add("Birdies");
			NameIndex.Add("Sharkies");
			NameIndex.Add("Demons");
			NameIndex.Add("Amazons");
			NameIndex.Add("Fishies");
			NameIndex.Add("Pixies");
            NameIndex.Add("Elephants");
            NameIndex.Add("Scubas");
            NameIndex.Add("Monies");
            NameIndex.Add("Darkoes");

            // Loaded here, once per screen instance, and not on each Activate.
            HB_GameManager.Instance.LoadGame();

		}
#endregion
#region Activate/Deactivate

		/// <summary>
		/// Prepares the screen each time it becomes active. It shows the start screen on first
		/// start or the main menu otherwise, and makes sure each team fields three AI players in
		/// the background match. It then resets the match flags in HB_Rules, reads the signed-in
		/// gamer count and sets the camera. Input is resumed last, before the base call.
		/// </summary>
		public override void Activate()
		{
            timeSinceActivate = 0;

            // FirstStart is cleared in Deactivate, so the press-Start screen shows only the first
            // time. Later visits open the main menu directly with its controller.
            if (HB_Rules.Instance.FirstStart == true)
            {
                StartGui.Root.OnFocus();
                StartGui.Root.OnSelect();
            }
            else if (HB_Rules.Instance.FirstStart == false)
            {
                MainGui.AddController(mainController);
                main.OnFocus();
                MainGui.Root.OnSelect();
            }

            // SidewaysController sets MaxPlayers to 2 for team size 0. In that case the third
            // player of each team gets its model, animations, mace and scene node and joins its
            // team list, so the background runs with three players per team.
            if (HB_Rules.Instance.MaxPlayers == 2)
            {
                ModelInstance ThirdBluePlayer = ModelManager.Load("m_darko.model", ContentLoader.Instance, RenderWindow.GraphicsDevice, BufferUsage.WriteOnly, "Persistent");
                ModelInstance ThirdRedPlayer = ModelManager.Load("m_ant.model", ContentLoader.Instance, RenderWindow.GraphicsDevice, BufferUsage.WriteOnly, "Persistent");
                ModelManager.LoadAnnimations("hammerball.anim", ThirdBluePlayer);
                ModelManager.LoadAnnimations("hammerball.anim", ThirdRedPlayer);

                HB_GameManager.Instance.PlayerThreeBlue.SetModel(ThirdBluePlayer);
                HB_GameManager.Instance.PlayerThreeRed.SetModel(ThirdRedPlayer);                

                ModelInstance maceModel = ModelManager.LoadModel("mace_hammer", ContentLoader.Instance, RenderWindow.GraphicsDevice, BufferUsage.WriteOnly, "Persistent");
                // Mace slots 2 and 5 go to the third blue and third red player, and both share the
                // one loaded mace model.
                HB_GameManager.Instance.MaceEntityArr[2].SetModel(maceModel);
                HB_GameManager.Instance.MaceEntityArr[5].SetModel(maceModel);

                HB_GameManager.Instance.PlayerThreeBlue.AttachObjectToBone(HB_GameManager.Instance.MaceEntityArr[2], "l_weapon_rotate");
                HB_GameManager.Instance.PlayerThreeRed.AttachObjectToBone(HB_GameManager.Instance.MaceEntityArr[5], "l_weapon_rotate");

                HB_GameManager.Instance.PlayerThreeBlue.ChangeAnimation("idle", TrackMode.LOOP);
                HB_GameManager.Instance.PlayerThreeRed.ChangeAnimation("idle", TrackMode.LOOP);

                SceneManager.Instance.Root.AttachChild(HB_GameManager.Instance.PlayerThreeBlue);
                SceneManager.Instance.Root.AttachChild(HB_GameManager.Instance.PlayerThreeRed);

                HB_GameManager.Instance.BlueList.Add(HB_GameManager.Instance.PlayerThreeBlue);
                HB_GameManager.Instance.RedList.Add(HB_GameManager.Instance.PlayerThreeRed);

                // PlayerList is rebuilt from scratch as the blue list followed by the red list, so
                // it holds the new third players exactly once.
                HB_GameManager.Instance.PlayerList.Clear();

                foreach (HB_Player player in HB_GameManager.Instance.BlueList)
                    HB_GameManager.Instance.PlayerList.Add(player);
                foreach (HB_Player player in HB_GameManager.Instance.RedList)
                    HB_GameManager.Instance.PlayerList.Add(player);

                // The ball model is loaded again in this branch as well.
                ModelInstance bModel = ModelManager.Load("HB_ball", ContentLoader.Instance, RenderWindow.GraphicsDevice, BufferUsage.WriteOnly, "Persistent");
                HB_GameManager.Instance.Ball.SetModel(bModel);
            }

            // Every player in the list is handed a new AI controller, whatever controlled it
            // before, since the background match plays itself.
            foreach (HB_Player player in HB_GameManager.Instance.PlayerList)
            {
                player.controllerType = ControllerType.AI;
                player.SceneController = new HB_AIController();
            }

            // The help entry is only shown in trial mode; Update refreshes this every frame too.
            MainGui.Root.GetChild("menu").GetChild("help").Enabled = Guide.IsTrialMode;

            // Both teams' AI runs the three-against-three state.
            HB_HiveMind.Instance.ChangeBlueState(HB_State_3v3_3AI.Instance);
            HB_HiveMind.Instance.ChangeRedState(HB_State_3v3_3AI.Instance);

            HB_Rules.Instance.GameStarted = false;
            HB_Rules.Instance.SetPauseOnly(false);
            HB_Rules.Instance.Rematch = false;

            // Update compares against this to notice gamers signing in or out while the sides
            // panel is current.
            NumberOfGamers = Gamer.SignedInGamers.Count;

            HB_CameraManager.Instance.SetCamera("BirdCamera", 
                                                null, 
								                new Vector3(-35.0f, 70.0f, 0.0f),
								                Vector3.Zero,
								                Vector3.Right,
								                MathHelper.Pi / 4.0f);

            // Input is re-enabled only after the menus and scene are set up.
            Belvavio.Engine.Core.Application.SuspendAllInput = false;
			base.Activate();
		}

		/// <summary>
		/// Returns the tag unchanged if it has at most MaxGamerTagLength characters, otherwise its
		/// first MaxGamerTagLength characters plus "...". Example with the limit of 8: the
		/// 14-character tag "ABCDEFGHIJKLMN" becomes "ABCDEFGH..." (11 characters), while
		/// "ABCDEFGH" stays as it is.
		/// </summary>
		private string TrimGamerTag(string gamertag)
        {
            if (gamertag.Length > MaxGamerTagLength)
            {
                TrimmedGamerTag = string.Empty;

                for (int i = 0; i < MaxGamerTagLength; i++)
                {
                    TrimmedGamerTag += gamertag[i];
                }

                TrimmedGamerTag += "...";
            }
            else
            {
                TrimmedGamerTag = gamertag;
            }

            return TrimmedGamerTag;
        }

        /// <summary>
        /// Fills the team-select name labels for pads one to four. A signed-in pad shows its
        /// trimmed gamertag, and an unsigned connected pad shows "Player One" and so on. A
        /// disconnected pad has its slot hidden in all three columns, so it cannot be assigned; once
        /// connected again, it is back among the unassigned.
        /// </summary>
        private void PlayerNames()
        {            
            //Player 1 (Keyboard / Gamepad controls)
                gamer = Gamer.SignedInGamers[PlayerIndex.One];
                // The shared gamertag field is cleared once here. Each signed-in branch below sets
                // it through TrimGamerTag before using it.
                gamertag = string.Empty;

                if (gamer != null)// without a signed-in gamer, a "Player #" tag is shown instead
                {
                    GamePadState gamepad = Application.GetGamePadState(PlayerIndex.One);

                    if (gamepad.IsConnected)
                    {
                        gamertag = TrimGamerTag(gamer.Gamertag);
                        ((Label)sides.GetChild("unassigned").GetChild("PLAYER_ONE").GetChild("name")).Text = gamertag;
                        ((Label)sides.GetChild("blue").GetChild("PLAYER_ONE").GetChild("name")).Text = gamertag;
                        ((Label)sides.GetChild("red").GetChild("PLAYER_ONE").GetChild("name")).Text = gamertag;

                        ((Label)sides.GetChild("unassigned").GetChild("PLAYER_ONE").GetChild("name")).Enabled = true;
                        ((Label)sides.GetChild("blue").GetChild("PLAYER_ONE").GetChild("name")).Enabled = true;
                        ((Label)sides.GetChild("red").GetChild("PLAYER_ONE").GetChild("name")).Enabled = true;
                    }
                    else
                    {
                        ((Label)sides.GetChild("unassigned").GetChild("PLAYER_ONE").GetChild("name")).Enabled = false;
                        ((Label)sides.GetChild("blue").GetChild("PLAYER_ONE").GetChild("name")).Enabled = false;
                        ((Label)sides.GetChild("red").GetChild("PLAYER_ONE").GetChild("name")).Enabled = false;

                        // Disabling the slot in all three columns also removes the team flag that
                        // OnSelectTeamSelectItem reads. RedPlayers and BluePlayers are left as
                        // they were.
                        sides.GetChild("unassigned").GetChild("PLAYER_ONE").Enabled = false;
                        sides.GetChild("blue").GetChild("PLAYER_ONE").Enabled = false;
                        sides.GetChild("red").GetChild("PLAYER_ONE").Enabled = false;
                    }
                }
                else if (gamer == null)
                {
                    GamePadState gamepad = Application.GetGamePadState(PlayerIndex.One);

                    if (gamepad.IsConnected)
                    {
                        ((Label)sides.GetChild("unassigned").GetChild("PLAYER_ONE").GetChild("name")).Text =  "Player " + PlayerIndex.One;
                        ((Label)sides.GetChild("blue").GetChild("PLAYER_ONE").GetChild("name")).Text = "Player " + PlayerIndex.One;
                        ((Label)sides.GetChild("red").GetChild("PLAYER_ONE").GetChild("name")).Text = "Player " + PlayerIndex.One;

                        ((Label)sides.GetChild("unassigned").GetChild("PLAYER_ONE").GetChild("name")).Enabled = true;
                        ((Label)sides.GetChild("blue").GetChild("PLAYER_ONE").GetChild("name")).Enabled = true;
                        ((Label)sides.GetChild("red").GetChild("PLAYER_ONE").GetChild("name")).Enabled = true;
                    }
                    else
                    {
                        ((Label)sides.GetChild("unassigned").GetChild("PLAYER_ONE").GetChild("name")).Enabled = false;
                        ((Label)sides.GetChild("blue").GetChild("PLAYER_ONE").GetChild("name")).Enabled = false;
                        ((Label)sides.GetChild("red").GetChild("PLAYER_ONE").GetChild("name")).Enabled = false;

                        sides.GetChild("unassigned").GetChild("PLAYER_ONE").Enabled = false;
                        sides.GetChild("blue").GetChild("PLAYER_ONE").Enabled = false;
                        sides.GetChild("red").GetChild("PLAYER_ONE").Enabled = false;
                    }
                }

                // A slot hidden while its pad was disconnected comes back unassigned.
                if (Application.GetGamePadState(PlayerIndex.One).IsConnected && !sides.GetChild("blue").GetChild("PLAYER_ONE").Enabled && !sides.GetChild("red").GetChild("PLAYER_ONE").Enabled)
                    sides.GetChild("unassigned").GetChild("PLAYER_ONE").Enabled = true;

            //player 2 (Gamepad only)
                gamer = Gamer.SignedInGamers[PlayerIndex.Two];

                // Pads two to four follow the same steps as pad one, each with its own PLAYER_TWO,
                // PLAYER_THREE or PLAYER_FOUR slots.
                if (gamer != null)
                {
                    GamePadState gamepad = Application.GetGamePadState(PlayerIndex.Two);

                    if (gamepad.IsConnected)
                    {
                        gamertag = TrimGamerTag(gamer.Gamertag);
                        ((Label)sides.GetChild("unassigned").GetChild("PLAYER_TWO").GetChild("name")).Text = gamertag;
                        ((Label)sides.GetChild("blue").GetChild("PLAYER_TWO").GetChild("name")).Text = gamertag;
                        ((Label)sides.GetChild("red").GetChild("PLAYER_TWO").GetChild("name")).Text = gamertag;

                        ((Label)sides.GetChild("unassigned").GetChild("PLAYER_TWO").GetChild("name")).Enabled = true;
                        ((Label)sides.GetChild("blue").GetChild("PLAYER_TWO").GetChild("name")).Enabled = true;
                        ((Label)sides.GetChild("red").GetChild("PLAYER_TWO").GetChild("name")).Enabled = true;
                    }
                    else
                    {
                        ((Label)sides.GetChild("unassigned").GetChild("PLAYER_TWO").GetChild("name")).Enabled = false;
                        ((Label)sides.GetChild("blue").GetChild("PLAYER_TWO").GetChild("name")).Enabled = false;
                        ((Label)sides.GetChild("red").GetChild("PLAYER_TWO").GetChild("name")).Enabled = false;

                        sides.GetChild("unassigned").GetChild("PLAYER_TWO").Enabled = false;
                        sides.GetChild("blue").GetChild("PLAYER_TWO").Enabled = false;
                        sides.GetChild("red").GetChild("PLAYER_TWO").Enabled = false;
                    }
                }
                else if (gamer == null)
                {
                    GamePadState gamepad = Application.GetGamePadState(PlayerIndex.Two);

                    if (gamepad.IsConnected)
                    {
                        ((Label)sides.GetChild("unassigned").GetChild("PLAYER_TWO").GetChild("name")).Text = "Player " + PlayerIndex.Two;
                        ((Label)sides.GetChild("blue").GetChild("PLAYER_TWO").GetChild("name")).Text = "Player " + PlayerIndex.Two;
                        ((Label)sides.GetChild("red").GetChild("PLAYER_TWO").GetChild("name")).Text = "Player " + PlayerIndex.Two;

                        ((Label)sides.GetChild("unassigned").GetChild("PLAYER_TWO").GetChild("name")).Enabled = true;
                        ((Label)sides.GetChild("blue").GetChild("PLAYER_TWO").GetChild("name")).Enabled = true;
                        ((Label)sides.GetChild("red").GetChild("PLAYER_TWO").GetChild("name")).Enabled = true;
                    }
                    else
                    {
                        ((Label)sides.GetChild("unassigned").GetChild("PLAYER_TWO").GetChild("name")).Enabled = false;
                        ((Label)sides.GetChild("blue").GetChild("PLAYER_TWO").GetChild("name")).Enabled = false;
                        ((Label)sides.GetChild("red").GetChild("PLAYER_TWO").GetChild("name")).Enabled = false;

                        sides.GetChild("unassigned").GetChild("PLAYER_TWO").Enabled = false;
                        sides.GetChild("blue").GetChild("PLAYER_TWO").Enabled = false;
                        sides.GetChild("red").GetChild("PLAYER_TWO").Enabled = false;
                    }
                }

                // The slot returns to the unassigned column only if neither team column holds it,
                // so a pad already on a team keeps its side.
                if (Application.GetGamePadState(PlayerIndex.Two).IsConnected && !sides.GetChild("blue").GetChild("PLAYER_TWO").Enabled && !sides.GetChild("red").GetChild("PLAYER_TWO").Enabled)
                    sides.GetChild("unassigned").GetChild("PLAYER_TWO").Enabled = true;

            //Player 3 (Gamepad only)
                gamer = Gamer.SignedInGamers[PlayerIndex.Three];

                if (gamer != null)
                {
                    GamePadState gamepad = Application.GetGamePadState(PlayerIndex.Three);

                    if (gamepad.IsConnected)
                    {
                        gamertag = TrimGamerTag(gamer.Gamertag);
                        ((Label)sides.GetChild("unassigned").GetChild("PLAYER_THREE").GetChild("name")).Text = gamertag;
                        ((Label)sides.GetChild("blue").GetChild("PLAYER_THREE").GetChild("name")).Text = gamertag;
                        ((Label)sides.GetChild("red").GetChild("PLAYER_THREE").GetChild("name")).Text = gamertag;
                        ((Label)sides.GetChild("unassigned").GetChild("PLAYER_THREE").GetChild("name")).Enabled = true;
                        ((Label)sides.GetChild("blue").GetChild("PLAYER_THREE").GetChild("name")).Enabled = true;
                        ((Label)sides.GetChild("red").GetChild("PLAYER_THREE").GetChild("name")).Enabled = true;
                    }
                    else
                    {
                        ((Label)sides.GetChild("unassigned").GetChild("PLAYER_THREE").GetChild("name")).Enabled = false;
                        ((Label)sides.GetChild("blue").GetChild("PLAYER_THREE").GetChild("name")).Enabled = false;
                        ((Label)sides.GetChild("red").GetChild("PLAYER_THREE").GetChild("name")).Enabled = false;

                        sides.GetChild("unassigned").GetChild("PLAYER_THREE").Enabled = false;
                        sides.GetChild("blue").GetChild("PLAYER_THREE").Enabled = false;
                        sides.GetChild("red").GetChild("PLAYER_THREE").Enabled = false;
                    }
                }
                else if (gamer == null)
                {
                    GamePadState gamepad = Application.GetGamePadState(PlayerIndex.Three);
                    if (gamepad.IsConnected)
                    {
                        ((Label)sides.GetChild("unassigned").GetChild("PLAYER_THREE").GetChild("name")).Text = "Player " + PlayerIndex.Three;
                        ((Label)sides.GetChild("blue").GetChild("PLAYER_THREE").GetChild("name")).Text = "Player " + PlayerIndex.Three;
                        ((Label)sides.GetChild("red").GetChild("PLAYER_THREE").GetChild("name")).Text = "Player " + PlayerIndex.Three;

                        ((Label)sides.GetChild("unassigned").GetChild("PLAYER_THREE").GetChild("name")).Enabled = true;
                        ((Label)sides.GetChild("blue").GetChild("PLAYER_THREE").GetChild("name")).Enabled = true;
                        ((Label)sides.GetChild("red").GetChild("PLAYER_THREE").GetChild("name")).Enabled = true;
                    }
                    else
                    {
                        ((Label)sides.GetChild("unassigned").GetChild("PLAYER_THREE").GetChild("name")).Enabled = false;
                        ((Label)sides.GetChild("blue").GetChild("PLAYER_THREE").GetChild("name")).Enabled = false;
                        ((Label)sides.GetChild("red").GetChild("PLAYER_THREE").GetChild("name")).Enabled = false;

                        sides.GetChild("unassigned").GetChild("PLAYER_THREE").Enabled = false;
                        sides.GetChild("blue").GetChild("PLAYER_THREE").Enabled = false;
                        sides.GetChild("red").GetChild("PLAYER_THREE").Enabled = false;
                    }
                }

                if (Application.GetGamePadState(PlayerIndex.Three).IsConnected && !sides.GetChild("blue").GetChild("PLAYER_THREE").Enabled && !sides.GetChild("red").GetChild("PLAYER_THREE").Enabled)
                    sides.GetChild("unassigned").GetChild("PLAYER_THREE").Enabled = true;

            //Player 4 (Gamepad only)
                gamer = Gamer.SignedInGamers[PlayerIndex.Four];

                if (gamer != null)
                {
                    GamePadState gamepad = Application.GetGamePadState(PlayerIndex.Four);

                    if (gamepad.IsConnected)
                    {
                        gamertag = TrimGamerTag(gamer.Gamertag);
                        ((Label)sides.GetChild("unassigned").GetChild("PLAYER_FOUR").GetChild("name")).Text = gamertag;
                        ((Label)sides.GetChild("blue").GetChild("PLAYER_FOUR").GetChild("name")).Text = gamertag;
                        ((Label)sides.GetChild("red").GetChild("PLAYER_FOUR").GetChild("name")).Text = gamertag;

                        ((Label)sides.GetChild("unassigned").GetChild("PLAYER_FOUR").GetChild("name")).Enabled = true;
                        ((Label)sides.GetChild("blue").GetChild("PLAYER_FOUR").GetChild("name")).Enabled = true;
                        ((Label)sides.GetChild("red").GetChild("PLAYER_FOUR").GetChild("name")).Enabled = true;
                    }
                    else
                    {
                        ((Label)sides.GetChild("unassigned").GetChild("PLAYER_FOUR").GetChild("name")).Enabled = false;
                        ((Label)sides.GetChild("blue").GetChild("PLAYER_FOUR").GetChild("name")).Enabled = false;
                        ((Label)sides.GetChild("red").GetChild("PLAYER_FOUR").GetChild("name")).Enabled = false;

                        sides.GetChild("unassigned").GetChild("PLAYER_FOUR").Enabled = false;
                        sides.GetChild("blue").GetChild("PLAYER_FOUR").Enabled = false;
                        sides.GetChild("red").GetChild("PLAYER_FOUR").Enabled = false;
                    }
                }
                else if (gamer == null)
                {
                    GamePadState gamepad = Application.GetGamePadState(PlayerIndex.Four);

                    if (gamepad.IsConnected)
                    {
                        ((Label)sides.GetChild("unassigned").GetChild("PLAYER_FOUR").GetChild("name")).Text = "Player " + PlayerIndex.Four;
                        ((Label)sides.GetChild("blue").GetChild("PLAYER_FOUR").GetChild("name")).Text = "Player " + PlayerIndex.Four;
                        ((Label)sides.GetChild("red").GetChild("PLAYER_FOUR").GetChild("name")).Text = "Player " + PlayerIndex.Four;

                        ((Label)sides.GetChild("unassigned").GetChild("PLAYER_FOUR").GetChild("name")).Enabled = true;
                        ((Label)sides.GetChild("blue").GetChild("PLAYER_FOUR").GetChild("name")).Enabled = true;
                        ((Label)sides.GetChild("red").GetChild("PLAYER_FOUR").GetChild("name")).Enabled = true;
                    }
                    else
                    {
                        ((Label)sides.GetChild("unassigned").GetChild("PLAYER_FOUR").GetChild("name")).Enabled = false;
                        ((Label)sides.GetChild("blue").GetChild("PLAYER_FOUR").GetChild("name")).Enabled = false;
                        ((Label)sides.GetChild("red").GetChild("PLAYER_FOUR").GetChild("name")).Enabled = false;

                        sides.GetChild("unassigned").GetChild("PLAYER_FOUR").Enabled = false;
                        sides.GetChild("blue").GetChild("PLAYER_FOUR").Enabled = false;
                        sides.GetChild("red").GetChild("PLAYER_FOUR").Enabled = false;
                    }
                }

                if (Application.GetGamePadState(PlayerIndex.Four).IsConnected && !sides.GetChild("blue").GetChild("PLAYER_FOUR").Enabled && !sides.GetChild("red").GetChild("PLAYER_FOUR").Enabled)
                    sides.GetChild("unassigned").GetChild("PLAYER_FOUR").Enabled = true;

            //If only player one is available, put that player on the red team

            if (sides.GetChild("unassigned").GetChild("PLAYER_ONE").Enabled == true &&
                Application.GetGamePadState(PlayerIndex.Two).IsConnected == false &&
                Application.GetGamePadState(PlayerIndex.Three).IsConnected == false &&
                Application.GetGamePadState(PlayerIndex.Four).IsConnected == false)
            {
                // This runs after the slot flags above are settled, so it only fires while pad
                // one's slot sits in the unassigned column. RedPlayers is raised so that the count
                // matches the red column, which SidewaysController checks against MaxPlayers.
                sides.GetChild("unassigned").GetChild("PLAYER_ONE").Enabled = false;
                sides.GetChild("red").GetChild("PLAYER_ONE").Enabled = true;
                HB_Rules.Instance.RedPlayers++;
            }
        }

        /// <summary>
        /// Clears FirstStart once the screen is left, so the next Activate skips the press-Start
        /// screen.
        /// </summary>
        public override void Deactivate() 
        {
            if (HB_Rules.Instance.FirstStart == true)
            {
                HB_Rules.Instance.FirstStart = false;
            }
			base.Deactivate();
		}
#endregion
#region Update

		/// <summary>
		/// Per frame, this advances rule time, all six layouts, the background match and the
		/// left/right input in SidewaysController. It then handles the switch to the loading screen
		/// and, while the credits are open, the right-stick sequence. Options and credits advance
		/// with unscaled time; the other layouts use time scaled by HB_Rules.DeltaModifier.
		/// </summary>
		public override void Update(GameTime gameTime) 
		{
            HB_Rules.Instance.UpdateTime(gameTime);

            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            dt *= HB_Rules.Instance.DeltaModifier;

            MainGui.Update(dt);
            OptionsGui.Update((float)gameTime.ElapsedGameTime.TotalSeconds);
            CreditsGui.Update((float)gameTime.ElapsedGameTime.TotalSeconds);
            GameSetupGui.Update(dt);
            TeamSelectGui.Update(dt);
            StartGui.Update(dt);

            // Refreshed every frame, so a change in trial status shows at once.
            MainGui.Root.GetChild("menu").GetChild("help").Enabled = Guide.IsTrialMode;

            // Only the stored count changes here. The slot labels are filled in by PlayerNames,
            // which runs when setup is confirmed.
            if (currentSliderPanel == sides && Gamer.SignedInGamers.Count != NumberOfGamers)
            {
                NumberOfGamers = Gamer.SignedInGamers.Count;
            }

            UpdateBackground(gameTime);
			// Takes the scaled dt, so the speed of the volume bar follows DeltaModifier.
			SidewaysController(dt);

            // AllEffectsDone(false) lets the layout's exit effects finish first. The flag is
            // cleared before switching, so the switch happens once.
            if (IsLastGuiScreenDone == true && TeamSelectGui.AllEffectsDone(false))
            {
                IsLastGuiScreenDone = false;
                ScreenManager.SetActiveScreenByName("FakeLoadingScreen");
            }

            // Recognises a right-stick sequence on pad one while the credits are open: up, right,
            // left, up, each step started from a centred stick. Four steps set HelmetSize to 5.
            // After re-centring, a push in a wrong direction during steps two to four starts the
            // sequence over.
            if (EasterEggTry == true)
            {
                GamePadState gamepad = Application.GetGamePadState(PlayerIndex.One);

                switch (EasterCounter)
                {
                    case 0:

                        // A step counts on the frame the stick moves from exactly centre (per
                        // oldGps) to at least 0.5 in the wanted direction. It also needs
                        // ResetToInitial to show the stick was centred since the last step. Each
                        // counted step plays the "splash" sound at the ball.
                        if (gamepad.ThumbSticks.Right.Y >= EasterStates[0].Y && ResetToInitial == true)
                        {
                            if (oldGps.ThumbSticks.Right == Vector2.Zero)
                            {
                                ResetToInitial = false;
                                EasterCounter++;
                                HB_AudioManager.Play("splash", HB_GameManager.Instance.Ball);
                            }
                        }

                        break;
                    case 1:

                        if (gamepad.ThumbSticks.Right.X >= EasterStates[1].X && ResetToInitial == true)
                        {
                            if (oldGps.ThumbSticks.Right == Vector2.Zero)
                            {
                                ResetToInitial = false;
                                EasterCounter++;
                                HB_AudioManager.Play("splash", HB_GameManager.Instance.Ball);
                            }
                        }

                        // Pushing left, up or down instead, once the stick has been re-centred,
                        // sends the count back to zero.
                        if (gamepad.ThumbSticks.Right.X <= -.5f || gamepad.ThumbSticks.Right.Y >= .5f || gamepad.ThumbSticks.Right.Y <= -.5f)
                        {
                            if (ResetToInitial == true)
                            {
                                EasterCounter = 0;
                            }
                        }

                        break;
                    case 2:

                        if (gamepad.ThumbSticks.Right.X <= EasterStates[2].X && ResetToInitial == true)
                        {
                            if (oldGps.ThumbSticks.Right == Vector2.Zero)
                            {
                                ResetToInitial = false;
                                EasterCounter++;
                                HB_AudioManager.Play("splash", HB_GameManager.Instance.Ball);
                            }
                        }

                        // Here right, up or down is the wrong direction.
                        if (gamepad.ThumbSticks.Right.X >= .5f || gamepad.ThumbSticks.Right.Y >= .5f || gamepad.ThumbSticks.Right.Y <= -.5f)
                        {
                            if (ResetToInitial == true)
                            {
                                EasterCounter = 0;
                            }
                        }

                        break;
                    case 3:

                        if (gamepad.ThumbSticks.Right.Y >= EasterStates[3].Y && ResetToInitial == true)
                        {
                            if (oldGps.ThumbSticks.Right == Vector2.Zero)
                            {
                                ResetToInitial = false;
                                EasterCounter++;
                                HB_AudioManager.Play("splash", HB_GameManager.Instance.Ball);
                            }
                        }

                        // Here down, right or left is the wrong direction.
                        if (gamepad.ThumbSticks.Right.Y <= -.5f || gamepad.ThumbSticks.Right.X >= .5f || gamepad.ThumbSticks.Right.X <= -.5f)
                        {
                            if (ResetToInitial == true)
                            {
                                EasterCounter = 0;
                            }
                        }

                        break;
                }

                // No case handles 4, so the counter stays there. HelmetSize is then set again on
                // every later frame until the credits close.
                if (EasterCounter == 4)
                {
                    HB_Rules.Instance.HelmetSize = 5f;
                }

                // Checked after the switch, so a centred stick seen this frame arms the next step
                // from the following frame on.
                if (gamepad.ThumbSticks.Right == Vector2.Zero)
                {
                    ResetToInitial = true;
                }

                // Kept for the previous-frame centred test above.
                oldGps = gamepad;
            }
        }

        //For gamepads
        private void AttachController(PlayerIndex index)
        {
            // Hands every menu to one pad: all eight MenuControllers and HB_Rules.ActivePlayer
            // take the index of the pad that pressed Start.
            mainController.PlayerIndex = index;
            optionsController.PlayerIndex = index;
            howtoplayController.PlayerIndex = index;
            settingsController.PlayerIndex = index;
            gameSetupController.PlayerIndex = index;
            outfitController.PlayerIndex = index;
            sidesController.PlayerIndex = index;
            creditsController.PlayerIndex = index;

            HB_Rules.Instance.ActivePlayer = index;
        }

        /// <summary>
        /// X on the main menu acts only while the quit dialog is hidden and the help entry is
        /// shown, which Activate and Update tie to trial mode. A gamer at that pad who is signed in
        /// to Live and allowed to buy content gets the marketplace. Any other case, including no
        /// gamer at that pad, gets the sign-in guide with one pane and online profiles only.
        /// </summary>
        private void OnMainXButton(PlayerIndex index)
        {
            if (MainGui.Root.GetChild("dialog").Enabled == false && MainGui.Root.GetChild("menu").GetChild("help").Enabled == true)
            {
                SignedInGamer gamer = Gamer.SignedInGamers[index];
                if (Gamer.SignedInGamers.Contains(gamer))
                {
                    if (gamer.IsSignedInToLive && gamer.Privileges.AllowPurchaseContent)
                    {
                        Guide.ShowMarketplace(index);
                    }
                    else
                    {
                        Guide.ShowSignIn(1, true);
                    }
                }
                else
                {
                    Guide.ShowSignIn(1, true);
                }
            }
        }

        //To handle all LEFT AND RIGHT cycling/selecting things in the menu
        private void SidewaysController(float dt)
        {
            // Turns horizontal input into menu changes each frame. Each pad's direction is the
            // D-pad value (-1 or 1) when pressed, else the left stick's X. What changes depends on
            // currentSliderPanel: the volume bar moves smoothly with ActivePlayer's pad, while
            // setup values and side slots step once per push and outfit portraits cycle per team.
            // It also watches for Start on the press-Start screen, and stores this frame's
            // directions for next frame's edge tests.
            float changeRate = 0;

            //for GAMEPADS
            currentStateOne = Application.GetGamePadState(PlayerIndex.One);
            currentStateTwo = Application.GetGamePadState(PlayerIndex.Two);
            currentStateThree = Application.GetGamePadState(PlayerIndex.Three);
            currentStateFour = Application.GetGamePadState(PlayerIndex.Four);

            //for the menu navigation only
            mainGamePadState = Application.GetGamePadState(ActivePlayer);
            // D-pad right wins over left, and either wins over the stick. For example, holding
            // right gives 1 even with the stick pushed left.
            float inputDirectionOne = (currentStateOne.DPad.Right == ButtonState.Pressed ? 1f : (currentStateOne.DPad.Left == ButtonState.Pressed ? -1f : currentStateOne.ThumbSticks.Left.X));
            float inputDirectionTwo = (currentStateTwo.DPad.Right == ButtonState.Pressed ? 1f : (currentStateTwo.DPad.Left == ButtonState.Pressed ? -1f : currentStateTwo.ThumbSticks.Left.X));
            float inputDirectionThree = (currentStateThree.DPad.Right == ButtonState.Pressed ? 1f : (currentStateThree.DPad.Left == ButtonState.Pressed ? -1f : currentStateThree.ThumbSticks.Left.X));
            float inputDirectionFour = (currentStateFour.DPad.Right == ButtonState.Pressed ? 1f : (currentStateFour.DPad.Left == ButtonState.Pressed ? -1f : currentStateFour.ThumbSticks.Left.X));
            float inputDirectionMain = (mainGamePadState.DPad.Right == ButtonState.Pressed ? 1f : (mainGamePadState.DPad.Left == ButtonState.Pressed ? -1f : mainGamePadState.ThumbSticks.Left.X));

            if (currentSliderPanel != null)
            {
                // Below a size of 0.3 the stick counts as centred. Above that, the rate grows from
                // 0 with the excess.
                if (Math.Abs(inputDirectionMain) > 0.3f && this.useSlider == true)
                {
                    // Example: stick fully right (1.0) at dt 0.016 gives (1.0 - 0.3) * 0.016 =
                    // 0.0112 of the bar per frame. With a full width of 200 that is 2.24, which
                    // the int cast below cuts to 2, so a full sweep takes about 100 frames.
                    changeRate = (Math.Abs(inputDirectionMain) - 0.3f) * dt;
                    changeRate *= Math.Sign(inputDirectionMain);
                    if (currentSliderPanel.Parent.Name == "volume")
                    {
                        volumeSprite.ImageWidth += (int)(changeRate * volumeSpriteWidth);
                        // Clamped to 0..volumeSpriteWidth, so the bar can neither go negative nor
                        // grow past its loaded width.
                        volumeSprite.ImageWidth = Math.Max(0, Math.Min(volumeSpriteWidth, volumeSprite.ImageWidth));
                        float newVolume = BarVolume;
                        // Crowd and effects share the bar; music volume is not set here.
                        HB_AudioManager.SetCrowdVolume(newVolume);
                        HB_AudioManager.SetEffectVolume(newVolume);
                    }
                    else if (currentSliderPanel.Parent.Name == "time" || currentSliderPanel.Parent.Name == "score" || currentSliderPanel.Parent.Name == "teamsizes")
                    {
                        // One step per push from ActivePlayer's pad, kept within the box's
                        // MinValue and MaxValue. Holding the stick does not repeat the step.
                        if (Math.Abs(inputDirectionMain) > 0.5f && Math.Abs(previousMainInputDirection) <= 0.5f)
                        {
                            if (inputDirectionMain > 0)
                            {
                                if (((ValueBox)currentSliderPanel).Value < ((ValueBox)currentSliderPanel).MaxValue)
                                {
                                    ((ValueBox)currentSliderPanel).Value++;
                                }
                            }
                            else if (inputDirectionMain < 0)
                            {
                                if (((ValueBox)currentSliderPanel).Value > ((ValueBox)currentSliderPanel).MinValue)
                                {
                                    ((ValueBox)currentSliderPanel).Value--;
                                }
                            }
                        }

                        // In trial mode the only allowed setup is 5 minutes, score 3 and team size
                        // 0, the same values OnSelectGameSetupItem forces. Any other value on the
                        // focused row is greyed and its "unavailable" marker is shown, and the
                        // row's arrows hide at 0 and at MaxValue.
                        if (Guide.IsTrialMode)
                        {
                            if (currentSliderPanel == GameSetupGui.Root.GetChild("setup").GetChild("menu").GetChild("time").GetChild("value"))
                            {
                                if (((ValueBox)currentSliderPanel).Value != 5)
                                {
                                    ((Label)currentSliderPanel).ImageColor = Color.Gray.ToVector4();
                                    currentSliderPanel.GetChild("unavailable").Enabled = true;
                                }
                                else
                                {
                                    ((Label)currentSliderPanel).ImageColor = Color.White.ToVector4();
                                    currentSliderPanel.GetChild("unavailable").Enabled = false;
                                }

                                // The left arrow hides at 0, not at MinValue.
                                if (((ValueBox)currentSliderPanel).Value == 0)
                                {
                                    currentSliderPanel.GetChild("left").Enabled = false;
                                }
                                else
                                {
                                    currentSliderPanel.GetChild("left").Enabled = true;
                                }

                                if (((ValueBox)currentSliderPanel).Value == ((ValueBox)currentSliderPanel).MaxValue)
                                {
                                    currentSliderPanel.GetChild("right").Enabled = false;
                                }
                                else
                                {
                                    currentSliderPanel.GetChild("right").Enabled = true;
                                }
                            }

                            if (currentSliderPanel == GameSetupGui.Root.GetChild("setup").GetChild("menu").GetChild("score").GetChild("value"))
                            {
                                if (((ValueBox)currentSliderPanel).Value != 3)
                                {
                                    ((Label)currentSliderPanel).ImageColor = Color.Gray.ToVector4();
                                    currentSliderPanel.GetChild("unavailable").Enabled = true;
                                }
                                else
                                {
                                    ((Label)currentSliderPanel).ImageColor = Color.White.ToVector4();
                                    currentSliderPanel.GetChild("unavailable").Enabled = false;
                                }

                                if (((ValueBox)currentSliderPanel).Value == 0)
                                {
                                    currentSliderPanel.GetChild("left").Enabled = false;
                                }
                                else
                                {
                                    currentSliderPanel.GetChild("left").Enabled = true;
                                }

                                if (((ValueBox)currentSliderPanel).Value == ((ValueBox)currentSliderPanel).MaxValue)
                                {
                                    currentSliderPanel.GetChild("right").Enabled = false;
                                }
                                else
                                {
                                    currentSliderPanel.GetChild("right").Enabled = true;
                                }
                            }

                            if (currentSliderPanel == GameSetupGui.Root.GetChild("setup").GetChild("menu").GetChild("teamsizes").GetChild("value"))
                            {
                                if (((ValueBox)currentSliderPanel).Value != 0)
                                {
                                    ((Label)currentSliderPanel).ImageColor = Color.Gray.ToVector4();
                                    currentSliderPanel.GetChild("unavailable").Enabled = true;
                                }
                                else
                                {
                                    ((Label)currentSliderPanel).ImageColor = Color.White.ToVector4();
                                    currentSliderPanel.GetChild("unavailable").Enabled = false;
                                }

                                if (((ValueBox)currentSliderPanel).Value == 0)
                                {
                                    currentSliderPanel.GetChild("left").Enabled = false;
                                }
                                else
                                {
                                    currentSliderPanel.GetChild("left").Enabled = true;
                                }

                                if (((ValueBox)currentSliderPanel).Value == ((ValueBox)currentSliderPanel).MaxValue)
                                {
                                    currentSliderPanel.GetChild("right").Enabled = false;
                                }
                                else
                                {
                                    currentSliderPanel.GetChild("right").Enabled = true;
                                }
                            }
                        }
                    }
                }

                // Outside trial mode, all three rows are set back to white with no marker. This
                // happens on every frame while any setup row is current. The rows are found
                // through the current panel's grandparent, the setup menu.
                if (currentSliderPanel.Parent.Name == "time" || currentSliderPanel.Parent.Name == "score" || currentSliderPanel.Parent.Name == "teamsizes")
                {
                    if (Guide.IsTrialMode == false)
                    {
                        ((Label)currentSliderPanel.Parent.Parent.GetChild("time").GetChild("value")).ImageColor = Color.White.ToVector4();
                        currentSliderPanel.Parent.Parent.GetChild("time").GetChild("value").GetChild("unavailable").Enabled = false;

                        ((Label)currentSliderPanel.Parent.Parent.GetChild("score").GetChild("value")).ImageColor = Color.White.ToVector4();
                        currentSliderPanel.Parent.Parent.GetChild("score").GetChild("value").GetChild("unavailable").Enabled = false;

                        ((Label)currentSliderPanel.Parent.Parent.GetChild("teamsizes").GetChild("value")).ImageColor = Color.White.ToVector4();
                        currentSliderPanel.Parent.Parent.GetChild("teamsizes").GetChild("value").GetChild("unavailable").Enabled = false;
                    }    
                }

                // Evaluated every frame while currentSliderPanel is set: team size 0 allows two
                // players per team, and any other value three. This is the cap the sides panel
                // checks below.
                if (HB_Rules.Instance.TeamSize == 0)
                {
                    HB_Rules.Instance.MaxPlayers = 2;
                }
                else
                {
                    HB_Rules.Instance.MaxPlayers = 3;
                }

                // Each pad moves its own slot one column per push. Left moves it from unassigned
                // to red or from blue to unassigned; right moves it from unassigned to blue or
                // from red to unassigned, so crossing teams takes two pushes. Joining a team needs
                // that team's count below MaxPlayers: with MaxPlayers 2 and RedPlayers 2, a left
                // push from unassigned leaves the slot where it is. The counts must stay equal to
                // the enabled slots in each column.
                if (currentSliderPanel.Name == "sides")
                {
                    #region Player 1
                        // PlayerNames disables every slot of a disconnected pad, so none of these
                        // branches fires for it.
                        if (Math.Abs(inputDirectionOne) > 0.5f && Math.Abs(previousInputDirectionOne) <= 0.5f)
                        {      
                            if (inputDirectionOne < 0)
                            {
                                if (currentSliderPanel.GetChild("unassigned").GetChild("PLAYER_ONE").Enabled == true)   
                                {
                                    if (HB_Rules.Instance.RedPlayers < HB_Rules.Instance.MaxPlayers)
                                    {
                                        currentSliderPanel.GetChild("unassigned").GetChild("PLAYER_ONE").Enabled = false;
                                        currentSliderPanel.GetChild("red").GetChild("PLAYER_ONE").Enabled = true;
                                        HB_Rules.Instance.RedPlayers += 1;    
                                    } 
                                }
                                else if(currentSliderPanel.GetChild("blue").GetChild("PLAYER_ONE").Enabled == true)
                                {
                                    currentSliderPanel.GetChild("blue").GetChild("PLAYER_ONE").Enabled = false;
                                    currentSliderPanel.GetChild("unassigned").GetChild("PLAYER_ONE").Enabled = true;
                                    HB_Rules.Instance.BluePlayers -= 1; 
                                } 
                            }
                            else if (inputDirectionOne > 0)
                            {
                                if (currentSliderPanel.GetChild("unassigned").GetChild("PLAYER_ONE").Enabled == true)
                                {
                                    if (HB_Rules.Instance.BluePlayers < HB_Rules.Instance.MaxPlayers)
                                    {
                                        currentSliderPanel.GetChild("unassigned").GetChild("PLAYER_ONE").Enabled = false;
                                        currentSliderPanel.GetChild("blue").GetChild("PLAYER_ONE").Enabled = true;
                                        HB_Rules.Instance.BluePlayers += 1;                                       
                                    }                                     
                                }
                                else if(currentSliderPanel.GetChild("red").GetChild("PLAYER_ONE").Enabled == true)
                                {
                                    currentSliderPanel.GetChild("red").GetChild("PLAYER_ONE").Enabled = false;
                                    currentSliderPanel.GetChild("unassigned").GetChild("PLAYER_ONE").Enabled = true;
                                    HB_Rules.Instance.RedPlayers -= 1;                                         
                                }
                            }
                        }
                    #endregion

                    #region Player 2
                        if (Math.Abs(inputDirectionTwo) > 0.5f && Math.Abs(previousInputDirectionTwo) <= 0.5f)
                        {            
                            if (inputDirectionTwo < 0)
                            {
                                if (currentSliderPanel.GetChild("unassigned").GetChild("PLAYER_TWO").Enabled == true)
                                {
                                    if (HB_Rules.Instance.RedPlayers < HB_Rules.Instance.MaxPlayers)
                                    {
                                        currentSliderPanel.GetChild("unassigned").GetChild("PLAYER_TWO").Enabled = false;
                                        currentSliderPanel.GetChild("red").GetChild("PLAYER_TWO").Enabled = true;
                                        HB_Rules.Instance.RedPlayers += 1;       
                                    }                                 
                                }
                                else if(currentSliderPanel.GetChild("blue").GetChild("PLAYER_TWO").Enabled == true)
                                {
                                    currentSliderPanel.GetChild("blue").GetChild("PLAYER_TWO").Enabled = false;
                                    currentSliderPanel.GetChild("unassigned").GetChild("PLAYER_TWO").Enabled = true;
                                    HB_Rules.Instance.BluePlayers -= 1;                                         
                                }
                            }
                            else if (inputDirectionTwo > 0)
                            {
                                if (currentSliderPanel.GetChild("unassigned").GetChild("PLAYER_TWO").Enabled == true)
                                {
                                    if (HB_Rules.Instance.BluePlayers < HB_Rules.Instance.MaxPlayers)
                                    {
                                        currentSliderPanel.GetChild("unassigned").GetChild("PLAYER_TWO").Enabled = false;
                                        currentSliderPanel.GetChild("blue").GetChild("PLAYER_TWO").Enabled = true;
                                        HB_Rules.Instance.BluePlayers += 1;        
                                    }                                
                                }
                                else if(currentSliderPanel.GetChild("red").GetChild("PLAYER_TWO").Enabled == true)
                                {
                                    currentSliderPanel.GetChild("red").GetChild("PLAYER_TWO").Enabled = false;
                                    currentSliderPanel.GetChild("unassigned").GetChild("PLAYER_TWO").Enabled = true;
                                    HB_Rules.Instance.RedPlayers -= 1;
                                }
                            }
                        }
                    #endregion

                    #region Player 3
                        if (Math.Abs(inputDirectionThree) > 0.5f && Math.Abs(previousInputDirectionThree) <= 0.5f)
                        {      
                            if (inputDirectionThree < 0)
                            {
                                if (currentSliderPanel.GetChild("unassigned").GetChild("PLAYER_THREE").Enabled == true)
                                {
                                    if (HB_Rules.Instance.RedPlayers < HB_Rules.Instance.MaxPlayers)
                                    {
                                        currentSliderPanel.GetChild("unassigned").GetChild("PLAYER_THREE").Enabled = false;
                                        currentSliderPanel.GetChild("red").GetChild("PLAYER_THREE").Enabled = true;
                                        HB_Rules.Instance.RedPlayers += 1;       
                                    }                                 
                                }
                                else if(currentSliderPanel.GetChild("blue").GetChild("PLAYER_THREE").Enabled == true)
                                {
                                    currentSliderPanel.GetChild("blue").GetChild("PLAYER_THREE").Enabled = false;
                                    currentSliderPanel.GetChild("unassigned").GetChild("PLAYER_THREE").Enabled = true;
                                    HB_Rules.Instance.BluePlayers -= 1; 
                                }
                            }
                            else if (inputDirectionThree > 0)
                            {
                                if (currentSliderPanel.GetChild("unassigned").GetChild("PLAYER_THREE").Enabled == true)
                                {
                                    if (HB_Rules.Instance.BluePlayers < HB_Rules.Instance.MaxPlayers)
                                    {
                                        currentSliderPanel.GetChild("unassigned").GetChild("PLAYER_THREE").Enabled = false;
                                        currentSliderPanel.GetChild("blue").GetChild("PLAYER_THREE").Enabled = true;
                                        HB_Rules.Instance.BluePlayers += 1;     
                                    }                                    
                                }
                                else if(currentSliderPanel.GetChild("red").GetChild("PLAYER_THREE").Enabled == true)
                                {
                                    currentSliderPanel.GetChild("red").GetChild("PLAYER_THREE").Enabled = false;
                                    currentSliderPanel.GetChild("unassigned").GetChild("PLAYER_THREE").Enabled = true;
                                    HB_Rules.Instance.RedPlayers -= 1;
                                }
                            }
                        }
                    #endregion

                    #region Player 4
                        if (Math.Abs(inputDirectionFour) > 0.5f && Math.Abs(previousInputDirectionFour) <= 0.5f)
                        {      
                            if (inputDirectionFour < 0)
                            {
                                if (currentSliderPanel.GetChild("unassigned").GetChild("PLAYER_FOUR").Enabled == true)
                                {
                                    if (HB_Rules.Instance.RedPlayers < HB_Rules.Instance.MaxPlayers)
                                    {
                                        currentSliderPanel.GetChild("unassigned").GetChild("PLAYER_FOUR").Enabled = false;
                                        currentSliderPanel.GetChild("red").GetChild("PLAYER_FOUR").Enabled = true;
                                        HB_Rules.Instance.RedPlayers += 1;
                                    }
                                }
                                else if(currentSliderPanel.GetChild("blue").GetChild("PLAYER_FOUR").Enabled == true)
                                {
                                    currentSliderPanel.GetChild("blue").GetChild("PLAYER_FOUR").Enabled = false;
                                    currentSliderPanel.GetChild("unassigned").GetChild("PLAYER_FOUR").Enabled = true;
                                    HB_Rules.Instance.BluePlayers -= 1;
                                }
                            }
                            else if (inputDirectionFour > 0)
                            {
                                if (currentSliderPanel.GetChild("unassigned").GetChild("PLAYER_FOUR").Enabled == true)
                                {
                                    if (HB_Rules.Instance.BluePlayers < HB_Rules.Instance.MaxPlayers)
                                    {
                                        currentSliderPanel.GetChild("unassigned").GetChild("PLAYER_FOUR").Enabled = false;
                                        currentSliderPanel.GetChild("blue").GetChild("PLAYER_FOUR").Enabled = true;
                                        HB_Rules.Instance.BluePlayers += 1;
                                    }
                                }
                                else if(currentSliderPanel.GetChild("red").GetChild("PLAYER_FOUR").Enabled == true)
                                {
                                    currentSliderPanel.GetChild("red").GetChild("PLAYER_FOUR").Enabled = false;
                                    currentSliderPanel.GetChild("unassigned").GetChild("PLAYER_FOUR").Enabled = true;
                                    HB_Rules.Instance.RedPlayers -= 1;
                                }
                            }
                        }
                    #endregion
                }

                // The full character count normally, or 2 in trial mode. The cycling below wraps
                // within 0..MaxNumberOfCharacters-1.
                int MaxNumberOfCharacters = (int)CharacterType.COUNT;
                if (Guide.IsTrialMode == true)
                {
                    MaxNumberOfCharacters = 2;
                }
            

                // Any pad on a team steps that team's one shared portrait index; a pad that
                // GetTeamByIndex places on neither BLUE nor RED does nothing. The index wraps both
                // ways. For example, with 2 characters in trial, 1 going right becomes 2, which
                // equals the count and wraps to 0; 0 going left becomes -1 and wraps to 1.
                if (currentSliderPanel == outfit)
                {
                    if (Math.Abs(inputDirectionOne) > 0.5f && Math.Abs(previousInputDirectionOne) <= 0.5f)
                    {
                        if (HB_Rules.Instance.GetTeamByIndex(PlayerIndex.One) == TeamEnum.BLUE)
                        {
                            if (inputDirectionOne > 0) 
                            {
                                PortraitIndexBlue++;
                                if (PortraitIndexBlue == MaxNumberOfCharacters) 
                                {
                                    PortraitIndexBlue = 0;
                                }
                            }
                            else 
                            {
                                PortraitIndexBlue--;
                                if (PortraitIndexBlue == -1)
                                {
                                    PortraitIndexBlue = (MaxNumberOfCharacters - 1);
                                }	
                            }
                        }
                        else if (HB_Rules.Instance.GetTeamByIndex(PlayerIndex.One) == TeamEnum.RED)
                        {
                            if (inputDirectionOne > 0) 
                            {
                                PortraitIndexRed++;
                                if (PortraitIndexRed == MaxNumberOfCharacters) 
                                {
                                    PortraitIndexRed = 0;
                                }
                            }
                            else 
                            {
                                PortraitIndexRed--;
                                if (PortraitIndexRed == -1)
                                {
                                    PortraitIndexRed = (MaxNumberOfCharacters - 1);
                                }	
                            }
                        }
                    }

                    if (Math.Abs(inputDirectionTwo) > 0.5f && Math.Abs(previousInputDirectionTwo) <= 0.5f)
                    {
                        if (HB_Rules.Instance.GetTeamByIndex(PlayerIndex.Two) == TeamEnum.BLUE)
                        {
                            if (inputDirectionTwo > 0) 
                            {
                                PortraitIndexBlue++;
                                if (PortraitIndexBlue == MaxNumberOfCharacters) 
                                {
                                    PortraitIndexBlue = 0;
                                }
                            }
                            else 
                            {
                                PortraitIndexBlue--;
                                if (PortraitIndexBlue == -1)
                                {
                                    PortraitIndexBlue = (MaxNumberOfCharacters - 1);
                                }	
                            }
                        }
                        else if (HB_Rules.Instance.GetTeamByIndex(PlayerIndex.Two) == TeamEnum.RED)
                        {
                            if (inputDirectionTwo > 0) 
                            {
                                PortraitIndexRed++;
                                if (PortraitIndexRed == MaxNumberOfCharacters) 
                                {
                                    PortraitIndexRed = 0;
                                }
                            }
                            else 
                            {
                                PortraitIndexRed--;
                                if (PortraitIndexRed == -1)
                                {
                                    PortraitIndexRed = (MaxNumberOfCharacters - 1);
                                }	
                            }
                        }
                    }

                    if (Math.Abs(inputDirectionThree) > 0.5f && Math.Abs(previousInputDirectionThree) <= 0.5f)
                    {
                        if (HB_Rules.Instance.GetTeamByIndex(PlayerIndex.Three) == TeamEnum.BLUE)
                        {
                            if (inputDirectionThree > 0) 
                            {
                                PortraitIndexBlue++;
                                if (PortraitIndexBlue == MaxNumberOfCharacters) 
                                {
                                    PortraitIndexBlue = 0;
                                }
                            }
                            else 
                            {
                                PortraitIndexBlue--;
                                if (PortraitIndexBlue == -1)
                                {
                                    PortraitIndexBlue = (MaxNumberOfCharacters - 1);
                                }	
                            }
                        }
                        else if (HB_Rules.Instance.GetTeamByIndex(PlayerIndex.Three) == TeamEnum.RED)
                        {
                            if (inputDirectionThree > 0) 
                            {
                                PortraitIndexRed++;
                                if (PortraitIndexRed == MaxNumberOfCharacters) 
                                {
                                    PortraitIndexRed = 0;
                                }
                            }
                            else 
                            {
                                PortraitIndexRed--;
                                if (PortraitIndexRed == -1)
                                {
                                    PortraitIndexRed = (MaxNumberOfCharacters - 1);
                                }	
                            }
                        }
                    }

                    if (Math.Abs(inputDirectionFour) > 0.5f && Math.Abs(previousInputDirectionFour) <= 0.5f)
                    {
                        if (HB_Rules.Instance.GetTeamByIndex(PlayerIndex.Four) == TeamEnum.BLUE)
                        {
                            if (inputDirectionFour > 0) 
                            {
                                PortraitIndexBlue++;
                                if (PortraitIndexBlue == MaxNumberOfCharacters) 
                                {
                                    PortraitIndexBlue = 0;
                                }
                            }
                            else 
                            {
                                PortraitIndexBlue--;
                                if (PortraitIndexBlue == -1)
                                {
                                    PortraitIndexBlue = (MaxNumberOfCharacters - 1);
                                }	
                            }
                        }
                        else if (HB_Rules.Instance.GetTeamByIndex(PlayerIndex.Four) == TeamEnum.RED)
                        {
                            if (inputDirectionFour > 0) 
                            {
                                PortraitIndexRed++;
                                if (PortraitIndexRed == MaxNumberOfCharacters) 
                                {
                                    PortraitIndexRed = 0;
                                }
                            }
                            else 
                            {
                                PortraitIndexRed--;
                                if (PortraitIndexRed == -1)
                                {
                                    PortraitIndexRed = (MaxNumberOfCharacters - 1);
                                }	
                            }
                        }
                    }

                    // A team without human players gets one random character per visit to this
                    // panel. The flags stop a new pick each frame and are cleared in
                    // OnOutfitSelectBack and OnSelectOutfitSelectItem.
                    if (HB_Rules.Instance.BluePlayers == 0 && BlueCharsRandomized == false)
                    {
                        PortraitIndexBlue = HB_GameManager.Instance.PlayerOneBlue.ActionRandomizer.Next(MaxNumberOfCharacters);
                        BlueCharsRandomized = true;
                    }
                    if (HB_Rules.Instance.RedPlayers == 0 && RedCharsRandomized == false)
                    {
                        PortraitIndexRed = HB_GameManager.Instance.PlayerOneRed.ActionRandomizer.Next(MaxNumberOfCharacters);
                        RedCharsRandomized = true;
                    }

                    ((Sprite)currentSliderPanel.GetChild("blue").GetChild("portrait")).ImagePosition = PortraitIndex[PortraitIndexBlue];
                    ((Label)currentSliderPanel.GetChild("blue").GetChild("label")).Text = NameIndex[PortraitIndexBlue];

                    ((Sprite)currentSliderPanel.GetChild("red").GetChild("portrait")).ImagePosition = PortraitIndex[PortraitIndexRed];
                    ((Label)currentSliderPanel.GetChild("red").GetChild("label")).Text = NameIndex[PortraitIndexRed];
                }
            }

            // On the press-start screen all audio is muted on every frame. Volumes return only
            // once Start is pressed: music to 1, crowd and effects to the settings' bar.
            if (ActivePanel == start)
            {
                HB_AudioManager.SetCrowdVolume(0);
                HB_AudioManager.SetMusicVolume(0);
                HB_AudioManager.SetEffectVolume(0);

                // Pads are checked in order One to Four, so if several hold Start on the same
                // frame, the lowest index takes the menus.
                if (currentStateOne.IsButtonDown(Buttons.Start))
                {
                    ActivePlayer = PlayerIndex.One;
                    ActivePanel = null;
                }
                else if (currentStateTwo.IsButtonDown(Buttons.Start))
                {
                    ActivePlayer = PlayerIndex.Two;
                    ActivePanel = null;
                }
                else if (currentStateThree.IsButtonDown(Buttons.Start))
                {
                    ActivePlayer = PlayerIndex.Three;
                    ActivePanel = null;
                }
                else if (currentStateFour.IsButtonDown(Buttons.Start))
                {
                    ActivePlayer = PlayerIndex.Four;
                    ActivePanel = null;
                }

                // Runs on the same frame Start is pressed. It hides the start panel, gives the
                // main menu its controller and focus, binds every controller to the new
                // ActivePlayer, rebuilds the main controller's indexer after that change, and
                // focuses "play".
                if (ActivePanel == null)
                {
                    StartGui.Root.GetChild("start").Enabled = false;

                    MainGui.AddController(mainController);
                    main.OnFocus();
                    MainGui.Root.OnSelect();

                    AttachController(ActivePlayer);
                    mainController.RebuildIndexer();
                    MainGui.Root.GetChild("menu").GetChild("play").OnFocus();

                    HB_AudioManager.SetCrowdVolume(BarVolume);
                    HB_AudioManager.SetMusicVolume(1);
                    HB_AudioManager.SetEffectVolume(BarVolume);
                }
            }

            // Saved last, after every test that compares with the previous frame, so those tests
            // see the old values.
            previousInputDirectionOne = inputDirectionOne;
            previousInputDirectionTwo = inputDirectionTwo;
            previousInputDirectionThree = inputDirectionThree;
            previousInputDirectionFour = inputDirectionFour;

            previousMainInputDirection = inputDirectionMain;
        }

        /// <summary>
        /// Steps the background match behind the menus: particles, player and ball collisions,
        /// camera, scene, team AI and crowd. Everything uses time scaled by DeltaModifier except
        /// the camera, which takes GameTime. It stops while a game has started or HB_Rules.Pause is
        /// set, and the credits set Pause on entry.
        /// </summary>
        private void UpdateBackground(GameTime gameTime)
        {
            if (HB_Rules.Instance.GameStarted == false && HB_Rules.Instance.Pause == false)
            {
                float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
                dt *= HB_Rules.Instance.DeltaModifier;

                Belvavio.Engine.Graphics.ParticleManager.Update();
                Belvavio.Engine.Graphics.ParticleManager.Update2();
                Belvavio.Engine.Graphics.ParticleManager.Update3();
                HB_Collision.Instance.HandlePlayerCollision();
                HB_Collision.Instance.HandleBallCollision(dt);
                HB_CameraManager.Instance.Update(gameTime);
                SceneManager.Instance.Update(dt);
                HB_HiveMind.Instance.Update(dt);
                HB_Crowd.Update(dt);
                // Keeps the ball's shadow emitter under the ball, at the ball's X and Z and a
                // height of 0.01.
                HB_GameManager.Instance.ParticleSystemShadow.Emitters[0].WorldPosition = new Vector3(HB_GameManager.Instance.Ball.WorldPosition.X, 0.01f, HB_GameManager.Instance.Ball.WorldPosition.Z);
            }
        }
#endregion
#region Draw

		/// <summary>
		/// Draws the 3D scene behind the menus, then all six layouts in a fixed order. For the
		/// first 0.05 seconds after Activate (about three frames at 60 per second), the screen is
		/// only cleared to black instead of drawing the scene. This timing uses unscaled frame
		/// time.
		/// </summary>
		public override void Draw(GameTime gameTime) 
		{
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

            
            
            timeSinceActivate += dt;

            if (timeSinceActivate > 0.05f)
            {
                DrawBackground(dt);
            }
            else
            {
                GraphicsDevice.Clear(Color.Black);
            }

            MainGui.Render(dt);
            OptionsGui.Render(dt);
            CreditsGui.Render(dt);
            GameSetupGui.Render(dt);
            TeamSelectGui.Render(dt);
            StartGui.Render(dt); 
		}



		private void DrawBackground(float dt)
		{		
		    SceneManager.Instance.SceneCombiner.RenderScene();
		}
#endregion

        /// <summary>
        /// Goes back from the options list to the main menu, but is ignored until every effect on
        /// OptionsGui has finished. The settings and how-to-play panels are deactivated along with
        /// the root before the main menu gets its controller and focus back.
        /// </summary>
        private void OnOptionsBack(PlayerIndex index)
        {
            if (OptionsGui.AllEffectsDone(true))
            {
                OptionsGui.Root.GetChild("options").GetChild("settings").OnDeactivate();
                OptionsGui.Root.GetChild("options").GetChild("howtoplay").OnDeactivate();
                OptionsGui.Root.OnDeactivate();
                OptionsGui.RemoveController(options);
                MainGui.AddController(mainController);
                main.OnFocus();
                MainGui.Root.OnSelect();
            }
        }

        /// <summary>
        /// Goes back from settings to the options list. The volume bar stops taking input
        /// (useSlider false, currentSliderPanel null), so stick moves in the options list change
        /// nothing. The settings controller's indexer is rebuilt before the options controller
        /// takes over.
        /// </summary>
        private void OnSettingsBack(PlayerIndex index)
        {
            settings.OnDeactivate();
            OptionsGui.RemoveController(settings);
            useSlider = false;
            currentSliderPanel = null;
            settingsController.RebuildIndexer();
            OptionsGui.AddController(optionsController);
            options.OnFocus();
        }

        /// <summary>
        /// Goes back from game setup to the main menu once GameSetupGui's effects have finished.
        /// useSlider is cleared, but currentSliderPanel keeps pointing at the last setup row, so
        /// the trial greying and MaxPlayers upkeep in SidewaysController keep running.
        /// </summary>
        private void OnGameSetupBack(PlayerIndex index)
        {
            if (GameSetupGui.AllEffectsDone(true))
            {
                GameSetupGui.Root.OnDeactivate();
                GameSetupGui.RemoveController(gamesetup);
                useSlider = false;
                MainGui.AddController(mainController);
                main.OnFocus();
                MainGui.Root.OnSelect();
            }
        }

        /// <summary>
        /// Goes back from how-to-play to the options list without the effects check that
        /// OnOptionsBack makes.
        /// </summary>
        private void OnHowtoplayBack(PlayerIndex index)
        {
            howtoplay.OnDeactivate();
            OptionsGui.RemoveController(howtoplay);
            OptionsGui.AddController(optionsController);
            options.OnFocus();
        }

        /// <summary>
        /// Back on the main menu first closes the quit dialog if it is open, restoring the menu and
        /// logo. Otherwise it drops the main menu's controller and returns to the press-Start
        /// screen. Setting ActivePanel to start makes SidewaysController mute audio again and wait
        /// for Start on any pad, so another pad can take over the menus.
        /// </summary>
        private void OnMainBack(PlayerIndex index)
        {
            if (MainGui.Root.GetChild("dialog").Enabled == true)
            {
                MainGui.Root.GetChild("dialog").Enabled = false;
                MainGui.Root.GetChild("menu").Enabled = true;
                MainGui.Root.GetChild("logo").Enabled = true;
            }
            else
            {
                MainGui.Root.OnDeactivate();
                MainGui.RemoveController(main);

                StartGui.Root.GetChild("start").Enabled = true;
                ActivePanel = start;
            }
        }

        /// <summary>
        /// Goes back from team sides to game setup. Both team counts go to 0 and every slot returns
        /// to the unassigned column, so the sides panel starts with all pads unassigned next time.
        /// currentSliderPanel must still be the sides panel here, since the slots are reached
        /// through it.
        /// </summary>
        private void OnSideSelectBack(PlayerIndex index)
        {
            sides.OnDeactivate();
            TeamSelectGui.RemoveController(sides);

            HB_Rules.Instance.RedPlayers = 0;
            HB_Rules.Instance.BluePlayers = 0;

            currentSliderPanel.GetChild("red").GetChild("PLAYER_ONE").Enabled = false;
            currentSliderPanel.GetChild("red").GetChild("PLAYER_TWO").Enabled = false;
            currentSliderPanel.GetChild("red").GetChild("PLAYER_THREE").Enabled = false;
            currentSliderPanel.GetChild("red").GetChild("PLAYER_FOUR").Enabled = false;

            currentSliderPanel.GetChild("blue").GetChild("PLAYER_ONE").Enabled = false;
            currentSliderPanel.GetChild("blue").GetChild("PLAYER_TWO").Enabled = false;
            currentSliderPanel.GetChild("blue").GetChild("PLAYER_THREE").Enabled = false;
            currentSliderPanel.GetChild("blue").GetChild("PLAYER_FOUR").Enabled = false;

            currentSliderPanel.GetChild("unassigned").GetChild("PLAYER_ONE").Enabled = true;
            currentSliderPanel.GetChild("unassigned").GetChild("PLAYER_TWO").Enabled = true;
            currentSliderPanel.GetChild("unassigned").GetChild("PLAYER_THREE").Enabled = true;
            currentSliderPanel.GetChild("unassigned").GetChild("PLAYER_FOUR").Enabled = true;

            GameSetupGui.AddController(gameSetupController);
            gameSetupController.RebuildIndexer();
            gamesetup.OnFocus();
            GameSetupGui.Root.OnSelect();

            // From here on the stick drives the time row's value box again.
            currentSliderPanel = gamesetup.GetChild("time").GetChild("value");
            useSlider = true;
            currentSliderPanel.Parent.OnFocus();
        }

        /// <summary>
        /// Goes back from characters to team sides. The team slots and counts are kept as they
        /// were, the random picks may run again on the next visit, and every player gets a new AI
        /// controller.
        /// </summary>
        private void OnOutfitSelectBack(PlayerIndex index)
        {
            outfit.OnDeactivate();
            TeamSelectGui.RemoveController(outfit);
            BlueCharsRandomized = false;
            RedCharsRandomized = false;

            foreach (HB_Player player in HB_GameManager.Instance.PlayerList)
            {
                player.SceneController = new HB_AIController();
                player.controllerType = ControllerType.AI;
            }

            currentSliderPanel = sides;
            TeamSelectGui.AddController(sidesController);
            sides.OnFocus();
            TeamSelectGui.Root.OnSelect();
        }

        /// <summary>
        /// Leaving the credits ends the right-stick sequence check, stops the credits' effects and
        /// returns to the options list. It also clears the pause that OnSelectOptionsItem set,
        /// which lets UpdateBackground run the match again. EasterCounter is kept, so a finished
        /// sequence stays finished.
        /// </summary>
        private void OnCreditsBack(PlayerIndex index)
        {
            this.EasterEggTry = false;
            CreditsGui.StopAllEffects();
            CreditsGui.Root.OnDeactivate();
            CreditsGui.RemoveController(credits);
            OptionsGui.AddController(optionsController);
            options.OnFocus();
            OptionsGui.Root.OnSelect();
            HB_Rules.Instance.SetPauseOnly(false);
        }


        /// <summary>
        /// Only the volume row drives the slider. On any other settings row, left and right do
        /// nothing.
        /// </summary>
        private void OnSelectionChangedSettings(PlayerIndex index, GuiPanel panel)
        {
            if (panel.Name == "volume")
            {
                useSlider = true;
                currentSliderPanel = panel.GetChild("slider");
            }
            else
            {
                useSlider = false;
                currentSliderPanel = null;
            }
        }

        /// <summary>
        /// Every setup row is expected to have a "value" child, a ValueBox that SidewaysController
        /// casts and changes.
        /// </summary>
        private void OnSelectionChangedGameSetup(PlayerIndex index, GuiPanel panel)
        {

            currentSliderPanel = panel.GetChild("value");
        }

        /// <summary>
        /// Acts only once MainGui's effects are done. With the dialog hidden, entry 0 opens game
        /// setup with the time row focused and its value box under the stick. Entry 1 opens the
        /// options list with its sub-panels closed, and entry 2 hides the menu and logo and shows
        /// the quit dialog. With the dialog shown, select exits the game.
        /// </summary>
        private void OnSelectMenuItem(PlayerIndex index, GuiPanel panel)
        {
            if (MainGui.AllEffectsDone(false))
            {
                if (MainGui.Root.GetChild("dialog").Enabled == false)
                {
                    switch (panel.SelectIndex)
                    {
                        case 0:
                            MainGui.Root.OnDeactivate();
                            MainGui.RemoveController(main);
                            GameSetupGui.AddController(gameSetupController);
                            gamesetup.OnFocus();
                            GameSetupGui.Root.OnSelect();
                            gameSetupController.RebuildIndexer();
                            gamesetup.GetChild("time").OnFocus();
                            currentSliderPanel = gamesetup.GetChild("time").GetChild("value");
                            currentSliderPanel.Parent.OnFocus();
                            useSlider = true;
                            break;
                        case 1:
                            MainGui.Root.OnDeactivate();
                            MainGui.Root.GetChild("menu").OnDeactivate();
                            MainGui.RemoveController(main);
                            OptionsGui.AddController(optionsController);
                            options.OnFocus();
                            OptionsGui.Root.OnSelect();
                            OptionsGui.Root.GetChild("options").GetChild("settings").OnDeactivate();
                            OptionsGui.Root.GetChild("options").GetChild("howtoplay").OnDeactivate();
                            break;
                        case 2:
                            MainGui.Root.GetChild("menu").Enabled = false;
                            MainGui.Root.GetChild("logo").Enabled = false;
                            MainGui.Root.GetChild("dialog").Enabled = true;
                            break;
                    }
                }
                else if (MainGui.Root.GetChild("dialog").Enabled == true)
                {
                    Hammerball.Instance.Exit();
                }
            }
        }

        /// <summary>
        /// Select cycles the three pages 0, 1, 2 and back to 0. The final branch hides page 2 and
        /// shows page 0 whenever neither page 0 nor page 1 is enabled, so a state with no page
        /// shown also lands on page 0.
        /// </summary>
        private void OnHowtoplaySelect(PlayerIndex index, GuiPanel panel)
        {
            if (howtoplay.GetChild("page0").Enabled == true)
            {
                howtoplay.GetChild("page0").Enabled = false;
                howtoplay.GetChild("page1").Enabled = true;
            }
            else if (howtoplay.GetChild("page1").Enabled == true)
            {
                howtoplay.GetChild("page1").Enabled = false;
                howtoplay.GetChild("page2").Enabled = true;
            }
            else
            {
                howtoplay.GetChild("page2").Enabled = false;
                howtoplay.GetChild("page0").Enabled = true;
            }
        }

        /// <summary>
        /// Ignored unless OptionsGui has a select effect from root to root and the first such
        /// effect is inactive. First, the vibration row's focus is set to match HB_Rules.Vibration,
        /// so settings open showing the stored state. Entry 0 opens how-to-play, and entry 1 opens
        /// settings with the volume row focused and the bar under the stick. Entry 2 opens the
        /// credits, which also pauses the background match and starts watching for the right-stick
        /// sequence.
        /// </summary>
        private void OnSelectOptionsItem(PlayerIndex index, GuiPanel panel)
        {
            if (OptionsGui.GetEffectsByTargetAndActivator(OptionsGui.Root, OptionsGui.Root, GuiPanel.EventType.SELECT).Count != 0)
            {
                if (OptionsGui.GetEffectsByTargetAndActivator(OptionsGui.Root, OptionsGui.Root, GuiPanel.EventType.SELECT)[0].Active == false)
                {
                    if (HB_Rules.Instance.Vibration == true)
                    {
                        OptionsGui.Root.GetChild("options").GetChild("settings").GetChild("vibration").GetChild("on").OnFocus();
                    }
                    else
                    {
                        OptionsGui.Root.GetChild("options").GetChild("settings").GetChild("vibration").GetChild("off").OnFocus();
                    }

                    switch (panel.SelectIndex)
                    {
                        case 0:
                            options.OnDeactivate();
                            OptionsGui.RemoveController(options);
                            OptionsGui.AddController(howtoplayController);
                            howtoplay.OnFocus();
                            howtoplay.OnSelect();
                            break;
                        case 1:
                            options.OnDeactivate();
                            OptionsGui.RemoveController(options);
                            OptionsGui.AddController(settingsController);
                            settings.OnFocus();
                            settings.OnSelect();
                            settings.GetChild("volume").OnFocus();
                            useSlider = true;
                            currentSliderPanel = settings.GetChild("volume").GetChild("slider");
                            break;
                        case 2:
                            OptionsGui.Root.OnDeactivate();
                            OptionsGui.RemoveController(options);
                            CreditsGui.AddController(creditsController);
                            credits.OnFocus();
                            CreditsGui.Root.OnFocus();
                            CreditsGui.Root.OnSelect();
                            HB_Rules.Instance.Pause = true;
                            EasterEggTry = true;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Entry 0 is the volume row, which only left and right change in SidewaysController, so
        /// select does nothing there. Entries 1 and 2 toggle music and vibration in HB_Rules,
        /// focusing the child that shows the new state. Turning music off pauses the track, and
        /// turning it on calls PlayMusicTrack.
        /// </summary>
        private void OnSelectSettingsItem(PlayerIndex index, GuiPanel panel)
        {
            switch (panel.SelectIndex)
            {
                case 0:
                    return;
                case 1:
                    if (HB_Rules.Instance.Music == true)
                    {
                        panel.GetChild("off2").OnFocus();
                        HB_Rules.Instance.Music = false;
                        HB_AudioManager.PauseMusic();
                    }
                    else
                    {
                        panel.GetChild("on2").OnFocus();
                        HB_Rules.Instance.Music = true;
                        HB_AudioManager.PlayMusicTrack();
                    }
                    break;
                case 2:
                    if (HB_Rules.Instance.Vibration == true)
                    {
                        panel.GetChild("off").OnFocus();
                        HB_Rules.Instance.Vibration = false;
                    }
                    else
                    {
                        panel.GetChild("on").OnFocus();
                        HB_Rules.Instance.Vibration = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// Confirms game setup once GameSetupGui's select effect is inactive. The full game copies
        /// the three value boxes into HB_Rules. Trial mode writes the fixed 5 minutes, score 3 and
        /// team size 0 instead, and puts those values back in the boxes. The screen then moves to
        /// team sides, calling PlayerNames before the sides panel takes focus.
        /// </summary>
        private void OnSelectGameSetupItem(PlayerIndex index, GuiPanel panel)
        {
            if (GameSetupGui.GetEffectsByTargetAndActivator(GameSetupGui.Root, GameSetupGui.Root, GuiPanel.EventType.SELECT)[0].Active == false)
            {

                if (Guide.IsTrialMode == false)
                {
                    // Minutes in the box become seconds: a value of 3 gives a RoundMaxTime of 180.
                    HB_Rules.Instance.RoundMaxTime = ((ValueBox)panel.Parent.GetChild("time").GetChild("value")).Value * 60;
                    HB_Rules.Instance.MaxAllowedScore = ((ValueBox)panel.Parent.GetChild("score").GetChild("value")).Value;
                    HB_Rules.Instance.TeamSize = ((ValueBox)panel.Parent.GetChild("teamsizes").GetChild("value")).Value;
                }
                else
                {
                    HB_Rules.Instance.RoundMaxTime = 5 * 60;
                    HB_Rules.Instance.MaxAllowedScore = 3;
                    HB_Rules.Instance.TeamSize = 0;
                    ((ValueBox)panel.Parent.GetChild("time").GetChild("value")).Value = 5;
                    ((ValueBox)panel.Parent.GetChild("score").GetChild("value")).Value = 3;
                    ((ValueBox)panel.Parent.GetChild("teamsizes").GetChild("value")).Value = 0;
                }

                GameSetupGui.Root.OnDeactivate();
                GameSetupGui.RemoveController(gamesetup);

                useSlider = false;

                // Fills the slot labels and hides the slots of disconnected pads. It may also put
                // a lone pad one on red and raise RedPlayers.
                PlayerNames();

                TeamSelectGui.AddController(sidesController);
                currentSliderPanel = sides;
                sides.OnFocus();
                TeamSelectGui.Root.OnSelect();

            }
        }

        private void OnSelectTeamSelectItem(PlayerIndex index, GuiPanel panel)
        {
            // Cleared on every call, even when the effect check below skips the rest.
            HB_Rules.Instance.Controllers.Clear();
            if (TeamSelectGui.GetEffectsByTargetAndActivator(TeamSelectGui.Root.GetChild("sides"), TeamSelectGui.Root, GuiPanel.EventType.SELECT)[0].Active == false)
            {
                // Each pad is saved on blue if its blue slot is on, else on red if its red slot is
                // on. An unassigned pad is not saved at all.
                if (TeamSelectGui.Root.GetChild("sides").GetChild("blue").GetChild("PLAYER_ONE").Enabled == true)
                {
                    HB_Rules.Instance.SaveController(PlayerIndex.One, TeamEnum.BLUE);
                }
                else if (TeamSelectGui.Root.GetChild("sides").GetChild("red").GetChild("PLAYER_ONE").Enabled == true)
                {
                    HB_Rules.Instance.SaveController(PlayerIndex.One, TeamEnum.RED);
                }
                if (TeamSelectGui.Root.GetChild("sides").GetChild("blue").GetChild("PLAYER_TWO").Enabled == true)
                {
                    HB_Rules.Instance.SaveController(PlayerIndex.Two, TeamEnum.BLUE);
                }
                else if (TeamSelectGui.Root.GetChild("sides").GetChild("red").GetChild("PLAYER_TWO").Enabled == true)
                {
                    HB_Rules.Instance.SaveController(PlayerIndex.Two, TeamEnum.RED);
                }
                if (TeamSelectGui.Root.GetChild("sides").GetChild("blue").GetChild("PLAYER_THREE").Enabled == true)
                {
                    HB_Rules.Instance.SaveController(PlayerIndex.Three, TeamEnum.BLUE);
                }
                else if (TeamSelectGui.Root.GetChild("sides").GetChild("red").GetChild("PLAYER_THREE").Enabled == true)
                {
                    HB_Rules.Instance.SaveController(PlayerIndex.Three, TeamEnum.RED);
                }
                if (TeamSelectGui.Root.GetChild("sides").GetChild("blue").GetChild("PLAYER_FOUR").Enabled == true)
                {
                    HB_Rules.Instance.SaveController(PlayerIndex.Four, TeamEnum.BLUE);
                }
                else if (TeamSelectGui.Root.GetChild("sides").GetChild("red").GetChild("PLAYER_FOUR").Enabled == true)
                {
                    HB_Rules.Instance.SaveController(PlayerIndex.Four, TeamEnum.RED);
                }

                sides.OnDeactivate();
                TeamSelectGui.RemoveController(sides);
                TeamSelectGui.AddController(outfitController);
                currentSliderPanel = outfit;
                outfit.OnFocus();
                outfit.OnSelect();
            }
        }

        /// <summary>
        /// Confirms the characters and stops the outfit panel taking input. IsLastGuiScreenDone
        /// makes Update switch to "FakeLoadingScreen" once TeamSelectGui's effects end.
        /// </summary>
        private void OnSelectOutfitSelectItem(PlayerIndex index, GuiPanel panel)
        {
            outfit.OnDeactivate();
            TeamSelectGui.RemoveController(outfit);
            currentSliderPanel = null;
            BlueCharsRandomized = false;
            RedCharsRandomized = false;

            // Each team's shared portrait index becomes its model index, so model index i goes
            // with PortraitIndex[i] and NameIndex[i].
            HB_Rules.Instance.BlueModelIndex = PortraitIndexBlue;
            HB_Rules.Instance.RedModelIndex = PortraitIndexRed;
            IsLastGuiScreenDone = true;
        }
    }
}
