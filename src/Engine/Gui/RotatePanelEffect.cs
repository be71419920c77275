/*
 * Rotates a target panel between two angles by linear interpolation on the effect's progress
 * value. It writes and reads those two angles as single-precision floats in a fixed order.
 */
using Microsoft.Xna.Framework;
using System.IO;

namespace Belvavio.Engine.Gui
{
    public class RotatePanelEffect : GuiPanelEffect
    {
        private float start;
        private float end;

        /// <summary>
        /// The start rotation value in radians.
        /// </summary>
        public float Start
        {
            get { return start; }
            set { start = value; }
        }
        /// <summary>
        /// The end rotation value in radians.
        /// </summary>
        public float End
        {
            get { return end; }
            set { end = value; }
        }

        /// <summary>
        /// Both angles stay at their default of zero, so the effect does not rotate anything until
        /// Start and End are set.
        /// </summary>
        public RotatePanelEffect()
            : base()
        {
        }

        /// <summary>
        /// Copies both angles after the base copy; Clone uses this constructor to duplicate the
        /// effect.
        /// </summary>
        public RotatePanelEffect(RotatePanelEffect src)
            : base(src)
        {
            this.start = src.start;
            this.end = src.end;
        }

        /// <summary>
        /// Defaults to Mode.ONCE with an animation time of 1.0, and leaves both angles at zero.
        /// </summary>
        public RotatePanelEffect(GuiPanel activatorPanel, GuiPanel targetPanel)
            : this(activatorPanel, targetPanel, Mode.ONCE, 1.0f)
        { }

        public RotatePanelEffect(GuiPanel activatorPanel, GuiPanel targetPanel, Mode mode, float animationTime)
            : this(activatorPanel, targetPanel, mode, 0.0f, 0.0f, animationTime)
        { }

        public RotatePanelEffect(GuiPanel activatorPanel, GuiPanel targetPanel, Mode mode, float start, float end, float animationTime)
            : base(activatorPanel, targetPanel, mode, animationTime)
        {
            this.start = start;
            this.end = end;
        }

        public override GuiPanelEffect Clone()
        {
            return new RotatePanelEffect(this);
        }

        public override void ApplyEffect(float t)
        {
            // Lerp gives start + (end - start) * t. With start 0, end π and t 0.5, the panel sits
            // at π/2; a t outside 0 to 1 extrapolates past the ends.
            targetPanel.Rotation = MathHelper.Lerp(start, end, t);
        }

        public override string ToString()
        {
            // If either panel is missing, the name falls back to plain "Rotate".
            if (activatorPanel == null || targetPanel == null)
                return "Rotate";
            return "Rotate::" + activatorPanel.Name + "->" + targetPanel.Name;
        }

        protected override void SerialiseData(BinaryWriter bw)
        {
            bw.Write(start);
            bw.Write(end);
        }

        /// <summary>
        /// Reads must stay in the order SerialiseData writes them: start, then end.
        /// </summary>
        protected override void DeSerialise(BinaryReader br)
        {
            start = br.ReadSingle();
            end = br.ReadSingle();
        }
    }
}
