// Stands in for XNA 3.1's XACT AudioEngine and AudioCategory: no settings file is opened and no sound
// is made. The engine keeps each category's volume and pause state by name, and the cues that are
// playing, so that a category's Pause, Resume and Stop reach its cues.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Audio
{
    public enum AudioStopOptions
    {
        AsAuthored = 0,
        Immediate = 1,
    }

    public class AudioEngine : IDisposable
    {
        private class CategoryState
        {
            public float Volume = 1.0f;
            public bool Paused;
        }

        private readonly Dictionary<string, CategoryState> categories = new Dictionary<string, CategoryState>();
        private readonly List<Cue> playingCues = new List<Cue>();

        public AudioEngine(string settingsFile)
        {
        }

        // Without the settings file every category name is accepted; its state is made on first use.
        public AudioCategory GetCategory(string name)
        {
            return new AudioCategory(this, name);
        }

        public void Update()
        {
        }

        public void Dispose()
        {
        }

        private CategoryState State(string category)
        {
            CategoryState state;
            if (!this.categories.TryGetValue(category, out state))
            {
                state = new CategoryState();
                this.categories.Add(category, state);
            }
            return state;
        }

        internal float GetVolume(string category)
        {
            lock (this.categories)
            {
                return this.State(category).Volume;
            }
        }

        internal void SetVolume(string category, float volume)
        {
            lock (this.categories)
            {
                this.State(category).Volume = volume;
            }
        }

        internal bool IsPaused(string category)
        {
            lock (this.categories)
            {
                return this.State(category).Paused;
            }
        }

        internal void SetPaused(string category, bool paused)
        {
            lock (this.categories)
            {
                this.State(category).Paused = paused;
            }
        }

        internal void Stop(string category, AudioStopOptions options)
        {
            List<Cue> stopping = new List<Cue>();
            lock (this.playingCues)
            {
                foreach (Cue cue in this.playingCues)
                {
                    if (cue.Category == category)
                    {
                        stopping.Add(cue);
                    }
                }
            }
            foreach (Cue cue in stopping)
            {
                cue.Stop(options);
            }
        }

        internal void AddPlaying(Cue cue)
        {
            lock (this.playingCues)
            {
                this.playingCues.Add(cue);
            }
        }

        internal void RemovePlaying(Cue cue)
        {
            lock (this.playingCues)
            {
                this.playingCues.Remove(cue);
            }
        }
    }

    // A value handle: its state lives in the engine under the category's name.
    public struct AudioCategory
    {
        private readonly AudioEngine engine;
        private readonly string name;

        internal AudioCategory(AudioEngine engine, string name)
        {
            this.engine = engine;
            this.name = name;
        }

        internal float Volume
        {
            get { return this.engine.GetVolume(this.name); }
        }

        public void SetVolume(float volume)
        {
            this.engine.SetVolume(this.name, volume);
        }

        // A paused category holds its cues paused until it is resumed; each cue keeps its own pause too.
        public void Pause()
        {
            this.engine.SetPaused(this.name, true);
        }

        public void Resume()
        {
            this.engine.SetPaused(this.name, false);
        }

        public void Stop(AudioStopOptions options)
        {
            this.engine.Stop(this.name, options);
        }
    }
}
