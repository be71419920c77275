using System;
using System.IO;
using Microsoft.Xna.Framework;
using Belvavio.Engine.Graphics;
using Belvavio.Engine.Util;

namespace Belvavio.Engine.Gui
{
    /// <summary>
    /// A ParticleStateEffect is a State effect that enables a ParticleEmitter in a ParticleSystem.
    /// </summary>
    public class ParticleStateEffect : GuiPanelEffect
    {
        /// <summary>
        /// effectEmitter is swapped in while the effect runs. startEmitter is a copy of the panel's
        /// original emitter and is put back when t reaches 1.
        /// </summary>
        ParticleEmitter effectEmitter;
        ParticleEmitter startEmitter;

        bool targetParentChange;
        /// <summary>
        /// Gets or sets a value indicating whether [the ParticleEmitter enabled] [changes the target panel parent { on activation}].
        /// </summary>
        /// <value>
        /// <c>true</c> if [target parent change]; otherwise, <c>false</c>.
        /// </value>
        public bool TargetParentChanege
        {
            get { return targetParentChange; }
            set { targetParentChange = value; }
        }

        /// <summary>
        /// Gets the emitter affected by the state change.
        /// </summary>
        /// <value>
        /// The emitter.
        /// </value>
        public ParticleEmitter Emitter
        {
            get { return this.effectEmitter; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ParticleStateEffect"/> class.
        /// </summary>
        public ParticleStateEffect()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ParticleStateEffect"/> class.
        /// </summary>
        /// <param name="src">The source.</param>
        public ParticleStateEffect(ParticleStateEffect src)
            : base(src)
        {
            // Clones the emitters so a copied effect never shares emitter instances with its
            // source. src must have both emitters set.
            this.startEmitter = src.startEmitter.Clone();
            this.effectEmitter = src.effectEmitter.Clone();
            this.targetParentChange = src.targetParentChange;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ParticleStateEffect"/> class.
        /// </summary>
        /// <param name="activatorPanel">The activator panel.</param>
        /// <param name="targetPanel">The target panel.</param>
        public ParticleStateEffect(GuiPanel activatorPanel, GuiParticleSystem targetPanel) : base(activatorPanel, targetPanel)
        {
            // Both copies come from emitter 0, so the target particle system must have at least
            // one emitter.
            this.startEmitter = targetPanel.ParticleSystem.Emitters[0].Clone();
            this.effectEmitter = targetPanel.ParticleSystem.Emitters[0].Clone();
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns></returns>
        public override GuiPanelEffect Clone()
        {
            return new ParticleStateEffect(this);
        }

        /// <summary>
        /// Applies an effect for panel.
        /// </summary>
        public override void ApplyEffect(float t)
        {
            // The target panel is assumed to be a GuiParticleSystem. Any other panel type makes
            // particleTar null here.
            GuiParticleSystem particleTar = this.targetPanel as GuiParticleSystem;
            particleTar.ParticleSystem.Emitters[0] = this.effectEmitter;
            if (targetParentChange)
            {
                particleTar.Parent = this.activatorPanel;
                // Update(0) re-evaluates the panel against its new parent at once, without
                // advancing time.
                particleTar.Update(0);
            }
            effectEmitter.Enable = true;

            // The original emitter is restored only when t equals exactly 1.0. A run whose final t
            // falls short of 1 leaves the effect emitter in place.
            if (t == 1.0f)
                particleTar.ParticleSystem.Emitters[0] = this.startEmitter;
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            if (this.activatorPanel == null || this.targetPanel == null)
                return "ParticleStateEffect";
            return "ParticleStateEffect::" + this.activatorPanel.Name + "->" + this.targetPanel.Name;
        }

        /// <summary>
        ///  Serialises the data into the BinaryWriter.
        /// </summary>
        /// <param name="bw">The BinaryWriter.</param>
        protected override void SerialiseData(BinaryWriter bw)
        {
            // Only the effect emitter and the flag are written. The start emitter is rebuilt on
            // load from the target panel.
            effectEmitter.DoSerialise(bw);
            bw.Write(targetParentChange);
        }

        /// <summary>
        /// DeSerialises the object data from the BinaryReader.
        /// </summary>
        /// <param name="br">The BinaryReader.</param>
        protected override void DeSerialise(BinaryReader br)
        {
            effectEmitter = ParticleEmitter.DoDeSerialise(br);
            // targetPanel must already be set and be a GuiParticleSystem before this runs. The
            // read order must match SerialiseData.
            startEmitter = (targetPanel as GuiParticleSystem).ParticleSystem.Emitters[0].Clone();
            targetParentChange = br.ReadBoolean();
        }
    }
}
