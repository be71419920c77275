/*
 * Plays a sprite-sheet animation by cutting the texture into a grid of equal frames and choosing
 * one cell at a time. FrameSize, or the asset constructor, derives the column and row counts from
 * the texture size. Update accumulates elapsed time, advances the frame index and writes the
 * chosen cell into the inherited rectangle field. Pausing stops advancement, and with Loop off the
 * index halts on the last frame. Timing, looping and frame size are serialised, and the frame
 * counters are rebuilt from them on load.
 */
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Belvavio.Engine.Graphics;
using Belvavio.Engine.Util;

namespace Belvavio.Engine.Gui {
    /// <summary>
    /// A GuiPanel extension that renders an animated image.
    /// </summary>
    public class AnimatedSprite : Sprite {
        /// <summary>
        /// Seconds per frame; FrameRate is its reciprocal, so a rate of 25 stores 0.04.
        /// </summary>
        protected float timePerFrame;
        /// <summary>
        /// Time carried since the last frame change; each advance subtracts one frame's worth, so
        /// the remainder carries over.
        /// </summary>
        protected float totalElapsedTime;
        protected bool isPaused;
        protected int framesX;
        protected int framesY;
        /// <summary>
        /// Index where a non-looping animation halts, set to FrameCount - 1 whenever the frame grid
        /// is computed.
        /// </summary>
        protected int stopFrame;
        protected int currentFrame;

        protected bool loop = true;

        protected Vector2 frameSize;

        //Return frame index for current animation
        public int CurrentFrame {
            get {
                return currentFrame;
            }
        }
        //Return total frame count
        public int FrameCount {
            get {
                return this.framesX * this.framesY;
            }
        }
        //Gets/Sets the framerate
        public float FrameRate {
            get {
                return 1f / this.timePerFrame;
            }
            set {
                this.timePerFrame = 1f / value;
            }
        }

        public bool Loop {
            get {
                return this.loop;
            }
            set {
                this.loop = value;
                // Changing looping restarts from frame 0 but keeps the elapsed-time accumulator.
                this.currentFrame = 0;
            }
        }

        //Gets/Sets enabled property and resets animation.
        public override bool Enabled {
            get {
                return base.Enabled;
            }
            set {
                base.Enabled = value;
                this.currentFrame = 0;
            }
        }

        public Vector2 FrameSize {
            get {
                return this.frameSize;
            }
            set {
                this.frameSize = value;
                // Integer division drops partial frames: a 200-pixel-wide texture with 64-pixel
                // frames gives 3 columns. The texture must already be assigned.
                this.framesX = this.texture.Width / (int)this.frameSize.X;
                this.framesY = this.texture.Height / (int)this.frameSize.Y;
                this.stopFrame = this.FrameCount - 1;
            }
        }

        public AnimatedSprite() {
        }

        public AnimatedSprite(string name)
            : base(name) {
        }

        /// <summary>
        /// Copies animation settings and the current frame; the elapsed-time accumulator starts at
        /// zero in the copy.
        /// </summary>
        protected AnimatedSprite(AnimatedSprite src, bool cloneChildren) : base(src, cloneChildren) {

            this.timePerFrame = src.timePerFrame;
            this.isPaused = src.isPaused;
            this.framesX = src.framesX;
            this.framesY = src.framesY;
            this.stopFrame = src.stopFrame;
            this.currentFrame = src.currentFrame;
            this.loop = src.loop;
            this.frameSize = src.frameSize;
        }

        /// <summary>
        /// Creates a new instance of AnimatedImage.
        /// </summary>
        /// <param name="name">AnimatedImage name.</param>
        /// <param name="animationAsset">An animated image.</param>
        /// <param name="parent">Parent of current AnimatedImage.</param>
        public AnimatedSprite(string name,
                              string animationAsset,
                              GuiPanel parent)
            : base(name, animationAsset, parent) {

            // Defaults to 64x64 frames at 25 frames per second; a 256x128 texture then holds 4
            // columns, 2 rows and 8 frames, stopping at frame 7.
            this.frameSize = new Vector2(64, 64);

            this.framesX = this.texture.Width / (int)this.frameSize.X;
            this.framesY = this.texture.Height / (int)this.frameSize.Y;
            this.timePerFrame = 1 / 25f;
            this.stopFrame = this.FrameCount - 1;
        }

        public Rectangle GetFrameRect(int frameIndex) {
            int framewidth = (int)this.frameSize.X;
            int frameheight = (int)this.frameSize.Y;
            // Frames are numbered row by row: with 4 columns of 64-pixel frames, frame 5 is column
            // 1, row 1, giving the rectangle (64, 64, 64, 64).
            return new Rectangle(framewidth * (frameIndex % this.framesX), frameheight * (frameIndex / this.framesX), framewidth, frameheight);
        }

        //Return if animation is paused.
        public bool IsPaused {
            get {
                return this.isPaused;
            }
        }

        /// <summary>
        /// Reset animation to the first frame.
        /// </summary>
        public void Reset() {
            this.currentFrame = 0;
            this.totalElapsedTime = 0f;
        }

        /// <summary>
        /// Stops the animation and sets to the first frame.
        /// </summary>
        public void Stop() {
            // Pausing and then resetting leaves the sprite on frame 0 with no accumulated time
            // until Play is called.
            this.Pause();
            this.Reset();
        }

        /// <summary>
        /// Starts animation.
        /// </summary>
        public void Play() {
            this.isPaused = false;
        }

        /// <summary>
        /// Pauses animation.
        /// </summary>
        public void Pause() {
            this.isPaused = true;
        }

        public override void Update(float elapsed) {
            base.Update(elapsed);

            //Don't do anything if animation is paused
            if (this.isPaused) return;

            //Loop?  Not done yet?
            if (this.Loop || this.stopFrame != this.currentFrame) {
                //Increase total accumulated elapsed time
                this.totalElapsedTime += elapsed;

                //Did we accumulate enough time for a frame change?
                if (this.totalElapsedTime > this.timePerFrame) {
                    //Increment frame index and check for loop overflow.
                    this.currentFrame++;
                    // At most one frame advances per update even when elapsed spans several; with
                    // 0.04 seconds per frame and 0.1 elapsed, the index moves by one and 0.06
                    // carries over. The modulo wraps the last frame to 0 when looping; with Loop
                    // off, the enclosing check stops advancing once the index equals stopFrame.
                    this.currentFrame %= this.FrameCount;

                    //Reset accumulator
                    this.totalElapsedTime -= this.timePerFrame;
                }
            }

            //Calculate draw rectangle
            {
                int framewidth = (int)this.frameSize.X;
                int frameheight = (int)this.frameSize.Y;
                // Rebuilt on every unpaused update, even when the index did not change, using the
                // same row-major layout as GetFrameRect.
                this.rectangle = new Rectangle(framewidth * (this.currentFrame % this.framesX), frameheight * (this.currentFrame / this.framesX), framewidth, frameheight);
            }
        }

        public override void Render(SpriteBatch sb) {
            base.Render(sb);
        }

        protected override void DeSerialise(BinaryReader br) {
            base.DeSerialise(br);

            // Reads must follow the order Serialise writes: frame time, loop flag, then frame
            // size. FrameSize is set through its property so the column, row and stop values are
            // recomputed from the texture loaded by the base.
            this.timePerFrame = br.ReadSingle();
            this.loop = br.ReadBoolean();
            this.FrameSize = VectorReader.Read2(br);
        }

        protected override void Serialise(BinaryWriter bw) {
            base.Serialise(bw);

            bw.Write(this.timePerFrame);
            bw.Write(this.loop);
            VectorWriter.Write2(bw, ref this.frameSize);
        }

        public override string ToString() {
            return "AnimatedImage::" + this.name;
        }

        public override GuiPanel Clone(bool cloneChildren) {
            return new AnimatedSprite(this, cloneChildren);
        }
    }
}
