/*
 * Concrete game built on Application. The constructor sets a 1280x720 windowed back buffer, a
 * fixed timestep and the content loader, and registers the screen manager as a component.
 * Initialize starts audio and the particle worker thread. BeginRun loads model data, registers the
 * named renderers and a camera, and shows the loading screen, while OnExiting tears these down.
 * Each frame, OnUpdate advances timer tasks and audio, and OnRender clears the screen before the
 * screen manager draws.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using Belvavio.Engine.Util;
using Belvavio.Engine.Core;
using Belvavio.Engine;
using Belvavio.Engine.Graphics;
using Belvavio.Engine.Resource;

namespace Belvavio.Hammerball
{
	public class Hammerball : Application
	{
		private static Hammerball instance;
		private ScreenManager screenManager;
		private static ManagedThread particleThread;

		class SceneRoot : SceneObject
		{
			public SceneRoot() : base("Root")
			{

			}
		}


		public Hammerball()
			: base()
		{
			this.graphicsDeviceManager.PreferredBackBufferWidth = 1280;
			this.graphicsDeviceManager.PreferredBackBufferHeight = 720;
			this.graphicsDeviceManager.PreferredDepthStencilFormat = DepthFormat.Depth24Stencil8;
			this.graphicsDeviceManager.SynchronizeWithVerticalRetrace = true;

			this.graphicsDeviceManager.IsFullScreen = false;
			this.graphicsDeviceManager.PreferMultiSampling = false;
			// Overrides the variable timestep chosen by the Application constructor.
			this.IsFixedTimeStep = true;
			this.IsMouseVisible = true;
			Guide.SimulateTrialMode = false;

			// Uses the content manager created by the base constructor, so this must follow
			// base().
			Hammerball.contentLoader = new DefaultContentLoader(Hammerball.contentManager.ServiceProvider, Hammerball.contentManager.RootDirectory);

			this.screenManager = ScreenManager.CreateInstance(this);
			this.Components.Add(screenManager);

			new SceneRoot();

		}

		/// <summary>
		/// Screens are released first, then the particle thread and bandanas are stopped, before
		/// the base class finishes exiting.
		/// </summary>
		protected override void OnExiting(object sender, EventArgs args)
		{
			this.screenManager.ClearPlayList();
			this.screenManager.SetActiveScreen(null);
			Hammerball.particleThread.Kill();
			HB_Bandana.StopBandanas();
			base.OnExiting(sender, args);
		}

		protected override void Initialize()
		{
			string audiopath = "HammerballContent/Audio/Hammerball.xgs";
			HB_AudioManager.Init(audiopath, "HammerballContent/Audio/Wave Bank.xwb",
				"HammerballContent/Audio/Sound Bank.xsb");
			HB_AudioManager.SetMusicVolume(1.0f);
			HB_AudioManager.SetEffectVolume(1.0f);
			// Created and started before base.Initialize, so the thread is already running when
			// content loads and BeginRun runs.
			particleThread = new ManagedThread(4);
			particleThread.Start();
			Rand.Init(10000);
			base.Initialize();

		}
		public static Hammerball Instance
		{
			get
			{
				// The constructor does not assign instance, so a Hammerball created with new is
				// not the one this getter returns.
				if (Hammerball.instance == null)
					return Hammerball.instance = new Hammerball();
				else
					return Hammerball.instance;
			}
		}
		public static ManagedThread ParticleThread
		{
			get { return Hammerball.particleThread; }
		}
		protected override void BeginRun()
		{
			MasterModelFile.Read("Content/Data/master.dat");

			// Renderers are registered under string names, and lookups must use the same strings.
			RendererManager.AddRenderer("DefaultRenderer", new Renderer(RenderWindow.GraphicsDevice, ContentLoader.Instance));
			RendererManager.AddRenderer("HorizonRenderer", new HorizonRenderer(RenderWindow.GraphicsDevice, ContentLoader.Instance));
			RendererManager.AddRenderer("DeferredToonRenderer", new DeferredToonRenderer(RenderWindow.GraphicsDevice, ContentLoader.Instance));
			RendererManager.AddRenderer("GlowRenderer", new GlowRenderer(RenderWindow.GraphicsDevice, ContentLoader.Instance));
			RendererManager.AddRenderer("TrailRenderer", new TrailRenderer(RenderWindow.GraphicsDevice, ContentLoader.Instance));
			SceneManager.Instance.SceneCombiner = new SceneCombiner();

			// Field of view pi/4 (45 degrees), near plane 0.1 and far plane 150; the camera sits
			// at (-30, 10, 0) and is aimed at (0, -5, 0).
			Camera camera = new Camera("StandardCamera", SceneManager.Instance.root,
				(float)Math.PI / 4.0f, RenderWindow.AspectRatio, 0.1f, 150.0f);
			camera.Position = new Vector3(-30.0f, 10.0f, 0.0f);
			camera.LookAt(new Vector3(0.0f, -5.0f, 0.0f), Vector3.Up);
			HB_CameraManager.Instance.AddCamera("StandardCamera", camera);

			screenManager.AddScreen(new HB_LoadingScreen());
			// Activated by name, so this string must match the loading screen's name.
			screenManager.SetActiveScreenByName("LoadingScreen");
			base.BeginRun();
		}
		protected override void OnDeviceReset()
		{
			// The same texture is set as the fallback for both Shader and DefaultContentLoader.
			Shader.FailTexture = Application.contentLoader.LoadTexture("gui_life_meter", "Persistent");
			DefaultContentLoader.FailTexture = Application.contentLoader.LoadTexture("gui_life_meter", "Persistent");
		}
		protected override void OnDeviceLost()
		{
		}
		protected override void OnUpdate(GameTime gameTime)
		{
			TimerTaskManager.Update(gameTime);
			HB_AudioManager.Update();
		}


		protected override void OnRender(GameTime gameTime)
		{
			// Clears colour to cornflower blue, depth to 1 and stencil to 0 before the screen
			// manager draws.
			graphicsDeviceManager.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.CornflowerBlue, 1.0f, 0);
			this.screenManager.Draw(gameTime);
		}
	}
}
