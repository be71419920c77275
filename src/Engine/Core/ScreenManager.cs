namespace Belvavio.Engine.Core
{
    using System.Collections.Generic;

    using Microsoft.Xna.Framework;

    /// <summary>
    /// Manages the game screens and the screen playlist.
    /// </summary>
    public class ScreenManager : GameComponent
    {
        /// <summary>
        /// Constructs a new ScreenManager for use with XNA
        /// </summary>
        /// <param name="game">
        /// The game to construct the manager with.
        /// </param>
        /// <returns>
        /// The new screen manager.
        /// </returns>
        public static ScreenManager CreateInstance(Game game)
        {
            // Repeated calls return the first manager, and the game passed to those later calls is
            // ignored.
            if (instance != null)
            {
                return instance;
            }

            return instance = new ScreenManager(game);
        }

        /// <summary>
        /// This stays null until CreateInstance has been called.
        /// </summary>
        private static ScreenManager instance;

        /// <summary>
        /// Gets the current instance of the ScreenManager.
        /// </summary>
        public static ScreenManager Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// A dictionary of all screens.
        /// </summary>
        private Dictionary<string, GameScreen> screens = new Dictionary<string, GameScreen>();
        
        /// <summary>
        /// The list of screens in the play list.
        /// </summary>
        private List<GameScreen> playList = new List<GameScreen>();

        /// <summary>
        ///  Gets the number of screens in the playlist.
        /// </summary>
        public int PlayListCount
        {
            get { return this.playList.Count; }
        }

        /// <summary>
        /// Index of the current screen in the playlist.
        /// </summary>
        private int activePlayListIndex;
        
        /// <summary>
        /// The current game screen.
        /// </summary>
        private GameScreen activeScreen;

        /// <summary>
        /// Gets the current active screen.
        /// </summary>
        public GameScreen ActiveScreen
        {
            get { return this.activeScreen; }
        }

        /// <summary>
        /// Constructor for the ScreenManager class, supply the needed game.
        /// </summary>
        /// <param name="game">
        /// The game you're building the ScreenManager with.
        /// </param>
        private ScreenManager(Game game) : base(game)
        {
        }

        /// <summary>
        /// Initializes the ScreenManager.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// Only use if you plan on using the screens dictionary. Adds a GameScreen to be accessed later via name.
        /// </summary>
        /// <param name="screen">
        /// The screen to be added.
        /// </param>
        public void AddScreen(GameScreen screen)
        {           
            // Screen names must be unique, because Add throws on a duplicate name.
            this.screens.Add(screen.Name, screen);
            screen.ScreenManager = this;
            // The first screen added becomes active at once, so Update and Draw have a screen to
            // work with.
            if (this.activeScreen == null)
            {
                this.SetActiveScreen(screen);
            }
        }

        /// <summary>
        /// Sets the current GameScreen, triggering Activate and Deactivate functions.
        /// </summary>
        /// <param name="screen">
        /// The new active screen.
        /// </param>
        public void SetActiveScreen(GameScreen screen)
        {
            // Setting the screen that is already active does nothing, so Activate is not called a
            // second time.
            if (screen != this.activeScreen)
            {
                if (this.activeScreen != null)
                {
                    // The old screen is deactivated before the new one is activated.
                    this.activeScreen.Deactivate();
                }

                this.activeScreen = screen;
                if (this.activeScreen != null)
                {
                    // Passing null leaves no active screen. Update and Draw then need a new screen
                    // to be set before they are called.
                    this.activeScreen.Activate();
                }
            }
        }

        /// <summary>
        /// Use, only, if you are using the screen manager's dictionary, if not, create your own functions/systems. Quickly selects a screen based on the 
        /// name it was added with.
        /// </summary>
        /// <param name="screenName">
        /// The name of the screen to switch to.
        /// </param>
        public void SetActiveScreenByName(string screenName)
        {
            // The name must have been added with AddScreen, because an unknown name throws
            // KeyNotFoundException.
            this.SetActiveScreen(this.screens[screenName]);
        }

        /// <summary>
        /// Retrieves the screen with the given name.
        /// </summary>
        /// <param name="name">
        /// The name of the screen.
        /// </param>
        /// <returns>
        /// The screen with the given name.
        /// </returns>
        public GameScreen GetScreenByName(string name)
        {
            // An unknown name throws instead of returning null.
            return this.screens[name];
        }

        /// <summary>
        /// Calls the Update function for the current GameScreen.
        /// </summary>
        /// <param name="gameTime">
        /// The game time for the update function.
        /// </param>
        public override void Update(GameTime gameTime)
        {
            // Update needs an active screen, so at least one screen must be added or set before
            // the first update.
            this.activeScreen.Update(gameTime);
            base.Update(gameTime);
        }

        /// <summary>
        /// Calls the Draw function for the current GameScreen.
        /// </summary>
        /// <param name="gameTime">
        /// The game time for the draw function.
        /// </param>
        public void Draw(GameTime gameTime)
        {
            // Draw also needs an active screen.
            this.activeScreen.Draw(gameTime);
        }

        /// <summary>
        /// Retrieves the screen in the playlist at its index.
        /// </summary>
        /// <param name="index">
        /// The index of the screen.
        /// </param>
        /// <returns>
        /// The screen.
        /// </returns>
        public GameScreen GetScreenByPlayListIndex(int index)
        {
            // The index must lie between 0 and PlayListCount - 1.
            return this.playList[index];
        }

        /// <summary>
        /// Switches to the next screen in the playlist.
        /// </summary>
        /// <returns>
        /// error status, true if there is a screen to switch to.
        /// </returns>
        public bool NextScreenInPlayList()
        {
            // At the end of the playlist, nothing changes and false is returned.
            if (this.activePlayListIndex + 1 >= this.playList.Count)
            {
                return false;
            }

            // The index moves forward even when the next entry is the screen that is already
            // active. In that case false is returned but the position has still advanced.
            if (this.activeScreen != this.playList[this.activePlayListIndex = this.activePlayListIndex + 1])
            {
                if (this.activeScreen != null)
                {
                    this.activeScreen.Deactivate();
                }

                this.activeScreen = this.playList[this.activePlayListIndex];
                // Switching happens directly instead of through SetActiveScreen, with the same
                // deactivate-then-activate order.
                this.activeScreen.Activate();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Switches to the previous screen in the playlist.
        /// </summary>
        /// <returns>
        /// error status, true if there is a screen to switch to.
        /// </returns>
        public bool PreviousScreenInPlayList()
        {
            // At the first entry, nothing changes and false is returned.
            if (this.activePlayListIndex - 1 < 0)
            {
                return false;
            }

            // The index moves back even when the previous entry is the same screen as the one
            // already active.
            if (this.activeScreen != this.playList[this.activePlayListIndex = this.activePlayListIndex - 1])
            {
                if (this.activeScreen != null)
                {
                    this.activeScreen.Deactivate();
                }

                this.activeScreen = this.playList[this.activePlayListIndex];
                // The old screen is deactivated before the new one is activated, as in
                // SetActiveScreen.
                this.activeScreen.Activate();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Resets the playlist back to the first element, calling it's activation script if indicated.
        /// </summary>
        /// <param name="setScreen">
        /// Should the playlist switch to the first screen? true to switch.
        /// </param>
        public void ResetPlayListFromStart(bool setScreen)
        {
            // The index is reset even when setScreen is false, so the active screen and the
            // playlist position can differ.
            this.activePlayListIndex = 0;
            if (setScreen)
            {
                // The playlist must not be empty here.
                this.SetActiveScreen(this.playList[this.activePlayListIndex]);
            }
        }
               
        /// <summary>
        /// Proceeds in the playlist from a designated screen.
        /// </summary>
        /// <param name="screenName">
        /// The name of the screen to start from.
        /// </param>
        public void ContinuePlayListFromScreen(string screenName)
        {
            // The name must belong to a screen that was added, and that screen must also be in the
            // playlist.
            this.ContinuePlayListFromScreen(this.GetScreenByName(screenName));
        }

        /// <summary>
        /// Proceeds in the playlist from a designated screen.
        /// </summary>
        /// <param name="screen">
        /// The screen in the playlist to start from.
        /// </param>
        public void ContinuePlayListFromScreen(GameScreen screen)
        {
            // IndexOf returns -1 for a screen that is not in the playlist.
            this.activePlayListIndex = this.playList.IndexOf(screen);
            this.SetActiveScreen(this.playList[this.activePlayListIndex]);
        }

        /// <summary>
        /// Adds a new screen to the playlist.
        /// </summary>
        /// <param name="screen">
        /// The new screen to add.
        /// </param>
        public void AddScreenToPlayList(GameScreen screen)
        {
            // Screens in the playlist do not have to be in the name dictionary, and the same
            // screen may appear more than once.
            this.playList.Add(screen);
        }

        /// <summary>
        /// Adds a new screen to the playlist using a reference name.
        /// </summary>
        /// <param name="screenName">
        /// The reference name of the screen to add.
        /// </param>
        public void AddScreenToPlayList(string screenName)
        {
            // A name that was never added throws KeyNotFoundException.
            this.playList.Add(this.screens[screenName]);
        }

        /// <summary>
        /// Clears all screens out of the playlist.
        /// </summary>
        public void ClearPlayList()
        {
            this.playList.Clear();
            // With the index at -1, the next call to NextScreenInPlayList moves to entry 0 once
            // screens have been added again.
            this.activePlayListIndex = -1;
        }

        /// <summary>
        /// Continues to the last screen in the playlist.
        /// </summary>
        public void LastScreenInPlayList()
        {
            // The playlist must not be empty, because Count - 1 would be -1 and the lookup would
            // throw.
            this.activePlayListIndex = this.playList.Count - 1;
            this.SetActiveScreen(this.playList[this.activePlayListIndex]);
        }
    }
}
