/*
 * Shows label text in a rainbow gradient that scrolls over time, drawing each character separately
 * in a colour blended from a fixed palette. Setting Text splits it into lines, measures them and
 * sizes the label; Update advances a time counter; Render scales the glyphs from the panel
 * transform and picks each character's colour from that counter and its place in the text. A
 * static table of one-character strings spares allocating a string per character per frame.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.IO;
using Belvavio.Engine.Core;
using Belvavio.Engine.Graphics;

namespace Belvavio.Engine.Gui
{
	/// <summary>
	/// Represents a label that may be displayed on-screen in one of many ways
	/// </summary>
	public class ColorLabel : Label
	{
		public enum TextAlignment
		{
			LEFT,
			CENTER,
		}
		private TextAlignment textAlign = TextAlignment.CENTER;
		public TextAlignment AlignText { get { return textAlign; } set { textAlign = value; } }

		public override string Text
		{
			get { return text; }
			set
			{
				text = value;
				lines.Clear();

				// Line breaks must be written as the token $nl; a literal newline throws after
				// text has changed and lines were cleared.
				if (text.Contains("\n"))
				{
					throw new Exception("Cannot use standard \\n end lines, use $nl instead");
				}
				// Separators are dropped and runs of them leave empty pieces, so "Score: (10)"
				// becomes the line "Score 10".
				string[] words = text.Split(new char[] { '(', ')', ':', ' ' });
				
				string currentLine = string.Empty;
				for (int i = 0; i < words.Length; i++)
				{
					if (words[i] == string.Empty)
					{
						continue;
					}
					if (words[i] == "$nl")
					{
						lines.Add(currentLine);
						currentLine = string.Empty;
						continue;
					}
					if (currentLine != string.Empty)
					{
						currentLine += " ";
					}
					currentLine += words[i];
				}
				lines.Add(currentLine);

				// characterCount includes the inserted spaces, matching what Render draws, and
				// each line adds LineSpacing to the height.
				characterCount = 0;
				Vector2 textMeasure = new Vector2(0);
				foreach (string line in lines)
				{
					Vector2 lineSize = Font.MeasureString(line);

					textMeasure.X = Math.Max(textMeasure.X, lineSize.X);
					textMeasure.Y += Font.LineSpacing;
					characterCount += line.Length;
				}
				length = textMeasure.X;
				TextWidth = (int)textMeasure.X;
				TextHeight = (int)textMeasure.Y;

				if (constrainProportions)
				{
					width = (float)TextWidth / (float)GuiScreen.ScaleWidth;
					height = (float)TextHeight / (float)GuiScreen.ScaleHeight;
				}
				{ 
					float x = (this.parent == null) ? this.width * (float)GuiScreen.ScaleWidth : this.parent.Width * (float)GuiScreen.ScaleWidth;
					this.width = (float)TextWidth / x;
					float y = (this.parent == null) ? this.height * (float)GuiScreen.ScaleHeight : this.parent.Height * (float)GuiScreen.ScaleHeight;
					this.height = (float)TextHeight / y;
				}
			}
		}

		private List<string> lines = new List<string>();
		private List<Color> colors = new List<Color>();
		private float length;
		private int characterCount;
		private float accumulatedTime;
		private static Dictionary<char, string> charToString = new Dictionary<char, string>();

		public ColorLabel()
			: base("ColorLabel")
		{
			InitializeColors();
			// The table is static and shared, so only the first constructor to run fills it.
			if (charToString.Count == 0) InitializeStringDictionary();
		}

		public ColorLabel(string name, string font, GuiPanel parent)
			: base(name, font, parent)
		{
			InitializeColors();
			if (charToString.Count == 0) InitializeStringDictionary();
		}

		protected ColorLabel(ColorLabel src, bool cloneChildren)
			: base(src, cloneChildren)
		{
			this.textAlign = src.textAlign;
			InitializeColors();
			if (charToString.Count == 0) InitializeStringDictionary();
		}

		private void InitializeStringDictionary()
		{
			// Fills only chars 0..254; any other character is converted directly at the lookup
			// in Render.
			for (byte i = 0; i < 255; i++)
			{
				char converted = (char)i;

				charToString.Add(converted, converted.ToString());
			}
		}

		private void InitializeColors()
		{
			colors.Add(Color.Blue);
			colors.Add(Color.Green);
			colors.Add(Color.Yellow);
			colors.Add(Color.Orange);
			colors.Add(Color.Red);
			colors.Add(Color.Pink);
			colors.Add(Color.Purple);
		}

		/// <summary>
		/// Updates this GuiPanel and all its children
		/// </summary>
		public override void Update(float dt)
		{
			accumulatedTime += dt;
			
			base.Update(dt);
		}

		/// <summary>
		/// Renders this GuiPanel and all its children
		/// </summary>
		public override void Render(SpriteBatch sb)
		{
			// origin is a fraction of the text size, turned into the pixel origin the glyphs
			// rotate and scale around.
			this.imageOrigin.X = this.origin.X * TextWidth;
			this.imageOrigin.Y = this.origin.Y * TextHeight;

			Vector3 scale, translation;
			Quaternion rotation;
			transform.Decompose(out scale, out rotation, out translation);

			translation.X *= (float)RenderWindow.Width;
			translation.Y *= (float)RenderWindow.Height;

			float fwidth = (float)RenderWindow.Width * this.DerivedWidth;
			float fheight = (float)RenderWindow.Height * this.DerivedHeight;

			if (constrainProportions)
			{
				// Convert textLength (in pixels) to screen width for scaling purposes.
				float yRatio = 1f;
				// Both axes use the window height over GuiScreen.ScaleHeight, so they grow by the
				// same factor; this branch reads parent, so it needs one.
				yRatio = (float)RenderWindow.Height / (float)GuiScreen.ScaleHeight;

				this.width = (this.TextWidth / ((float)RenderWindow.Width * parent.DerivedWidth)) * yRatio; // Note we use DerivedWidth and parent's Derived Width
				this.height = (this.TextHeight / ((float)RenderWindow.Height * parent.DerivedHeight)) * yRatio;

				fwidth = (float)RenderWindow.Width * parent.DerivedWidth * width;
				fheight = (float)RenderWindow.Height * parent.DerivedHeight * height;
			}

			// Glyphs stretch so the text fills the panel: TextWidth 200 in a 400-pixel panel
			// doubles scale.X.
			scale.X = scale.X * (fwidth / TextWidth);
			scale.Y = scale.Y * (fheight / TextHeight);

			// characterCount above zero also keeps the colour phase below from dividing by zero.
			if (Font != null && !string.IsNullOrEmpty(Text) && characterCount > 0)
			{
				Vector2 currentPixel = Vector2.Zero;
				int characterIndex = 0;
				Matrix translationMatrix = Matrix.CreateFromQuaternion(rotation) * Matrix.CreateTranslation(translation);

				for (int line = 0; line < lines.Count; line++)
				{
					switch (textAlign)
					{
						case TextAlignment.CENTER:
							// Centring is against the widest line, so a shorter line shifts right
							// by half of what it lacks, in scaled pixels.
							currentPixel.X = (length - Font.MeasureString(lines[line]).X) * 0.5f * scale.X; //Add the offset to the line
							break;
						case TextAlignment.LEFT:
						default:
							currentPixel.X = 0;
							break;
					}

					float lineHeight = Font.LineSpacing * scale.Y;

					char[] characterArray = lines[line].ToCharArray();

					foreach (char character in characterArray)
					{
						this.accumulatedTime %= 1.0f;

						// Phase in [0,1) mixes elapsed time with the character's place in the
						// whole text, so the gradient spans the text once and scrolls a full cycle
						// per 1.0 of accumulated time.
						float delta = ((this.accumulatedTime + (float)(characterIndex) / (float)(characterCount)) % 1.0F);
						// Seven colours give six segments: delta 0.9 maps to 5.4, so Pink blends
						// toward Purple by 0.4.
						int firstColor = (int)(delta * (colors.Count - 1));
						int secondColor = ((int)(delta * (colors.Count - 1)) + 1);
						if (secondColor >= colors.Count) secondColor = 0;
						float subDelta = delta * (colors.Count - 1);
						subDelta -= (int)subDelta;

						Color c1 = colors[firstColor];
						Color c2 = colors[secondColor];
						
						Color c = new Color(Vector3.Lerp(c1.ToVector3(), c2.ToVector3(), subDelta));

						string currentLetter;
						// Characters outside the table get a new string on each draw.
						if (!charToString.TryGetValue(character, out currentLetter)) currentLetter = character.ToString();
						
						Vector2 characterLocation = Vector2.Transform(currentPixel, translationMatrix);

						sb.DrawString(Font, currentLetter, characterLocation, c, DerivedRotation,
								imageOrigin, new Vector2(scale.X, scale.Y),
								spriteEffect, depth);

						characterIndex++;

						// The advance is glyph width plus the font's extra spacing, scaled.
						Vector2 textDimensions = Font.MeasureString(currentLetter);
						textDimensions.Y = Font.LineSpacing;
						textDimensions.X += Font.Spacing;
						textDimensions.X = (textDimensions.X * scale.X);
						textDimensions.Y = (textDimensions.Y * scale.Y);
						currentPixel.X += textDimensions.X;
						lineHeight = Math.Max(lineHeight, textDimensions.Y);

					}
					currentPixel.Y += lineHeight; // Add the offset to the next line
				}
			}
			lock (children)
			{
				foreach (GuiPanel element in children.Values)
				{
					element.Render(sb);
				}
			}
		}

		public override string ToString()
		{
			return "ColorLabel::" + name;
		}

		protected override void Serialise(BinaryWriter bw)
		{
			base.Serialise(bw);
			// textAlign follows the base data as an int, and DeSerialise reads it back at the same
			// point.
			bw.Write((int)textAlign);
		}

		protected override void DeSerialise(BinaryReader br)
		{
			base.DeSerialise(br);
			this.textAlign = (TextAlignment)br.ReadInt32();
		}

		public override GuiPanel Clone(bool cloneChildren)
		{
			return new ColorLabel(this, cloneChildren);
		}
	}
}
