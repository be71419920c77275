// Stands in for XNA 3.1's XACT WaveBank and SoundBank: the bank files are not opened. Every cue name
// is accepted, and since the bank that would give each cue its category is not here, every cue is in
// XACT's "Default" category. PlayCue prints "sound: <cue name>" and keeps no cue.
using System;

namespace Microsoft.Xna.Framework.Audio
{
    public class WaveBank : IDisposable
    {
        public WaveBank(AudioEngine audioEngine, string nonStreamingWaveBankFilename)
        {
        }

        public void Dispose()
        {
        }
    }

    public class SoundBank : IDisposable
    {
        private const string category = "Default";
        private readonly AudioEngine engine;

        public SoundBank(AudioEngine audioEngine, string filename)
        {
            this.engine = audioEngine;
        }

        public Cue GetCue(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            return new Cue(this.engine, name, category);
        }

        // A fire-and-forget cue cannot be reached afterwards, so nothing of it is kept.
        public void PlayCue(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            Console.Out.WriteLine("sound: " + name);
        }

        public void Dispose()
        {
        }
    }
}
