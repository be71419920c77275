// Stands in for XNA 3.1's XACT Cue: no sound is made, but the cue keeps its state (prepared, playing,
// paused, stopped, disposed) and prints "sound: <cue name>" on standard output when it starts playing.
// A cue never stops by itself; only Stop, Dispose or its category's Stop ends it.
using System;

namespace Microsoft.Xna.Framework.Audio
{
    public class Cue : IDisposable
    {
        private enum State
        {
            Prepared,
            Playing,
            Stopped,
        }

        private readonly AudioEngine engine;
        private readonly string name;
        internal readonly string Category;
        private State state = State.Prepared;
        private bool paused;
        private bool disposed;

        internal Cue(AudioEngine engine, string name, string category)
        {
            this.engine = engine;
            this.name = name;
            this.Category = category;
        }

        // There is no wave data to load, so a cue is prepared as soon as it is made.
        public bool IsPreparing
        {
            get { return false; }
        }

        // As in XACT, a paused cue is still playing: IsPlaying and IsPaused are then both true.
        public bool IsPlaying
        {
            get { return this.state == State.Playing; }
        }

        public bool IsPaused
        {
            get { return this.state == State.Playing && (this.paused || this.engine.IsPaused(this.Category)); }
        }

        public bool IsStopped
        {
            get { return this.state == State.Stopped; }
        }

        public bool IsDisposed
        {
            get { return this.disposed; }
        }

        // A cue plays once; a stopped cue cannot be played again (ask the sound bank for a new one).
        public void Play()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("Cue");
            }
            if (this.state != State.Prepared)
            {
                throw new InvalidOperationException("The cue has already been played.");
            }
            this.state = State.Playing;
            this.engine.AddPlaying(this);
            Console.Out.WriteLine("sound: " + this.name);
        }

        public void Pause()
        {
            if (this.state == State.Playing)
            {
                this.paused = true;
            }
        }

        public void Resume()
        {
            this.paused = false;
        }

        public void Stop(AudioStopOptions options)
        {
            if (this.state != State.Stopped)
            {
                this.state = State.Stopped;
                this.paused = false;
                this.engine.RemovePlaying(this);
            }
        }

        public void Apply3D(AudioListener listener, AudioEmitter emitter)
        {
        }

        public void Dispose()
        {
            this.Stop(AudioStopOptions.Immediate);
            this.disposed = true;
        }
    }
}
