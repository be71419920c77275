// Stands in for XNA 3.1's SpriteFont. The font art is missing, so every glyph is a fixed-size cell:
// MeasureString gives the widest line's glyphs (plus Spacing between them) by the number of lines times
// LineSpacing.
using System;
using System.Text;

namespace Microsoft.Xna.Framework.Graphics
{
    public sealed class SpriteFont
    {
        internal const float GlyphWidth = 12f;

        internal SpriteFont()
        {
            LineSpacing = 24;
        }

        public int LineSpacing { get; set; }

        public float Spacing { get; set; }

        public Vector2 MeasureString(string text)
        {
            if (string.IsNullOrEmpty(text))
                return new Vector2(0f, 0f);
            string[] lines = text.Replace("\r", string.Empty).Split('\n');
            int longest = 0;
            foreach (string line in lines)
                longest = Math.Max(longest, line.Length);
            float width = longest * GlyphWidth + Math.Max(0, longest - 1) * Spacing;
            return new Vector2(width, lines.Length * LineSpacing);
        }

        public Vector2 MeasureString(StringBuilder text)
        {
            return MeasureString(text.ToString());
        }
    }
}
