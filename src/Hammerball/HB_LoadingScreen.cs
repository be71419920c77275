/*
 * Shows a loading GUI while a worker thread builds the gameplay, statistics, upsell, main menu and
 * fake loading screens and adds them to the screen manager. Each frame, Update checks the flag set
 * by the task callback; once it is set, Update sets the "BirdCamera", updates the camera and the
 * scene root once, starts the bandanas and switches to "MainMenuScreen".
 */
using System.Threading;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Belvavio.Engine;
using Belvavio.Engine.Core;
using Belvavio.Engine.Graphics;
using Belvavio.Engine.Gui;
using Belvavio.Engine.Physics;
using Belvavio.Engine.Net;

namespace Belvavio.Hammerball
{
	public class HB_LoadingScreen : GameScreen
	{
		private GuiScreen LoadingGui;

		private ManagedThread loadingThread;
		private bool resourceLoadingComplete;
		private int numTasks;

		public HB_LoadingScreen() : base("LoadingScreen")
		{
            this.LoadingGui = GuiScreen.DeSerialise_NEW("HammerballBelvavio.gui");
		}

		public override void Activate()
		{
			loadingThread = new ManagedThread(3);

			// Work is only queued while loading is unfinished, but the worker thread is started
			// either way.
			if (!this.resourceLoadingComplete == true)
			{
                int taskId = 0;
                this.loadingThread.AddTask(new ThreadTask(new ThreadTaskDelegate(AddScreens), new TaskFinishedDelegate(this.TaskComplete), taskId++));
                // Ids start at 0, so numTasks equals the number of tasks queued, here 1.
                this.numTasks = taskId;
			}
                this.LoadingGui.Root.OnFocus();
                this.LoadingGui.Root.OnSelect();
                this.loadingThread.Start();

			base.Activate();
		}

        private void TaskComplete(int task)
        {
            // Completion is judged from the finished task's id: with one task, id 0 gives (0 + 1)
            // / 1 = 1, which sets the flag.
            float Percentage = (float)(task + 1) / (float)numTasks;
            if (Percentage >= 1f) { lock (this) { resourceLoadingComplete = true; } }
        }

		/// <summary>
		/// Runs on the worker thread, not on the thread that calls Update.
		/// </summary>
		private void AddScreens()
		{
            ScreenManager.AddScreen(new HB_GamePlayScreen());
            ScreenManager.AddScreen(new HB_StatisticsScreen());
            ScreenManager.AddScreen(new HB_UpSellScreen());
            ScreenManager.AddScreen(new HB_MainMenuScreen());
            ScreenManager.AddScreen(new HB_FakeLoadingScreen());
		}

		public override void Deactivate()
		{

			base.Deactivate();
		}

		public override void Update(GameTime gameTime)
		{
			float DeltaTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
			this.LoadingGui.Update(DeltaTime);
			// Pauses the calling thread for 10 ms on every frame while waiting.
			Thread.Sleep(10);

			if (resourceLoadingComplete)
			{
				loadingThread.Kill();

				HB_CameraManager.Instance.SetCamera("BirdCamera", null, new Vector3(-35, 70, 0), Vector3.Zero, Vector3.Right, MathHelper.PiOver4);

				SceneManager.Instance.ActiveCamera.Update();
				SceneManager.Instance.Root.Update();

				HB_Bandana.StartBandanas();
                ScreenManager.Instance.SetActiveScreenByName("MainMenuScreen");
			}
		}

		public override void Draw(GameTime gameTime)
		{
			float DeltaTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
			this.LoadingGui.Render(DeltaTime);
		}
	}
}
