/*
 * Loads one HUD screen definition and shares it through a single lazily created instance, so every
 * caller changes the same set of panels. Callers enable panels by name under a root panel, either
 * where they already sit or anchored to a world point. That point is projected to screen fractions
 * again on every Update, so the panel follows the camera. Update also advances the screen's
 * effects, ends the start countdown once all effects finish, and hides the HUD while the rules'
 * delta modifier is not 1. Render draws the screen with the frame's elapsed seconds.
 */
using Belvavio.Engine.Gui;
using Microsoft.Xna.Framework;
using Belvavio.Engine.Graphics;
using Belvavio.Engine.Core;

namespace Belvavio.Hammerball
{
    /// <summary>
    /// One to manage global HUD and other gui elements through code.
    /// </summary>
    class HB_GUI
    {
        private static HB_GUI instance;
        private GuiScreen HudGui;
        private Vector3 CurrentPanelPosition = Vector3.Zero;
        private Vector2 CurrentPanelScreenPosition = Vector2.Zero;
        private Label RedScore;
        private Label BlueScore;
        private Label MatchTime;
        private GuiPanel CurrentPanel;

        /// <summary>
        /// Created on first access, so the HUD file is loaded then rather than when the type loads.
        /// </summary>
        public static HB_GUI Instance
        {
            get 
            {
                if (instance == null)
                {
                    instance = new HB_GUI();
                }
                return instance; 
            }
        }

        static HB_GUI()
        {
        }

        /// <summary>
        /// Children are looked up by name under "hud"; the as casts leave a field null if the named
        /// child is not a Label.
        /// </summary>
        public HB_GUI()
        {
            HudGui = GuiScreen.DeSerialise_NEW("HammerballHud.gui");
            RedScore = HudGui.Root["hud"].GetChild("red").GetChild("score") as Label;
            BlueScore = HudGui.Root["hud"].GetChild("blue").GetChild("score") as Label;
            MatchTime = HudGui.Root["hud"].GetChild("time") as Label;
            
        }

        public void ActivateHud()
        {
            HudGui.Root.Enabled = true;
            HudGui.Root.OnSelect();
            
        }

        public void Deactivate()
        {
            HudGui.Root.OnDeactivate();
        }

        public void Activate(string rootPanel, string splashName)
        {
            HudGui.Root[rootPanel].GetChild(splashName).Enabled = true;
            HudGui.Root[rootPanel].GetChild(splashName).OnSelect();
        }

        /// <summary>
        /// Stores the world position so Update can keep re-projecting it. Only this overload sets
        /// CurrentPanel, so only the panel last activated this way follows the camera.
        /// </summary>
        public void Activate(string rootPanel, string splashName, Vector3 position)
        {
            CurrentPanelPosition = position;
            HudGui.Root[rootPanel].GetChild(splashName).Position = ToScreenPosition(position);
            HudGui.Root[rootPanel].GetChild(splashName).Scale = Vector2.One * 0.3f;
            HudGui.Root[rootPanel].GetChild(splashName).Enabled = true;
            HudGui.Root[rootPanel].GetChild(splashName).OnSelect();
            CurrentPanel = HudGui.Root[rootPanel].GetChild(splashName);

            HB_AudioManager.Play("splash");
        }

        /// <summary>
        /// Project returns pixel coordinates, and dividing by the window size turns them into
        /// fractions of the screen. The 0.35 lifts the panel above the point. For example, a point
        /// projecting to (640, 360) in a 1280x720 window gives (0.5, 0.5), which is returned as
        /// (0.5, 0.15).
        /// </summary>
        private Vector2 ToScreenPosition(Vector3 position)
        {
            Vector3 newPosition = RenderWindow.GraphicsDevice.Viewport.Project(position, SceneManager.Instance.ActiveCamera.Projection, SceneManager.Instance.ActiveCamera.View, Matrix.Identity);
            newPosition.X = newPosition.X / (float)RenderWindow.Width;
            newPosition.Y = newPosition.Y / (float)RenderWindow.Height;
            return new Vector2(newPosition.X, newPosition.Y - 0.35f);

        }

        /// <summary>
        /// Uses a direct cast, so a child that is not a Label throws InvalidCastException instead
        /// of yielding null.
        /// </summary>
        public void ChangeLabel(string rootPanel, string splashName, string child, string newValue)
        {
            Label label = (Label)HudGui.Root[rootPanel].GetChild(splashName).GetChild(child);
            label.Text = newValue;
        }

        /// <summary>
        /// "time" is a direct child of the root panel with a sibling "shade", while the score
        /// panels each hold "score" and "shade" children. Both labels get the same text so the
        /// shadow matches. For example, ChangeLabel("hud", "blue", "3") sets hud/blue/score and
        /// hud/blue/shade.
        /// </summary>
        public void ChangeLabel(string rootPanel, string splashName, string newValue)
        {
            Label actual;
            Label shade;
            if (splashName == "time")
            {
                 actual = (Label)HudGui.Root[rootPanel].GetChild(splashName);
                 shade = (Label)HudGui.Root[rootPanel].GetChild("shade");
            }
            else
            {
                actual = (Label)HudGui.Root[rootPanel].GetChild(splashName).GetChild("score");
                shade = (Label)HudGui.Root[rootPanel].GetChild(splashName).GetChild("shade");
            }

            
            actual.Text = newValue;
            shade.Text = newValue;
            
        }

        public void Render(GameTime gameTime)
        {
            HudGui.Render((float)gameTime.ElapsedGameTime.TotalSeconds);
        }

        public void Update(GameTime gameTime)
        {

            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            
            // While the pause or controls panel is enabled, HUD effects run at the rules' scaled
            // time instead of real time.
            if (HB_Rules.Instance.PauseGui.Root.GetChild("pause").Enabled || HB_Rules.Instance.PauseGui.Root.GetChild("hammerball_controls").Enabled)
            {
                HudGui.Update(dt * HB_Rules.Instance.DeltaModifier);
                
            }
            else
            {
                HudGui.Update(dt);
            }

            //NOTE: Primarily For Count Down Completion
            if (HudGui.AllEffectsDone(false) && HB_Rules.Instance.StartCountDown)
            {
                // StartCountDown is cleared here, so this unpause and the upward ball kick of 10
                // run only once per countdown.
                HB_Rules.Instance.SetPauseOnly(false);
                HB_Rules.Instance.StartCountDown = false;
                HB_GameManager.Instance.Ball.Velocity = Vector3.UnitY * 10;
            }
            
            // The score and time HUD is hidden whenever game time is scaled.
            if (HB_Rules.Instance.DeltaModifier != 1.0f)
            {
                HudGui.Root.GetChild("hud").Enabled = false;
            }
            else
            {
                HudGui.Root.GetChild("hud").Enabled = true;
            }
            // Re-projected every frame because the camera may have moved since Activate.
            if(CurrentPanel!=null)
            CurrentPanel.Position = ToScreenPosition(CurrentPanelPosition);




        }
    }
}
