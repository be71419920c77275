/*
 * Base game loop: subclasses supply OnUpdate, OnRender, OnDeviceReset and OnDeviceLost, and this
 * class wraps them with shared per-frame work. Each active Update polls the four gamepads into
 * static arrays and raises connect and disconnect callbacks by comparing against the previous
 * frame. It then updates any network session, calls OnUpdate, and finally copies the current pad
 * states into the previous ones. Static accessors expose the cached pad states, the delta time and
 * the update rate to the rest of the game, and quitting goes through a static flag that Update
 * checks at the end of a frame.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using Belvavio.Engine.Util;
using Belvavio.Engine.Graphics;
using Belvavio.Engine.Resource;
using Belvavio.Engine.Net;


namespace Belvavio.Engine.Core
{
	/// <summary>
	/// This is the main type for your game
	/// </summary>
	public abstract class Application : Game
	{
		/// <summary>
		/// Set by QuitGame and read at the end of each active Update; nothing here clears it again.
		/// </summary>
		private static bool exit = false;
		public static bool LimitFrameRate = false;
		/// <summary>
		/// Milliseconds slept per update while the right shoulder on pad one is held; Update steps
		/// it with the right stick and keeps it between 0 and 9.
		/// </summary>
		public static int SLEEP = 1;
		/// <summary>
		/// Target frame length for LimitFrameRate: 1/30 s, about 33.3 ms.
		/// </summary>
		private float frameTime = 1 / 30.0f;
		protected GraphicsDeviceManager graphicsDeviceManager;
		protected static ContentManager contentManager;
		public static ContentManager ContentManager
		{
			get { return Application.contentManager; }
		}
		protected static ContentLoader contentLoader;
		public static ContentLoader ContentLoader
		{
			get { return Application.contentLoader; }
		}

		/// <summary>
		/// The _r counters track Draw calls, and the ones below track active Update calls, so the
		/// two rates can differ.
		/// </summary>
		protected int totalFrames_r;
		protected int frames_r;
		protected static int framesPerSecond_r;
		protected float lastTime_r;

		protected int totalFrames = 0;
		protected int frames = 0;
		protected static int framesPerSecond = 0;
		protected float lastTime = 0;

		public static int FramesPerSecond
		{
			get { return framesPerSecond; }
		}

		private static float dt;
		public static float DeltaTime
		{
			get { return Application.dt; }
		}

		/// <summary>
		/// Indexed by (int)PlayerIndex, 0 to 3. Update fills this array and copies it into
		/// prevGamePadStates at its end, so comparing the two gives per-frame edges.
		/// </summary>
		private static GamePadState[] gamePadStates = new GamePadState[4];
		private static GamePadState[] prevGamePadStates = new GamePadState[4];
		/// <summary>
		/// Centred sticks, released triggers and no buttons; it is cached instead of real readings
		/// whenever pads are not polled.
		/// </summary>
		private static GamePadState emptyGamePadState;

		public static string TitleName = string.Empty;

		public static bool SuspendAllInput { get; set; }

		public delegate void ControllerConnected(PlayerIndex index);
		/// <summary>
		/// Raised from Update with the pad's index when the pad reads connected this frame but not
		/// in the previous one.
		/// </summary>
		public ControllerConnected OnControllerConnected;
		public delegate void ControllerDisconnected(PlayerIndex index);
		/// <summary>
		/// Raised when a pad that read connected last frame no longer does; it shares the
		/// ControllerConnected signature.
		/// </summary>
		public ControllerConnected OnControllerDisconnected;

		protected Application()
		{
			Application.SuspendAllInput = false;
			this.IsFixedTimeStep = false;
			this.graphicsDeviceManager = new GraphicsDeviceManager(this);

			// Static, so all code shares one content manager, and each new instance replaces it.
			contentManager = new ContentManager(Services);

			this.IsMouseVisible = true;
			Components.Add(new GamerServicesComponent(this));
			Assembly assembly = Assembly.GetExecutingAssembly();

			// Takes the first AssemblyTitleAttribute on the assembly containing this class;
			// TitleName stays empty if there is none.
			foreach (Attribute attribute in assembly.GetCustomAttributes(true))
			{
				AssemblyTitleAttribute title = attribute as AssemblyTitleAttribute;
				if (title != null)
				{
					TitleName = title.Title;
					break;
				}
			}
			Application.emptyGamePadState = new GamePadState(Vector2.Zero, Vector2.Zero, 0.0f, 0.0f, null);

		}

		/// <summary>
		/// Allows the game to run logic such as updating the world,
		/// checking for collisions, gathering input, and playing audio.
		/// </summary>
		/// <param name="gameTime">Provides a snapshot of timing values.</param>
		protected override void Update(GameTime gameTime)
		{
			// While the window is inactive, both current and previous states become the empty
			// state and the rest of the frame is skipped: no counting, OnUpdate, quit check or
			// Exit.
			if (this.IsActive == false)
			{
				base.Update(gameTime);
				Application.gamePadStates[0] = Application.emptyGamePadState;
				Application.gamePadStates[1] = Application.emptyGamePadState;
				Application.gamePadStates[2] = Application.emptyGamePadState;
				Application.gamePadStates[3] = Application.emptyGamePadState;
				Application.prevGamePadStates[0] = Application.emptyGamePadState;
				Application.prevGamePadStates[1] = Application.emptyGamePadState;
				Application.prevGamePadStates[2] = Application.emptyGamePadState;
				Application.prevGamePadStates[3] = Application.emptyGamePadState;
				return;
			}

			totalFrames++;
			frames++;

			// The update count is published once per second. lastTime starts at 0, so the first
			// update publishes 1. For example, an update at 3.2 s sets the next boundary to 4.2 s.
			if (gameTime.TotalGameTime.TotalSeconds >= lastTime)
			{
				lastTime = (float)gameTime.TotalGameTime.TotalSeconds + 1;
				framesPerSecond = frames;
				frames = 0;
			}

			// Pads are polled only when the system guide is closed and input is not suspended;
			// otherwise the empty state is cached and no connection callbacks fire.
			if (!Guide.IsVisible && Application.SuspendAllInput == false)
			{
				Application.gamePadStates[0] = GamePad.GetState(PlayerIndex.One);
				Application.gamePadStates[1] = GamePad.GetState(PlayerIndex.Two);
				Application.gamePadStates[2] = GamePad.GetState(PlayerIndex.Three);
				Application.gamePadStates[3] = GamePad.GetState(PlayerIndex.Four);

				for (int i = 0; i < Application.gamePadStates.Length; ++i)
				{
					// Index i maps straight to PlayerIndex, with 0 being One.
					if (Application.gamePadStates[i].IsConnected == true && Application.prevGamePadStates[i].IsConnected == false)
					{
						if (this.OnControllerConnected != null)
						{
							this.OnControllerConnected((PlayerIndex)i);
						}
					}
					else if (Application.gamePadStates[i].IsConnected == false && Application.prevGamePadStates[i].IsConnected == true)
					{
						if (this.OnControllerDisconnected != null)
						{
							this.OnControllerDisconnected((PlayerIndex)i);
						}
					}
				}
			}
			else
			{
				Application.gamePadStates[0] = Application.emptyGamePadState;
				Application.gamePadStates[1] = Application.emptyGamePadState;
				Application.gamePadStates[2] = Application.emptyGamePadState;
				Application.gamePadStates[3] = Application.emptyGamePadState;
			}

			// Done before OnUpdate so the subclass sees reset shader parameters, this frame's
			// DeltaTime and an updated network session.
			Shader.ResetSharedEffectParameters();
			Application.dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

			if (NetworkEndPoint.Instance.NetworkSession != null)
			{
				NetworkEndPoint.Instance.NetworkSession.Update();
			}

			this.OnUpdate(gameTime);
			// Comparing with the previous frame makes each push of the right stick past 0.9 change
			// SLEEP by one, instead of once per frame while it is held.
			if (GetGamePadState(PlayerIndex.One).ThumbSticks.Right.Y > 0.9f && GetPrevGamePadState(PlayerIndex.One).ThumbSticks.Right.Y < 0.9f)
				SLEEP++;
			else if (GetGamePadState(PlayerIndex.One).ThumbSticks.Right.Y < -0.9f && GetPrevGamePadState(PlayerIndex.One).ThumbSticks.Right.Y > -0.9f)
				SLEEP--;

			SLEEP = Math.Min(SLEEP, 9);
			SLEEP = Math.Max(SLEEP, 0);
			if (gamePadStates[0].IsButtonDown(Buttons.RightShoulder))
				Thread.Sleep(SLEEP);
			base.Update(gameTime);
			// Must run after OnUpdate and the SLEEP check, which read last frame's states; run
			// earlier, both arrays would be equal and every edge would be lost.
			Application.prevGamePadStates[0] = Application.gamePadStates[0];
			Application.prevGamePadStates[1] = Application.gamePadStates[1];
			Application.prevGamePadStates[2] = Application.gamePadStates[2];
			Application.prevGamePadStates[3] = Application.gamePadStates[3];

			// QuitGame sets the exit flag, so the check below exits in this same update.
			if (Keyboard.GetState().IsKeyDown(Keys.Escape) == true)
			{
				this.QuitGame();
			}

			if (Application.exit == true)
			{
				this.Exit();
			}
		}

		/// <summary>
		/// This is called when the game should draw itself.
		/// </summary>
		/// <param name="gameTime">Provides a snapshot of timing values.</param>
		protected override void Draw(GameTime gameTime)
		{
			totalFrames_r++;
			frames_r++;

			// Same per-second counting as Update, applied to Draw calls.
			if (gameTime.TotalGameTime.TotalSeconds >= lastTime_r)
			{
				lastTime_r = (float)gameTime.TotalGameTime.TotalSeconds + 1;
				framesPerSecond_r = frames_r;
				frames_r = 0;
			}

			this.OnRender(gameTime);
			base.Draw(gameTime);
			// Sleeps off the rest of the 1/30 s frame. With 0.020 s elapsed it sleeps (0.0333 -
			// 0.020) * 1000, truncated to 13 ms; a longer frame sleeps not at all.
			if (Application.LimitFrameRate == true)
			{
				if (gameTime.ElapsedGameTime.TotalSeconds < this.frameTime)
				{
					Thread.Sleep((int)((this.frameTime - gameTime.ElapsedGameTime.TotalSeconds) * 1000));
				}
			}
		}

		protected override void LoadContent()
		{
			// RenderWindow is filled before OnDeviceReset so the subclass can use the device and
			// its size.
			RenderWindow.GraphicsDevice = this.graphicsDeviceManager.GraphicsDevice;
			Viewport viewport = this.graphicsDeviceManager.GraphicsDevice.Viewport;
			RenderWindow.Width = viewport.Width;
			RenderWindow.Height = this.graphicsDeviceManager.GraphicsDevice.Viewport.Height;

			this.OnDeviceReset();
			base.LoadContent();
		}

		protected override void OnDeactivated(object sender, EventArgs args)
		{
			this.OnDeviceLost();
			base.OnDeactivated(sender, args);
		}

		/// <summary>
		/// Fills RenderWindow before base.Initialize, which in XNA calls LoadContent.
		/// </summary>
		protected override void Initialize()
		{
			RenderWindow.GraphicsDevice = this.graphicsDeviceManager.GraphicsDevice;
			Viewport viewport = this.graphicsDeviceManager.GraphicsDevice.Viewport;
			RenderWindow.Width = viewport.Width;
			RenderWindow.Height = this.graphicsDeviceManager.GraphicsDevice.Viewport.Height;

			base.Initialize();
		}

		protected abstract void OnUpdate(GameTime gameTime);
		protected abstract void OnRender(GameTime gameTime);
		protected abstract void OnDeviceReset();
		protected abstract void OnDeviceLost();

		/// <summary>
		/// Returns the state cached by the last active update, not a fresh poll; while input is
		/// suspended or the window is inactive, this is the empty state.
		/// </summary>
		public static GamePadState GetGamePadState(PlayerIndex index)
		{
			return Application.gamePadStates[(int)index];
		}
		public static GamePadState GetPrevGamePadState(PlayerIndex index)
		{
			return Application.prevGamePadStates[(int)index];
		}

		public static int GetInputControllerCount()
		{
			int count = 0;
			for (int i = 0; i < 4; ++i)
			{
				if (GetGamePadState((PlayerIndex)i).IsConnected == true)
				{
					++count;
				}
			}
			return count;
		}

		/// <summary>
		/// Only connected pads, in player order One to Four; the list does not say which player
		/// each state belongs to.
		/// </summary>
		public static List<GamePadState> GetAllActiveGamePads()
		{
			List<GamePadState> states = new List<GamePadState>(4);

			GamePadState state;
			state = GetGamePadState(PlayerIndex.One);
			if (state.IsConnected == true)
			{
				states.Add(state);
			}
			state = GetGamePadState(PlayerIndex.Two);
			if (state.IsConnected == true)
			{
				states.Add(state);
			}
			state = GetGamePadState(PlayerIndex.Three);
			if (state.IsConnected == true)
			{
				states.Add(state);
			}
			state = GetGamePadState(PlayerIndex.Four);
			if (state.IsConnected == true)
			{
				states.Add(state);
			}
			return states;
		}

		public void QuitGame()
		{
			// Leaves any network session first; the actual Exit happens at the end of the next
			// active Update.
			NetworkEndPoint.Instance.LeaveSession();
			Application.exit = true;
		}
	}
}
