/*
 * Plays a named sound through the game's audio manager when a GUI panel effect is applied. The
 * effect is built in switch mode, and ApplyEffect ignores its time argument, playing the asset on
 * every call, while deactivation only clears the active flag. The serialisation overrides write
 * and read the asset name and nothing else.
 */
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using Belvavio.Engine.Core;
using Belvavio.Hammerball;

namespace Belvavio.Engine.Gui {
    /// <summary>
    /// A GuiPanelEffect that plays a sound asset.
    /// </summary>
    public class SoundEffect : GuiPanelEffect {
        private string asset;
        public string SoundAsset {
            get {
                return this.asset;
            }
            set {
                this.asset = value;
            }
        }

        public SoundEffect() {

        }

        public SoundEffect(SoundEffect src)
            : base(src) {
            this.asset = src.asset;
        }
        public SoundEffect(GuiPanel activatorPanel,
                           GuiPanel targetPanel)
            : this(activatorPanel, targetPanel, 1) {
        }

        /// <summary>
        /// Without an asset the name defaults to an empty string, and the two shorter constructors
        /// default the animation time to 1.
        /// </summary>
        public SoundEffect(GuiPanel activatorPanel,
                           GuiPanel targetPanel,
                           float animationTime)
            : this(activatorPanel, targetPanel, string.Empty, animationTime) {
        }

        public SoundEffect(GuiPanel activatorPanel,
                           GuiPanel targetPanel,
                           string   asset,
                           float    animationTime)
            : base(activatorPanel, targetPanel, Mode.SWITCH, animationTime) {

            this.asset = asset;
        }

        public override GuiPanelEffect Clone() {
            return new SoundEffect(this);
        }

        public override void DeActivate() {
            this.Active = false;
        }

        public override void ApplyEffect(float t) {
            HB_AudioManager.Play(this.asset);
        }

        public override string ToString() {
            // Falls back to the bare type name when either panel is missing, as with the
            // parameterless constructor.
            if (this.activatorPanel == null || this.targetPanel == null)
                return "SoundEffect";

            return "SoundEffect::" + this.activatorPanel.Name + "->" + this.targetPanel.Name;
        }

        protected override void SerialiseData(BinaryWriter bw) {
            bw.Write(this.asset);
        }

        protected override void DeSerialise(BinaryReader br) {
            // Reads the single string that SerialiseData writes.
            this.asset = br.ReadString();
        }
    }
}
