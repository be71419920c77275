/*
 * A GUI panel that draws one string with a SpriteFont and sizes itself from the measured text.
 * Setting FontAsset loads the font and setting Text stores the string, and each re-measures the
 * text once both a font and text are present. Render measures again every frame, computes the
 * on-screen position, scale and origin, and draws the string followed by its enabled children.
 * Constructors set the font before the text so the first measurement has a font. Serialisation
 * stores the font path, flags and sprite effect, then the base panel data, then the text last.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.IO;
using Belvavio.Engine.Graphics;

namespace Belvavio.Engine.Gui {
    /// <summary>
    /// A <see cref="GuiPanel"/> that contains text.
    /// </summary>
    /// <seealso cref="Belvavio.Engine.Gui.ColoredPanel" />
    public class Label : ColoredPanel {

        private const string guiPath = @"Gui/";
        private const string fontPath = @"../../Fonts/";

        private int textWidth;

        /// <summary>
        /// The text width
        /// </summary>
        public int TextWidth {
            get { return textWidth; }
            protected set { textWidth = value; }
        }

        protected int textHeight;
        /// <summary>
        /// The text height
        /// </summary>
        public int TextHeight {
            get { return textHeight; }
            protected set { textHeight = value; }
        }

        private SpriteFont font;

        /// <summary>
        /// The font
        /// </summary>
        public SpriteFont Font {
            get { return font; }
        }

        private string fontAsset;

        /// <summary>
        /// The font asset
        /// </summary>
        public string FontAsset {
            get { return fontAsset; }
            set {
                // Only the bare file name is kept, and the font is always loaded from the Gui
                // fonts folder. So the Gui/ prefix added by the three-argument constructor does
                // not change which file is loaded.
                string fontName = Path.GetFileNameWithoutExtension(value);

                SpriteFont newFont = ContentLoader.Instance.LoadFont("Gui\\" + fontPath + fontName, "Gui");
                // A failed load leaves the previous font and asset path in place.
                if (newFont != null) {
                    font = newFont;
                    fontAsset = "Gui\\" + fontPath + fontName;
                    if (!string.IsNullOrEmpty(text)) {
                        RecalculateTextWidth();
                    }
                }
            }
        }

        /// <summary>
        /// The image origin
        /// </summary>
        protected Vector2 imageOrigin;
        /// <summary>
        /// The sprite effect
        /// </summary>
        protected SpriteEffects spriteEffect = SpriteEffects.None;

        public SpriteEffects SpriteEffect {
            get { return spriteEffect; }
            set { spriteEffect = value; }
        }

        /// <summary>
        /// True if should maintain same aspect ratio as the text. True by default.
        /// </summary>
        protected bool constrainProportions = true;

        public bool ConstrainProportions {
            get { return constrainProportions; }
            set { constrainProportions = value; }
        }

        protected string text = string.Empty;

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        /// <value>
        /// The text.
        /// </value>
        public virtual string Text {
            get { return text; }
            set {
                text = value;
                if (font != null) {
                    RecalculateTextWidth();
                }
            }
        }


        public Label()
            : base("Label") {
            FontAsset = "GUI_font";
            Text = "TEXT";
        }

        public Label(string name)
            : base(name) {
            FontAsset = "GUI_font";
            Text = "TEXT";
        }


        public Label(string name, string font, GuiPanel parent)
            : base(name, parent) {
            FontAsset = guiPath + font;
            Text = "TEXT";
        }

        /// <summary>
        /// FontAsset is set before Text so that the Text setter measures with the copied font.
        /// </summary>
        protected Label(Label src, bool cloneChildren)
            : base(src, cloneChildren) {
            FontAsset = src.fontAsset;
            Text = src.text;
            this.color = src.color;
                    
            this.constrainProportions = src.constrainProportions;
            this.imageOrigin = src.imageOrigin;
            this.spriteEffect = src.spriteEffect;
        }

        /// <summary>
        /// Measures the text in pixels, then stores width and height as fractions of the parent's
        /// pixel size. That size is the parent's derived size times GuiScreen's scale, or this
        /// panel's own derived size when there is no parent. With TextWidth 200, parent
        /// DerivedWidth 0.5 and ScaleWidth 1280, the parent spans 640 pixels, so width becomes
        /// 0.3125.
        /// </summary>
        private void RecalculateTextWidth() {
            Vector2 strSize = font.MeasureString(text);

            this.TextWidth = (int)strSize.X;
            this.TextHeight = (int)strSize.Y;

            if (constrainProportions) {
                width = (float)TextWidth / (float)GuiScreen.ScaleWidth;
                height = (float)TextHeight / (float)GuiScreen.ScaleHeight;
            }

            float pWidth = (parent == null) ? DerivedWidth * GuiScreen.ScaleWidth : parent.DerivedWidth * GuiScreen.ScaleWidth;
            width = TextWidth / pWidth;
            float pHeight = (parent == null) ? DerivedHeight * GuiScreen.ScaleHeight : parent.DerivedHeight * GuiScreen.ScaleHeight;
            height = TextHeight / pHeight;
        }

        public override void Render(SpriteBatch sb) {
            // Measuring every frame picks up text, font or parent size changes made since the last
            // frame.
            RecalculateTextWidth();
            // Origin is a fraction of the text size, converted to pixels for DrawString. For
            // example, origin 0.5 on 200-pixel-wide text gives 100.
            imageOrigin.X = origin.X * TextWidth;
            imageOrigin.Y = origin.Y * TextHeight;

            Vector3 pos = new Vector3();
            Vector3 translation = new Vector3();
            Quaternion rot = new Quaternion();

            // Matrix.Decompose's first output is the scale, so pos holds the scale. translation
            // holds the normalised position, which is converted to pixels next.
            transform.Decompose(out pos, out rot, out translation);

            translation.X *= RenderWindow.Width;
            translation.Y *= RenderWindow.Height;

            float rw = RenderWindow.Width * DerivedWidth;
            float rh = RenderWindow.Height * DerivedHeight;

            // With proportions kept, size follows the window height relative to
            // GuiScreen.ScaleHeight. At height 720 and ScaleHeight 1080 the factor is about 0.667,
            // shrinking the text by a third. This branch reads parent, so it needs a parented
            // label.
            if (constrainProportions) {
                float scale_factor = (float)RenderWindow.Height / (float)GuiScreen.ScaleHeight;
                width = (TextWidth / (RenderWindow.Width * parent.DerivedWidth)) * scale_factor;
                height = (TextHeight / (RenderWindow.Height * parent.DerivedHeight)) * scale_factor;
                rw = RenderWindow.Width * parent.DerivedWidth * width;
                rh = RenderWindow.Height * parent.DerivedHeight * height;
            }

            // Turns the transform's scale into a DrawString scale, using the ratio of target pixel
            // size to measured text size.
            pos.X *= (rw / TextWidth);
            pos.Y *= (rh / TextHeight);

            Vector2 temp = new Vector2(0f, 0f);

            // Transforming the zero vector by the transform, with its translation replaced by
            // pixels, yields exactly that pixel translation as the draw position.
            Matrix temp_trans = transform;
            temp_trans.Translation = translation;
            Vector2 pos2d = Vector2.Transform(temp, temp_trans);

            if (font != null && !string.IsNullOrEmpty(text)) {
                sb.DrawString(font, text, pos2d, color, DerivedRotation, imageOrigin, new Vector2(pos.X, pos.Y), spriteEffect, depth);
            }

            // Children are drawn after the text, only if enabled, while the lock on the children
            // collection is held.
            lock (children) {
                foreach (GuiPanel c in children.Values) {
                    if (c.Enabled) {
                        c.Render(sb);
                    }
                }
            }
        }

        public override void Update(float dt) {
            base.Update(dt);
        }

        public override string ToString() {
            return "Label::" + name;
        }

        /// <summary>
        /// DeSerialise reads these fields in the same order. The text comes last so that, on load,
        /// the Text setter measures it with the font already restored.
        /// </summary>
        protected override void Serialise(BinaryWriter bw) {
            bw.Write(fontAsset);
            bw.Write(constrainProportions);
            bw.Write((int)spriteEffect);
            base.Serialise(bw);
            bw.Write(text);
        }

        protected override void DeSerialise(BinaryReader br) {
            this.FontAsset = br.ReadString();
            this.constrainProportions = br.ReadBoolean();
            this.spriteEffect = (SpriteEffects)br.ReadInt32();
            base.DeSerialise(br);
            this.Text = br.ReadString();
        }

        public override GuiPanel Clone(bool cloneChildren) {
            return new Label(this, cloneChildren);
        }

    }
}
