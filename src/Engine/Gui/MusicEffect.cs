/*
 * Switches background music when a GUI panel effect fires: ApplyEffect loads and plays the named
 * track through the game's audio manager and ignores t. Every constructor that takes panels fixes
 * the mode to SWITCH. The copy constructor backs Clone, and the asset name and override flag are
 * written and read in matching order.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;

using Belvavio.Engine;
using Belvavio.Engine.Core;
using Belvavio.Engine.Gui;
using Belvavio.Engine.Util;

namespace Belvavio.Engine.Gui
{
    public class MusicEffect : GuiPanelEffect
    {
        private string asset;
        /// <summary>
        /// When true, ApplyEffect reloads and restarts the track even if the same cue is already
        /// playing.
        /// </summary>
        private bool overrideMusic;

        public string MusicAsset
        {
            get { return asset; }
            set { asset = value; }
        }

        public bool OverrideMusic
        {
            get { return overrideMusic; }
            set { overrideMusic = value; }
        }

        public MusicEffect()
        {
        }

        public MusicEffect(MusicEffect src)
            : base(src)
        {
            this.asset = src.asset;
            this.overrideMusic = src.overrideMusic;
        }

        public MusicEffect(GuiPanel activatorPanel, GuiPanel targetPanel)
            : this(activatorPanel, targetPanel, 1.0f)
        {
        }

        /// <summary>
        /// Leaves the asset as an empty string until MusicAsset is set.
        /// </summary>
        public MusicEffect(GuiPanel activatorPanel, GuiPanel targetPanel, float animationTime)
            : this(activatorPanel, targetPanel, String.Empty, animationTime)
        {
        }

        public MusicEffect(GuiPanel activatorPanel, GuiPanel targetPanel, string asset, float animationTime)
            : base(activatorPanel, targetPanel, GuiPanelEffect.Mode.SWITCH, animationTime)
        {
            this.asset = asset;
        }

        public override GuiPanelEffect Clone()
        {
            return new MusicEffect(this);
        }

        public override void ApplyEffect(float t)
        {
            // Reloads only if the override is set, no music is playing, or the current cue name
            // differs from asset. Otherwise the playing track goes on, so firing twice with the
            // same asset does not restart it.
            if (overrideMusic || !Hammerball.HB_AudioManager.IsMusicPlaying || asset != Hammerball.HB_AudioManager.MusicCueName)
            {
                Hammerball.HB_AudioManager.LoadMusicTrack(asset);
                Hammerball.HB_AudioManager.PlayMusicTrack();
            }
        }

        public override string ToString()
        {
            if (activatorPanel == null || targetPanel == null) return "MusicEffect";

            return "MusicEffect::" + activatorPanel.Name + "->" + targetPanel.Name;
        }

        protected override void SerialiseData(BinaryWriter bw)
        {
            // BinaryWriter.Write(string) writes a length prefix and throws on null, so asset must
            // be set before serialising, because the parameterless constructor leaves it null;
            // ReadString reads the same prefix back.
            bw.Write(asset);
            bw.Write(overrideMusic);
        }

        protected override void DeSerialise(BinaryReader br)
        {
            asset = br.ReadString();
            overrideMusic = br.ReadBoolean();
        }
    }
}
