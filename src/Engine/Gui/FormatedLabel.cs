/*
 * Renders a label whose text carries inline markup for color, scale and line breaks. Setting Text
 * parses the markup into lines of styled entries and measures each entry with the font. From the
 * widest line and the line count it derives TextWidth, TextHeight, and the label's width and
 * height as fractions of its parent. Render walks the stored lines, centring or left-aligning each
 * one, draws every entry in its own color, then draws the child panels. Serialisation adds only
 * the alignment to the base label's data.
 */
using System.Collections.Generic;
using System.IO;
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Belvavio.Engine.Graphics;

namespace Belvavio.Engine.Gui
{
    public class FormatedLabel : Label
    {
        public override string Text { get
        {
            return text;
        }
            // Assigning null throws when Contains is called on it. Text with a raw newline is
            // rejected, so line breaks must be written as the $nl token.
            set
            {
                text = value;
                lines.Clear();
                if (text.Contains("\n"))
                    throw new Exception("Cannot use standard \\n end lines, use $nl instead");
                // Space, parentheses and colon are all separators, so none of them ever reach the
                // drawn text. For example, "$rgb(255:0:0) Hi $nl there" yields $rgb, 255, 0, 0, an
                // empty token, Hi, $nl and there; the empty token is skipped below.
                string[] textSplit = text.Split(' ', '(', ')', ':');
                TextLine line = new TextLine();
                for (int i = 0; i < textSplit.Length; i++)
                {
                    if (textSplit[i] == string.Empty)
                        continue;
                    if (textSplit[i] == "$scl") //Scale
                    {
                        // The scale argument is an integer in tenths, so "$scl 15" begins an entry
                        // at 1.5. A missing or non-numeric argument throws.
                        float scl = int.Parse(textSplit[++i]) / 10.0f;
                        line.BeginScale(scl);
                    }
                    else
                        if (textSplit[i] == "$rgb") //Color
                        {
                            // Each of the three following tokens must parse as 0 to 255, or
                            // byte.Parse throws. The ++i steps consume the arguments so the loop
                            // does not treat them as words.
                            byte r = byte.Parse(textSplit[++i]);
                            byte g = byte.Parse(textSplit[++i]);
                            byte b = byte.Parse(textSplit[++i]);
                            Color col = new Color(r, g, b);
                            line.BeginColor(col);
                        }
                        else if (textSplit[i] == "$nl") //New line
                        {
                            // Closes the current line and starts a fresh one, which falls back to
                            // white at scale 1 until the next style token.
                            lines.Add(line);
                            line = new TextLine();
                        }
                        else
                            line.Append(textSplit[i]);

                }
                // The last line is always added, so even empty text leaves one line and a
                // TextHeight of one LineSpacing.
                lines.Add(line);
                Vector2 maxSize = new Vector2();
                foreach (TextLine l in lines)
                {
                    Vector2 lineSize = Vector2.Zero;
                    for (int i = 0; i < l.Entries.Count; i++)
                    {
                        // TextEntry is a struct, so the copy taken from the list is changed and
                        // then written back. An entry opened by a style token with no words after
                        // it gets empty text here so it can be measured and drawn.
                        TextLine.TextEntry e = l.Entries[i];
                        if (e.Text == null)
                            e.Text = string.Empty;
                        Vector2 size = Font.MeasureString(e.Text);
                        lineSize.X += size.X;
                        lineSize.Y = Math.Max(lineSize.Y, size.Y);
                        e.Length = size.X;
                        l.Entries[i] = e;
                    }
                    maxSize.X = Math.Max(maxSize.X, lineSize.X);
                    maxSize.Y += Font.LineSpacing;
                    l.Length = lineSize.X;
                }

                TextWidth = (int)maxSize.X;
                TextHeight = (int)maxSize.Y;

                if (constrainProportions)
                {
                    //Change the sprites width so that it always stays the size it started out as in "pixels"
                    //This is to ensure that the aspect ratio is not stretched on resize.
                    width = ((float)TextWidth / GuiScreen.ScaleWidth);
                    height = (float)TextHeight / GuiScreen.ScaleHeight;
                }
                // Width and height become fractions of the parent's size in scaled pixels. For
                // example, a parent Width of 0.5, ScaleWidth of 1280 and TextWidth of 320 give pW
                // 640 and width 0.5. With no parent, pW is built from this label's own width, so
                // after the constrained branch width comes out as 1.
                float pW = (parent == null) ? width * GuiScreen.ScaleWidth : parent.Width * GuiScreen.ScaleWidth;
                width = TextWidth / pW;

                float pH = (parent == null) ? height * GuiScreen.ScaleHeight : parent.Height * GuiScreen.ScaleHeight;
                height = TextHeight / pH;

            } 
        }
        /// <summary>
        /// One line stored as a run of entries, each with its own text, color and scale. Color and
        /// Scale report the last entry's style, or white and 1 when the line is empty. A new entry
        /// therefore inherits whichever of the two is not being changed.
        /// </summary>
        class TextLine
        {
            public struct TextEntry
            {
                public string Text;
                public Color Color;
                public float Scale;
                public float Length;
                public TextEntry(Color color, float scale)
                {
                    this.Text = null;
                    this.Color = color;
                    this.Scale = scale;
                    this.Length = 0;
                }
                public TextEntry(Color color, float scale, string text)
                {
                    this.Text = text;
                    this.Color = color;
                    this.Scale = scale;
                    this.Length = 0;
                }
            }
            public List<TextEntry> Entries = new List<TextEntry>();
            public float Length;
            public Color Color
            {
                get
                {
                    if (Entries.Count > 0)
                        return Entries[Entries.Count - 1].Color;
                    else
                        return Color.White;
                }
            }
            public float Scale
            { 
                get 
                {
                    if (Entries.Count > 0)
                        return Entries[Entries.Count - 1].Scale;
                    else
                        return 1.0f;
                }
            }
            public TextLine()
            {

            }
            public void BeginColor(Color color)
            {
                Entries.Add(new TextEntry(color, Scale));
            }
            public void BeginScale(float scale)
            {
                Entries.Add(new TextEntry(Color, scale));
            }
            public void BeginColor(Color color, string text)
            {
                Entries.Add(new TextEntry(color, Scale, text));
            }
            public void BeginScale(float scale, string text)
            {
                Entries.Add(new TextEntry(Color, scale, text));
            }
            /// <summary>
            /// Words join the last entry with a space. An entry opened by a style token has null
            /// text: as the line's only entry it takes the word as is, otherwise the word gets a
            /// leading space to stay apart from the previous entry. The first word on an empty line
            /// opens a white entry.
            /// </summary>
            public void Append(string text)
            {
                if (Entries.Count == 0)
                    BeginColor(Color.White, text);
                else
                    if (Entries[Entries.Count - 1].Text == null)
                        if (Entries.Count == 1)
                            Entries[Entries.Count - 1] = new TextEntry(Color, Scale, text);
                        else
                            Entries[Entries.Count - 1] = new TextEntry(Color, Scale, " " + text);
                    else
                        Entries[Entries.Count - 1] = new TextEntry(Color, Scale, Entries[Entries.Count - 1].Text + " " + text);
            }
        }

        public enum TextAlignment
        {
            LEFT,
            CENTER
        }

        public TextAlignment AlignText { get { return textAlign; } set { textAlign = value; } }
        TextAlignment textAlign= TextAlignment.CENTER;
        List<TextLine> lines = new List<TextLine>();

        public FormatedLabel() : base("FormatedLabel")
        {

        }
        public FormatedLabel(string name, string font, GuiPanel parent)
            : base(name, font, parent)
        {
        }
        protected FormatedLabel(FormatedLabel src, bool cloneChildren)
            : base(src, cloneChildren)
        {
            this.textAlign = src.textAlign;
        }

        /// <summary>
        /// Works in pixels. Origin and translation are scaled from normalised values by the text
        /// size and the window size. The decomposed scale is multiplied by the ratio of the target
        /// pixel size to the measured text size.
        /// </summary>
        public override void Render(SpriteBatch sb)
        {
            imageOrigin.X = origin.X * TextWidth;
            imageOrigin.Y = origin.Y * TextHeight;

            Vector3 scale = new Vector3();
            Vector3 trans = new Vector3();
            Quaternion rot = new Quaternion();

            transform.Decompose(out scale, out rot, out trans);

            trans.X *= RenderWindow.Width;
            trans.Y *= RenderWindow.Height;
            float myWidth = RenderWindow.Width * DerivedWidth;
            float myHeight = RenderWindow.Height * DerivedHeight;

            // Here the size is recomputed from the text's measured pixels relative to the parent,
            // so parent must be set. Both axes use the same factor, window height over
            // ScaleHeight, so the text grows with window height and keeps its aspect ratio.
            if (constrainProportions)
            {
                float adjust = 1.0f;
                adjust = RenderWindow.Height / (float)GuiScreen.ScaleHeight;

                width = (this.TextWidth / (RenderWindow.Width * parent.DerivedWidth)) * adjust;
                height = (this.TextHeight / (RenderWindow.Height * parent.DerivedHeight)) * adjust;
                
                myWidth = RenderWindow.Width * parent.DerivedWidth * width;
                myHeight = RenderWindow.Height * parent.DerivedHeight * height;
            }

            scale.X *= myWidth / TextWidth;
            scale.Y *= myHeight / TextHeight;

            if (Font != null && !string.IsNullOrEmpty(text))
            {
                Vector2 pos = Vector2.Zero;
                Matrix m = Matrix.CreateFromQuaternion(rot) * Matrix.CreateTranslation(trans);

                for (int l = 0; l < lines.Count; l++)
                {
                    // Centring offsets each line by half the gap between the widest line and this
                    // one, in scaled pixels.
                    if (textAlign == TextAlignment.CENTER)
                        pos.X = (TextWidth - lines[l].Length) * 0.5f * scale.X;
                    else
                        pos.X = 0.0f;
                    // Each entry's height is set to this same value, so every line advances pos.Y
                    // by LineSpacing times scale.Y.
                    float best = Font.LineSpacing * scale.Y;
                    for (int e = 0; e < lines[l].Entries.Count; e++)
                    {
                        string str = lines[l].Entries[e].Text;
                        // pos is local to the label; the rotation and translation taken from the
                        // transform place it on screen.
                        Vector2 pos2 = Vector2.Transform(pos, m);
                        sb.DrawString(Font, str, pos2, lines[l].Entries[e].Color, DerivedRotation, imageOrigin, new Vector2(scale.X, scale.Y), spriteEffect, depth);
                        Vector2 size = Font.MeasureString(str);

                        size.Y = Font.LineSpacing;
                        size.X *= scale.X;
                        size.Y *= scale.Y;

                        pos.X += size.X;
                        best = Math.Max(best, size.Y);
                    }
                    pos.Y += best;
                }
            }

            lock (children)
            {
                foreach (GuiPanel child in children.Values)
                {
                    child.Render(sb);
                }
            }
        }

        public override string ToString()
        {
            return "FormatedLabel::" + name;
        }
        protected override void Serialise(BinaryWriter bw)
        {
            base.Serialise(bw);
            bw.Write((int)textAlign);
        }
        /// <summary>
        /// Reads in the same order Serialise writes: the base data first, then the alignment as an
        /// int.
        /// </summary>
        protected override void DeSerialise(BinaryReader br)
        {
            base.DeSerialise(br);
            textAlign = (TextAlignment)br.ReadInt32();
        }

        public override GuiPanel Clone(bool cloneChildren)
        {
            return new FormatedLabel(this, cloneChildren);
        }
    }
}
