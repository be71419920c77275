/*
 * Animates a ColoredPanel's image colour between two RGBA values as a GUI panel effect.
 * ApplyEffect maps a value t linearly from the start colour to the end colour with Vector4.Lerp.
 * The copy constructor backs Clone, and SerialiseData and DeSerialise write and read the two
 * colours in the same order.
 */
using System.IO;
using Microsoft.Xna.Framework;

using Belvavio.Engine;
using Belvavio.Engine.Core;
using Belvavio.Engine.Gui;
using Belvavio.Engine.Util;

namespace Belvavio.Engine.Gui
{
    public class ColorEffect : GuiPanelEffect
    {
        private Vector4 start;
        private Vector4 end;

        public Vector4 StartColor
        {
            get { return start; }
            set { start = value; }
        }

        public Vector4 EndColor
        {
            get { return end; }
            set { end = value; }
        }

        public ColorEffect()
        {
        }

        public ColorEffect(ColorEffect src)
            : base(src)
        {
            this.start = src.start;
            this.end = src.end;
        }

        /// <summary>
        /// Defaults to ONCE mode over an animation time of 1.0, with both colours set to opaque
        /// white (Vector4.One), so the panel shows no colour change until StartColor or EndColor is
        /// set.
        /// </summary>
        public ColorEffect(GuiPanel activatorPanel, ColoredPanel targetPanel)
            : this(activatorPanel, targetPanel, GuiPanelEffect.Mode.ONCE, 1.0f)
        {
        }

        public ColorEffect(GuiPanel activatorPanel, ColoredPanel targetPanel, GuiPanelEffect.Mode mode, float animationTime)
            : this(activatorPanel, targetPanel, mode, Vector4.One, Vector4.One, animationTime)
        {
        }

        public ColorEffect(GuiPanel activatorPanel, ColoredPanel targetPanel, GuiPanelEffect.Mode mode, Vector4 start, Vector4 end, float animationTime)
            : base(activatorPanel, targetPanel, mode, animationTime)
        {
            this.start = start;
            this.end = end;
        }

        public override void ApplyEffect(float t)
        {
            ColoredPanel panel = (targetPanel as ColoredPanel);
            // t = 0 gives start and t = 1 gives end; with start (1,0,0,1), end (0,0,1,1) and t =
            // 0.5 the colour is (0.5,0,0.5,1). Lerp does not clamp, so a t outside 0–1
            // extrapolates.
            panel.ImageColor = Vector4.Lerp(start, end, t);
        }

        public override string ToString()
        {
            if (activatorPanel == null || targetPanel == null) return "ColorEffect";

            return "ColorEffect::" + activatorPanel.Name + "->" + targetPanel.Name;
        }

        protected override void SerialiseData(BinaryWriter bw)
        {
            // The order here, start then end, must match DeSerialise or the two colours come back
            // swapped.
            VectorWriter.Write4(bw, ref start);
            VectorWriter.Write4(bw, ref end);
        }

        protected override void DeSerialise(BinaryReader br)
        {
            VectorReader.Read4(br, ref start);
            VectorReader.Read4(br, ref end);
        }

        public override GuiPanelEffect Clone()
        {
            return new ColorEffect(this);
        }
    }
}
