// Stands in for XNA 3.1's screen, so that a person can read what the game shows: SpriteBatch.DrawString
// hands each text here in draw order, and after each Draw the game loop calls Present, which prints the
// frame's texts as one line, "screen: <text> | <text> | ...", when they differ from the last line printed.
// A frame with no text prints nothing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Xna.Framework.Graphics
{
    internal static class Screen
    {
        private const float Tolerance = 0.5f;

        private static readonly object sync = new object();
        private static readonly List<string> texts = new List<string>();
        private static List<string> printed = new List<string>();

        // The previous draw of this frame, to tell whether the next one carries on its text.
        private static SpriteFont lastFont;
        private static Vector2 lastPosition;
        private static float lastAdvance;
        private static float lastSpacing;

        // Labels draw piece by piece (one letter, or one coloured run, at a time); a draw in the same font
        // that starts where the previous one ended (one advance further, in any direction, as rotated text
        // does) is joined to it, so a word shows as one text.
        // Text that can't be seen (fully transparent, or drawn at zero scale) is not collected.
        internal static void Collect(SpriteFont font, string text, Vector2 position, Vector2 scale, Color color)
        {
            if (string.IsNullOrEmpty(text) || color.A == 0 || scale.X == 0f || scale.Y == 0f)
                return;
            lock (sync)
            {
                float dx = position.X - lastPosition.X;
                float dy = position.Y - lastPosition.Y;
                float distance = (float)Math.Sqrt(dx * dx + dy * dy);
                if (texts.Count > 0 && font != null && font == lastFont
                    && distance >= lastAdvance - Tolerance && distance <= lastAdvance + lastSpacing + Tolerance)
                    texts[texts.Count - 1] += text;
                else
                    texts.Add(text);

                float scaleX = Math.Abs(scale.X);
                lastFont = font;
                lastPosition = position;
                lastAdvance = font != null ? font.MeasureString(text).X * scaleX : 0f;
                lastSpacing = font != null ? font.Spacing * scaleX : 0f;
            }
        }

        internal static void Present()
        {
            List<string> frame = new List<string>();
            lock (sync)
            {
                foreach (string text in texts)
                {
                    string line = text.Replace("\r", string.Empty).Replace("\n", " / ").Trim();
                    if (line.Length > 0)
                        frame.Add(line);
                }
                texts.Clear();
                lastFont = null;
            }

            if (frame.Count == 0 || frame.SequenceEqual(printed))
                return;
            printed = frame;
            Console.WriteLine("screen: " + string.Join(" | ", frame));
        }
    }
}
