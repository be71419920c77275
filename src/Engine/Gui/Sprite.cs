/*
 * A GUI panel that draws a region of a texture. It is sized either by its own derived size or,
 * with ConstrainProportions, by the region's pixel size scaled to the window. Image and the asset
 * constructor load the texture from under Gui/ and set the region's width and height to the
 * texture's. When HideOutsideParent is on, Render crops the region against the parent and then
 * each further ancestor before drawing, then hands off to the base panel's Render. Serialise and
 * DeSerialise store the asset path, region, flags and sprite effect ahead of the base panel data.
 */
using System;
using Belvavio.Engine.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;

namespace Belvavio.Engine.Gui {
    /// <summary>
    /// A <see cref="GuiPanel"/> that contains a texture/sprite.
    /// </summary>
    /// <seealso cref="Belvavio.Engine.Gui.ColoredPanel" />
    public class Sprite : ColoredPanel {

        private const string guiPath = @"Gui/";

        /// <summary>
        /// Gets or sets the  texture.
        /// </summary>
        /// <value>
        /// The  texture.
        /// </value>
        public Texture2D Texture {
            get { return texture; }
            set { texture = value; }
        }

        private bool hideOutsideParent = false;

        public bool HideOutsideParent {
            get { return hideOutsideParent; }
            set { hideOutsideParent = value; }
        }

        /// <summary>
        /// The texture
        /// </summary>
        protected Texture2D texture;
        /// <summary>
        /// The texture asset
        /// </summary>
        protected string textureAsset;
        /// <summary>
        /// The rectangle
        /// </summary>
        protected Rectangle rectangle;
        /// <summary>
        /// The image origin
        /// </summary>
        protected Vector2 imageOrigin;
        /// <summary>
        /// The sprite effect
        /// </summary>
        protected SpriteEffects spriteEffect = SpriteEffects.None;

        /// <summary>
        /// True if should maintain same aspect ratio as <see cref="Texture"/>. True by default.
        /// </summary>
        protected bool constrainProportions = true;

        public string Image {
            get {
                return textureAsset;
            }
            set {
                // The value is prefixed with Gui/. A failed load leaves texture, asset and region
                // unchanged. Only the region's width and height are reset, so a previously set
                // ImagePosition is kept.
                Texture2D image = ContentLoader.Instance.LoadTexture(guiPath + value, "Gui");
                if (image != null) {
                    texture = image;
                    textureAsset = guiPath + value;
                    this.ImageWidth = texture.Width;
                    this.ImageHeight = texture.Height;
                }
            }
        }

        public Rectangle ImageRect {
            set {
                rectangle = value;
            }
        }

        public Vector2 ImagePosition {
            get {
                return new Vector2(rectangle.X, rectangle.Y);
            }
            set {
                rectangle.X = (int)value.X;
                rectangle.Y = (int)value.Y;
            }
        }

        public int ImageWidth {
            get { return rectangle.Width; }
            set { rectangle.Width = value; }
        }

        public int ImageHeight {
            get { return rectangle.Height; }
            set { rectangle.Height = value; }
        }

        public SpriteEffects SpriteEffect {
            get { return spriteEffect; }
            set { spriteEffect = value; }
        }

        public bool ConstrainProportions {
            get { return constrainProportions; }
            set { constrainProportions = value; }
        }

        protected bool proportionsWidth = false;

        public bool ProportionsWidth {
            get { return proportionsWidth; }
            set { proportionsWidth = value; }
        }

        /// <summary>
        /// When ConstrainProportions is also on, Render uses scale factor 1 instead of following
        /// the window size, so the sprite keeps its region's pixel size times the transform scale.
        /// </summary>
        protected bool lockedSize = false;

        public bool LockedSize {
            get { return lockedSize; }
            set { lockedSize = value; }
        }
        /// <summary>
        /// Size is stored relative to the parent's pixel size. A 256-pixel-wide texture under a
        /// parent with DerivedWidth 0.5 in a 1280-wide window gives width 256 / 640 = 0.4. The
        /// parent and the loaded texture are both dereferenced here, so neither can be null.
        /// </summary>
        public Sprite(string name, string textureAsset, GuiPanel parent)
            : base(name, parent) {
            this.textureAsset = Sprite.guiPath + textureAsset;
            this.texture = ContentLoader.Instance.LoadTexture(this.textureAsset, "Gui");
            this.rectangle = new Rectangle(0, 0, texture.Width, texture.Height);
            this.width = (float)texture.Width / (float)(RenderWindow.Width * parent.DerivedWidth);
            this.height = (float)texture.Height / (float)(RenderWindow.Height * parent.DerivedHeight);
        }

        /// <summary>
        /// Assigning texture shares the source's texture object rather than loading it again.
        /// </summary>
        public Sprite(Sprite src, bool cloneChildren)
            : base(src, cloneChildren) {
            this.texture = src.texture;
            this.textureAsset = src.textureAsset;
            this.rectangle = src.rectangle;
            this.imageOrigin = src.imageOrigin;
            this.spriteEffect = src.spriteEffect;
            this.constrainProportions = src.constrainProportions;
            this.lockedSize = src.lockedSize;
            this.hideOutsideParent = src.hideOutsideParent;
        }

        public Sprite()
            : base("Image") {
        }

        public Sprite(string name)
            : base(name) {
        }

        public override void Render(SpriteBatch sb) {
            // Without a texture nothing is drawn, and base.Render at the end is skipped as well.
            if (texture == null) {
                return;
            }

            // Origin is a fraction of the region size, converted to texture pixels for the draw
            // call.
            imageOrigin.X = origin.X * rectangle.Width;
            imageOrigin.Y = origin.Y * rectangle.Height;

            Vector3 pos = new Vector3();
            Vector3 translation = new Vector3();
            Quaternion rot = new Quaternion();

            // The first Decompose output is the scale, so pos carries scale rather than position.
            // translation is normalised and is converted to pixels next.
            transform.Decompose(out pos, out rot, out translation);

            translation.X *= RenderWindow.Width;
            translation.Y *= RenderWindow.Height;

            float rw = RenderWindow.Width * DerivedWidth;
            float rh = RenderWindow.Height * DerivedHeight;


            // With proportions kept and the size unlocked, the factor is the smaller of the two
            // window-to-GUI-scale ratios, so the sprite fits both axes. A 1920x720 window with
            // scale 1920x1080 gives min(1.0, 0.667) = 0.667. Width and height are then rewritten
            // relative to the parent, so this branch needs a parent.
            if (constrainProportions) {
                float scale_factor = 1.0f;
                if (!lockedSize) {
                    float aspect_ws = (float)RenderWindow.Width / (float)GuiScreen.ScaleWidth;
                    float aspect_hs = (float)RenderWindow.Height / (float)GuiScreen.ScaleHeight;
                    scale_factor = Math.Min(aspect_ws, aspect_hs);
                }
                width = (rectangle.Width / (RenderWindow.Width * parent.DerivedWidth) * scale_factor);
                height = (rectangle.Height / (RenderWindow.Height * parent.DerivedHeight) * scale_factor);
                rw = RenderWindow.Width * parent.DerivedWidth * width;
                rh = RenderWindow.Height * parent.DerivedHeight * height;
            }

            // Converts the transform's scale into the SpriteBatch scale as target pixel size over
            // region size. For example, rw 128 for a 256-pixel-wide region gives 0.5.
            pos.X *= (rw / rectangle.Width);
            pos.Y *= (rh / rectangle.Height);

            // discard anything outside the parent

            Rectangle r = rectangle;
            // Cropping is applied against the direct parent first and then against each ancestor
            // in turn, so the result is clipped by every container. The draw position in
            // translation may move each time the left or top edge is cut.
            if (hideOutsideParent) {
                r = GetCutRectangle(rectangle, parent, ref translation);
                for (GuiPanel p = parent.Parent; p != null; p = p.Parent) {
                    r = GetCutRectangle(r, p, ref translation);
                }
            }

            // r is the possibly cropped region and translation the possibly moved position. Origin
            // and scale still come from the uncropped region.
            sb.Draw(texture, new Vector2(translation.X, translation.Y),
                r, color, DerivedRotation, imageOrigin, new Vector2(pos.X, pos.Y), spriteEffect, depth);
            base.Render(sb);
        }

        /// <summary>
        /// Crops rect against one container's bounds. Both top-left corners are found in pixels as
        /// normalised translation minus derived size times origin. test_pos is how far the
        /// container's corner lies right of or below the sprite's, so a positive value means the
        /// sprite overhangs the left or top edge. Screen pixels become texture pixels through the
        /// region size over the sprite's on-screen size.
        /// </summary>
        private Rectangle GetCutRectangle(Rectangle rect, GuiPanel parent, ref Vector3 p) {
            Matrix parent_abs = parent.Transform;

            Vector2 abs_pos = new Vector2((parent_abs.Translation.X - parent.DerivedWidth * parent.Origin.X) * RenderWindow.Width,
                (parent.Transform.Translation.Y - parent.DerivedHeight * parent.Origin.Y) * RenderWindow.Height);
            Vector2 childabs_pos = new Vector2((this.transform.Translation.X - this.DerivedWidth * this.origin.X) * RenderWindow.Width,
                (this.transform.Translation.Y - this.DerivedHeight * this.origin.Y) * RenderWindow.Height);
            Vector2 test_pos = abs_pos - childabs_pos;

            // max_width is how far right the sprite can sit inside the container before it
            // overhangs the right edge. A test_pos.X below -max_width means it does.
            float max_width = (parent.DerivedWidth - this.DerivedWidth) * RenderWindow.Width;
            float max_height = (parent.DerivedHeight - this.DerivedHeight) * RenderWindow.Height;

            // Left overhang: skip that many texture pixels, narrow the region, and move the draw
            // point so the cropped image starts at the container's left edge plus the origin
            // offset. Example: a container at x 100 and a sprite at x 80, 100 pixels wide with a
            // 50-texel region, give test_pos.X 20 and pxwidth 20 * 0.5 = 10. The region then
            // starts 10 texels later and is 40 wide.
            if (test_pos.X > 0) {
                float pxwidth = test_pos.X * (rect.Width / (DerivedWidth * RenderWindow.Width));
                rect.X = rect.X + (int)pxwidth;
                rect.Width = rect.Width - (int)pxwidth;
                p.X = abs_pos.X + DerivedWidth * RenderWindow.Width * this.origin.X;
            } else if (test_pos.X < -max_width) {
                float pxwidth = (test_pos.X + max_width) * (rect.Width / (DerivedWidth * RenderWindow.Width));
                rect.Width = rect.Width + (int)pxwidth;
            }


            // The same cropping along the vertical axis, against the top and bottom edges.
            if (test_pos.Y > 0) {
                float pxheight = test_pos.Y * (rect.Height / (DerivedHeight * RenderWindow.Height));
                rect.Y = rect.Y + (int)pxheight;
                rect.Height = rect.Height - (int)pxheight;
                p.Y = abs_pos.Y + DerivedHeight * RenderWindow.Height * this.origin.Y;
            } else if (test_pos.Y < -max_height) {
                float pxheight = (test_pos.Y + max_height) * (rect.Height / (DerivedHeight * RenderWindow.Height));
                rect.Height = rect.Height + (int)pxheight;
            }

            return rect;
        }

        public override string ToString() {
            return "Image::" + name;
        }

        /// <summary>
        /// Fields are written in the order DeSerialise reads them. Only the texture's asset path is
        /// stored, not its pixels.
        /// </summary>
        protected override void Serialise(BinaryWriter bw) {
            bw.Write(textureAsset);
            bw.Write(rectangle.X);
            bw.Write(rectangle.Y);
            bw.Write(rectangle.Width);
            bw.Write(rectangle.Height);
            bw.Write(constrainProportions);
            bw.Write(lockedSize);
            bw.Write((int)spriteEffect);
            base.Serialise(bw);
        }

        protected override void DeSerialise(BinaryReader br) {
            // The stored path already includes the Gui/ prefix, so the texture is loaded directly
            // rather than through Image, which would add the prefix again.
            textureAsset = br.ReadString();
            this.texture = ContentLoader.Instance.LoadTexture(textureAsset, "Gui");
            // The Rectangle arguments are evaluated left to right, matching the X, Y, Width,
            // Height write order.
            this.rectangle = new Rectangle(br.ReadInt32(), br.ReadInt32(), br.ReadInt32(), br.ReadInt32());
            this.constrainProportions = br.ReadBoolean();
            this.lockedSize = br.ReadBoolean();
            this.spriteEffect = (SpriteEffects)br.ReadInt32();
            base.DeSerialise(br);
        }

        public override GuiPanel Clone(bool cloneChildren) {
            return new Sprite(this, cloneChildren);
        }
    }
}
