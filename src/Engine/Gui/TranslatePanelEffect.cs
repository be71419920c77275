/*
 * Animates a GUI panel by linearly interpolating its position and its origin between start and end
 * values. ApplyEffect receives a progress value t and writes both Lerp results straight into the
 * target panel. The copy constructor backs Clone, and SerialiseData writes the four vectors in the
 * same order DeSerialise reads them back.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Belvavio.Engine.Util;

namespace Belvavio.Engine.Gui
{
    public class TranslatePanelEffect : GuiPanelEffect
    {
        private Vector2 start = new Vector2();
        public Vector2 Start
        {
            get
            {
                return this.start;
            }
            set
            {
                this.start = value;
            }
        }

        private Vector2 end = new Vector2();
        public Vector2 End
        {
            get
            {
                return this.end;
            }
            set
            {
                this.end = value;
            }
        }

        /// <summary>
        /// None of the constructors set the origins, only the properties, the copy constructor and
        /// DeSerialise, so by default ApplyEffect moves the Origin from zero to zero.
        /// </summary>
        private Vector2 startOrigin = new Vector2();
        public Vector2 StartOrigin
        {
            get
            {
                return this.startOrigin;
            }
            set
            {
                this.startOrigin = value;
            }
        }

        private Vector2 endOrigin = new Vector2();
        public Vector2 EndOrigin
        {
            get
            {
                return this.endOrigin;
            }
            set
            {
                this.endOrigin = value;
            }
        }

        /// <summary>
        /// Default Constructor.
        /// </summary>
        public TranslatePanelEffect()
        {
            
        }

        /// <summary>
        /// Copy Constructor for cloning
        /// </summary>
        /// <param name="src">Source object</param>
        public TranslatePanelEffect(TranslatePanelEffect src)
            :base(src)
        {
            // Vector2 is a struct, so the clone gets independent copies of all four values.
            this.start = src.start;
            this.end = src.end;
            this.startOrigin = src.startOrigin;
            this.endOrigin = src.endOrigin;
        }

        /// <summary>
        /// Creates Translate Effect with animation time of 1 Second and Mode as 'Once'.
        /// </summary>
        /// <param name="activatorPanel">Panel that activated effect</param>
        /// <param name="targetPanel">Panel that this will effect</param>
        public TranslatePanelEffect(GuiPanel activatorPanel, GuiPanel targetPanel)
            : this(activatorPanel, targetPanel, GuiPanelEffect.Mode.ONCE, 1.0f)
        {
            
        }

        /// <summary>
        /// Creates Translate Effect.
        /// </summary>
        /// <param name="activatorPanel">Panel that activated effect</param>
        /// <param name="targetPanel">Panel that this will effect</param>
        /// <param name="mode">Mode of point-slope function</param>
        /// <param name="animationTime">Time (in sec) of complete animation</param>
        public TranslatePanelEffect(GuiPanel activatorPanel, GuiPanel targetPanel, Mode mode, float animationTime)
            : this(activatorPanel, targetPanel, mode, Vector2.Zero, Vector2.Zero, animationTime)
        {
        }

        public TranslatePanelEffect(GuiPanel activatorPanel, GuiPanel targetPanel, Mode mode, Vector2 start, Vector2 end, float animationTime)
            : base(activatorPanel, targetPanel, mode, animationTime)
        {
            // Only the positions are taken here; the origins keep their zero defaults.
            this.start = start;
            this.end = end;
        }

        /// <summary>
        /// Returns Clone of this effect
        /// </summary>
        override public GuiPanelEffect Clone()
        {
            return new TranslatePanelEffect(this);
        }

        public override void ApplyEffect(float t)
        {
            // Example: with start (0,0), end (100,40) and t = 0.5, the panel is placed at (50,20).
            // Vector2.Lerp does not clamp, so a t outside 0..1 places the panel beyond the
            // endpoints.
            this.targetPanel.Position = Vector2.Lerp(start, end, t);
            this.targetPanel.Origin = Vector2.Lerp(startOrigin, endOrigin, t);
        }

        public override string ToString()
        {
            // Either panel may be unset, for example on an effect built by the default
            // constructor, so the names are only read when both exist.
            if (this.activatorPanel == null || this.targetPanel == null)
            {
                return "Translate";
            }
            else
            {
                return "Translate::" + this.activatorPanel.Name + "->" + this.targetPanel.Name;
            }
        }

        protected override void SerialiseData(BinaryWriter bw)
        {
            // The write order must match DeSerialise: start, end, startOrigin, endOrigin.
            VectorWriter.Write2(bw, ref this.start);
            VectorWriter.Write2(bw, ref this.end);
            VectorWriter.Write2(bw, ref this.startOrigin);
            VectorWriter.Write2(bw, ref this.endOrigin);
        }

        protected override void DeSerialise(BinaryReader br)
        {
            VectorReader.Read2(br, ref this.start);
            VectorReader.Read2(br, ref this.end);
            VectorReader.Read2(br, ref this.startOrigin);
            VectorReader.Read2(br, ref this.endOrigin);
        }
    }
}
