/*
 * Draws a progress bar as a row of frames from a sprite sheet, showing a share of the frames equal
 * to the percentage and tinting each by interpolating between a start and an end color. Reads and
 * writes of Percentage take a lock, and setting it to 100 or more raises the progress-done event
 * to listeners. Render replaces the inherited drawing entirely, and the two colors are serialised
 * after the base sprite data.
 */
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Belvavio.Engine.Core;
using Belvavio.Engine.Graphics;
using Belvavio.Engine.Resource;
using Belvavio.Engine.Util;

namespace Belvavio.Engine.Gui {
    /// <summary>
    /// A GuiPanel extension that renders an progress bar.
    /// </summary>
    public class ProgressBar : AnimatedSprite {

        private float percentage;
        private object percentageLock = new object();
        public float Percentage {
            get {
                float tmp;
                lock (this.percentageLock) {
                    tmp = this.percentage;
                }
                return tmp;
            }
 
            set {
                lock (this.percentageLock) {
                    this.percentage = value;
                    // Every assignment of 100 or more raises the event again, and listeners run
                    // while the lock is held.
                    if (this.percentage >= 100.0f) {
                        this.OnProgressDone();
                    }
                }
            }
        }

        private Vector4 startColor = Vector4.One;
        public Vector4 StartColor {
            get {
                return this.startColor;
            }
            set {
                this.startColor = value;
            }
        }

        private Vector4 endColor = Vector4.One;
        public Vector4 EndColor {
            get {
                return this.endColor;
            }
            set {
                this.endColor = value;
            }
        }

        public ProgressBar()
            : base("ProgressBar") {
            
        }

        protected ProgressBar(ProgressBar src, bool cloneChildren)
            : base(src, cloneChildren) {

            this.percentage = src.percentage;
            this.startColor = src.startColor;
            this.endColor = src.endColor;
        }

        public ProgressBar(string name,
                           string assetName,
                           GuiPanel parent)
            : base(name, assetName, parent) {
        }

        public void OnProgressDone() {
            if (this.eventListeners != null) {
                this.eventListeners(this, GuiPanel.EventType.PROGRESS_DONE);
            }
        }

        public override void Render(SpriteBatch sb) {
            // Panel size is stored as a fraction of the window and converted to pixels here;
            // origin is then a fraction of that pixel size.
            float rw = RenderWindow.Width * this.width;
            float rh = RenderWindow.Height * this.height;

            this.imageOrigin.X = (this.origin.X) * rw;
            this.imageOrigin.Y = (this.origin.Y) * rh;

            Vector3 scale = new Vector3();
            Vector3 pos = new Vector3();
            Quaternion rot = new Quaternion();
            this.transform.Decompose(out scale, out rot, out pos);

            // The translation is likewise scaled from window fractions to pixels before being
            // written into a copy of the transform.
            pos.X *= RenderWindow.Width;
            pos.Y *= RenderWindow.Height;

            // The number of frames shown scales with the percentage and truncates: with 8 frames,
            // 50% draws 4 and 99% draws 7.
            int framesToDraw = (int)(.01f * this.percentage * this.FrameCount);
            Vector2 offset = new Vector2(-this.frameSize.X / 2, -this.frameSize.Y / 2);
            Matrix outTransform = this.transform;
            outTransform.Translation = pos;
                        
            for (int f = 0; f < framesToDraw; f++) {
                Vector2 v = Vector2.Transform(offset, outTransform);
                int framewidth = (int)this.frameSize.X;
                int frameheight = (int)this.frameSize.Y;
                this.rectangle = new Rectangle(framewidth * (f % this.framesX), frameheight * (f / this.framesX), framewidth, frameheight);
                // Each frame's color is interpolated by f / FrameCount, so with 8 frames, frame 4
                // sits midway and the last drawn frame stops one step short of EndColor.
                Color c = new Color(Vector4.Lerp(this.startColor, this.endColor, f / (float)this.FrameCount));
                sb.Draw(this.texture,
                        v,
                        this.rectangle,
                        c,
                        this.DerivedRotation,
                        this.imageOrigin,
                        new Vector2(scale.X, scale.Y),
                        this.spriteEffect,
                        this.depth);

                // Each next frame moves right by the panel's pixel width divided by FrameCount, in
                // local space before the transform, so a full bar spans the panel width.
                offset.X += (this.width * RenderWindow.Width) / this.FrameCount;
            }
            
        }

        public override void Update(float elapsed) {
            base.Update(elapsed);
        }

        public override string ToString() {
            return "ProgressBar::" + this.name;
        }

        protected override void DeSerialise(BinaryReader br) {
            base.DeSerialise(br);

            // Colors follow the base data in the order Serialise writes them: start, then end.
            this.startColor = VectorReader.Read4(br);
            this.endColor = VectorReader.Read4(br);
        }

        protected override void Serialise(BinaryWriter bw) {
            base.Serialise(bw);
            VectorWriter.Write4(bw, ref this.startColor);
            VectorWriter.Write4(bw, ref this.endColor);
        }
    }
}
