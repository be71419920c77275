/*
 * Shows the loading GUI for at least three seconds, then enables its play button and waits for
 * Start on any of four gamepads before moving to the gameplay screen. A press counts only on the
 * frame the button goes down, found by comparing each pad with its state from the previous Update.
 * The screen switch itself happens at the start of the following Update.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using Belvavio.Engine.Core;
using Belvavio.Engine.Gui;
using Belvavio.Engine.Graphics;
using Belvavio.Engine.Physics;

namespace Belvavio.Hammerball {
	public class HB_FakeLoadingScreen : GameScreen
	{
		GuiScreen LoadingGui;
		float LoadingTimer;

		GamePadState GpsOne;
		GamePadState GpsTwo;
		GamePadState GpsThree;
		GamePadState GpsFour;

		GamePadState OldGpsOne;
		GamePadState OldGpsTwo;
		GamePadState OldGpsThree;
		GamePadState OldGpsFour;

		bool SwitchToGamePlayScreen;

		public HB_FakeLoadingScreen() : base( "FakeLoadingScreen" )
		{

			LoadingGui = GuiScreen.DeSerialise_NEW("HammerballLoading.gui");
		}

		public override void Activate()
		{
			LoadingGui.Root.OnFocus();
			LoadingGui.Root.OnSelect();
			// Reactivating disables play again and restarts the three-second wait.
			LoadingGui.Root.GetChild("loading").GetChild("play").Enabled = false;
			LoadingTimer = 0;

			base.Activate();
		}

		public override void Deactivate()
		{
			LoadingGui.Root.OnDeactivate();

			base.Deactivate();
		}

		public override void Update( GameTime gameTime )
		{
				// Carries out a switch requested in an earlier frame, before this frame's input is
				// read.
				if ( SwitchToGamePlayScreen )
				{
					ScreenManager.SetActiveScreenByName("GamePlayScreen");
					SwitchToGamePlayScreen=false;
				}

			float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
			HB_Rules.Instance.UpdateTime( gameTime );
			HB_GUI.Instance.Update(gameTime);

			GpsOne = Application.GetGamePadState(PlayerIndex.One);
			GpsTwo = Application.GetGamePadState(PlayerIndex.Two);
			GpsThree = Application.GetGamePadState(PlayerIndex.Three);
			GpsFour = Application.GetGamePadState(PlayerIndex.Four);


			LoadingTimer += dt;
			LoadingGui.Update(dt);

			if (LoadingTimer > 3f)
			{
				LoadingGui.Root.GetChild("loading").GetChild("play").Enabled = true;
			}

			// For example, Start held across two frames fires only on the first of them.
			if ((GpsOne.IsButtonDown(Buttons.Start) && OldGpsOne.IsButtonUp(Buttons.Start)) ||
				(GpsTwo.IsButtonDown(Buttons.Start) && OldGpsTwo.IsButtonUp(Buttons.Start)) ||
				(GpsThree.IsButtonDown(Buttons.Start) && OldGpsThree.IsButtonUp(Buttons.Start)) ||
				(GpsFour.IsButtonDown(Buttons.Start) && OldGpsFour.IsButtonUp(Buttons.Start)))
			{
				// Requests the switch rather than making it; the next Update performs it.
				if (LoadingTimer >3f && LoadingGui.Root.GetChild("loading").GetChild("play").Enabled)
				{
					Application.SuspendAllInput = true;
					SwitchToGamePlayScreen = true;
				}
			}





			// Saving these states is what makes the next frame's edge check work; without it, a
			// held button would fire every frame.
			OldGpsOne = GpsOne;
			OldGpsTwo = GpsTwo;
			OldGpsThree = GpsThree;
			OldGpsFour = GpsFour;

		}





		/// <summary>
		/// Draw this screen.
		/// </summary>
		public override void Draw( GameTime gameTime )
		{
			GraphicsDevice.Clear(Color.Black);

			float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
			LoadingGui.Render(dt);
		}

	}

}
