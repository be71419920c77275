// Stands in for XNA 3.1's Game: a headless host that runs a fixed 1/60 s step (Update, Draw, then the
// frame's texts are printed). Run paces the steps in real time; Start and Tick let a test step by hand.
using System;
using System.Diagnostics;
using System.Threading;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
    public class Game : IDisposable
    {
        // XNA's default TargetElapsedTime: 1/60 s rounded to whole ticks.
        private static readonly TimeSpan step = TimeSpan.FromTicks(166667);

        private readonly GameComponentCollection components = new GameComponentCollection();
        private readonly GameServiceContainer services = new GameServiceContainer();
        internal GraphicsDeviceManager graphicsDeviceManager;
        private TimeSpan totalTime;
        private bool exitRequested;

        public GameComponentCollection Components
        {
            get { return this.components; }
        }

        public GameServiceContainer Services
        {
            get { return this.services; }
        }

        // There is no window to lose focus, so the game is always active.
        public bool IsActive
        {
            get { return true; }
        }

        // Stored only: Tick always takes one fixed step.
        public bool IsFixedTimeStep { get; set; } = true;

        public bool IsMouseVisible { get; set; }

        // Test seam: true once Exit has been called.
        public bool ExitRequested
        {
            get { return this.exitRequested; }
        }

        // Reads input lines from standard input (unless a script was started already), then steps
        // 60 times a second until Exit is called.
        public void Run()
        {
            InputScript.StartIfIdle(Console.In);
            this.Start();
            Stopwatch clock = Stopwatch.StartNew();
            TimeSpan next = TimeSpan.Zero;
            while (this.exitRequested == false)
            {
                TimeSpan now = clock.Elapsed;
                if (now < next)
                {
                    Thread.Sleep(next - now);
                    continue;
                }
                this.Tick();
                next += step;
                // After a long stall the clock restarts instead of racing to catch up.
                if (clock.Elapsed - next > TimeSpan.FromSeconds(0.5))
                {
                    next = clock.Elapsed;
                }
            }
            this.OnExiting(this, EventArgs.Empty);
        }

        // Test seam: creates the device, then Initialize (components, LoadContent) and BeginRun.
        public void Start()
        {
            if (this.graphicsDeviceManager != null)
            {
                this.graphicsDeviceManager.CreateDevice();
            }
            this.Initialize();
            this.BeginRun();
        }

        // Test seam: one fixed step with no waiting. Real time is the stepped time too, so it is
        // deterministic.
        public void Tick()
        {
            InputScript.Step();
            this.totalTime += step;
            GameTime gameTime = new GameTime(this.totalTime, step, this.totalTime, step);
            this.Update(gameTime);
            this.Draw(gameTime);
            Screen.Present();
        }

        public void Exit()
        {
            this.exitRequested = true;
        }

        protected virtual void Initialize()
        {
            // Indexed, so a component added while another initialises is initialised too.
            for (int i = 0; i < this.components.Count; i++)
            {
                this.components[i].Initialize();
            }
            this.LoadContent();
        }

        protected virtual void LoadContent()
        {
        }

        protected virtual void BeginRun()
        {
        }

        protected virtual void Update(GameTime gameTime)
        {
            IGameComponent[] current = new IGameComponent[this.components.Count];
            this.components.CopyTo(current, 0);
            foreach (IGameComponent component in current)
            {
                IUpdateable updateable = component as IUpdateable;
                if (updateable != null)
                {
                    updateable.Update(gameTime);
                }
            }
        }

        protected virtual void Draw(GameTime gameTime)
        {
        }

        protected virtual void OnExiting(object sender, EventArgs args)
        {
        }

        // Never raised: the stand-in has no window to deactivate.
        protected virtual void OnDeactivated(object sender, EventArgs args)
        {
        }

        public void Dispose()
        {
            this.Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
