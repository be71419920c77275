/*
 * Shows the upsell GUI to the active player and reacts to that player's gamepad. Activate records
 * the player, and Update advances the GUI and a timer, then compares this frame's gamepad state
 * with the last to catch fresh presses. A press opens the marketplace or the sign-in guide, or
 * queues a return to the main menu, and the screen leaves on its own once the game is no longer in
 * trial mode.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Belvavio.Engine.Core;
using Belvavio.Engine.Gui;

namespace Belvavio.Hammerball {
    public class HB_UpSellScreen : GameScreen {
        #region Fields

        GuiScreen UpSellGui;
        GuiPanel upSellPanel;
        MenuController upSellController;

        GamePadState OldGps;
        public GamePadState Gps;
        PlayerIndex ActivePlayer;
        float timer;
        #endregion

        #region Initialization

        bool ChangeToMainMenu;

        public HB_UpSellScreen()
            : base("UpSellScreen") {
            this.UpSellGui = GuiScreen.DeSerialise_NEW("HammerballUpSell.gui");
            this.upSellPanel = this.UpSellGui.Root.GetChild("Panel");

            
        }

        public override void Activate() {
            this.ActivePlayer = HB_Rules.Instance.ActivePlayer;
            base.Activate();
        }

        public override void Deactivate() {
            // Clearing the timer makes the one-second input delay apply again on the next visit.
            this.timer = 0;
            base.Deactivate();
        }

        bool mainmenu = false;

        public override void Update(GameTime gameTime) {
            // A Back press only sets this flag, so the screen switch happens at the start of the
            // next Update.
            if (this.ChangeToMainMenu) {
                ScreenManager.SetActiveScreenByName("MainMenuScreen");
                this.ChangeToMainMenu = false;
            }

            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

            this.UpSellGui.Update(dt);
            this.timer += dt;

            // Update gamepad state
            this.Gps = Application.GetGamePadState(this.ActivePlayer);

            // A press counts only on the frame the button goes down, and only after a second on
            // the screen, so presses in the first second, such as one held over from the previous
            // screen, are ignored.
            if (this.Gps.IsButtonDown(Buttons.Back)
                && this.OldGps.IsButtonUp(Buttons.Back)
                && this.timer > 1f) {

                this.ChangeToMainMenu = true;

                Application.SuspendAllInput = true;

            }

            if (this.Gps.IsButtonDown(Buttons.X)
                && this.OldGps.IsButtonUp(Buttons.X)
                && this.timer > 1f) {
                SignedInGamer player = Gamer.SignedInGamers[this.ActivePlayer];
                // When that gamer is not signed in, or lacks Live or purchase rights, the sign-in
                // guide opens with one pane for online accounts only.
                if (Gamer.SignedInGamers.Contains(player)) {
                    if (player.IsSignedInToLive && player.Privileges.AllowPurchaseContent) {
                        Guide.ShowMarketplace(this.ActivePlayer);
                    }

                    else {

                        Guide.ShowSignIn(1, true);

                    }
                }

                else {
                    Guide.ShowSignIn(1, true);
                }
            }

            // Once the game is unlocked, the screen leaves on every Update: to gameplay for a
            // rematch, otherwise to the main menu.
            if (Guide.IsTrialMode == false) {
                if (HB_Rules.Instance.Rematch) {
                    ScreenManager.SetActiveScreenByName("GamePlayScreen");
                } else {
                    ScreenManager.SetActiveScreenByName("MainMenuScreen");
                }
            }
            
            

            this.OldGps = this.Gps;
        }

        public override void Draw(GameTime gameTime) {
            float time = (float)gameTime.ElapsedGameTime.TotalSeconds;
            this.UpSellGui.Render(time);
        }
        #endregion
    }


}
