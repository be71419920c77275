/*
 * Plays an animation from a sprite sheet cut into equal frames, numbered row by row from the
 * top-left. UpdateFrame adds elapsed time and advances the frame index, and DrawFrame copies the
 * matching cell to the screen inside its own Begin/End pair. Play, Pause, Reset and Stop control
 * the timing state these share.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Belvavio.Engine.Core;

namespace Belvavio.Engine.Graphics {
    public class AnimatedSprite {
        public Texture2D AnimationSprite { get { return animTexture; } }
        public int CurrentFrame { get { return currentFrame; } }
        public int FrameCount { get { return (framesX * framesY); } }
        public Vector2 FrameSize { get { return frameSize; } }
        /// <summary>
        /// Stored as seconds per frame, so setting 10 stores 0.1 and reading gives back 1 / 0.1 =
        /// 10.
        /// </summary>
        public float FrameRate { get { return 1.0f / timePerFrame; } set { timePerFrame = 1.0f / value; } }
        public float Rotation = 0;
        public float Scale = 1;
        public float Depth = 0;
        public Vector2 Origin = Vector2.Zero;
        public bool Loop = false;
        public bool IsPaused { get { return isPaused; } }
        /// <summary>
        /// Without Loop the animation halts on this frame; it starts as the last frame.
        /// </summary>
        public int stopFrame = 0;

        public SpriteBlendMode BlendMode = SpriteBlendMode.AlphaBlend;

        public AnimatedSprite(string animationAsset, Vector2 frameSize, float fps) {
            this.frameSize = frameSize;
            this.animTexture = ContentLoader.Instance.LoadTexture(animationAsset, "Gui");
            // Integer division drops partial cells at the right and bottom; a 256 × 128 texture
            // with 64 × 64 frames gives 4 × 2 = 8 frames.
            this.framesX = animTexture.Width / (int)frameSize.X;
            this.framesY = animTexture.Height / (int)frameSize.Y;
            this.timePerFrame = 1.0f / fps;
            this.stopFrame = this.FrameCount - 1;
            // The origin defaults to the frame center, so rotation and scale pivot there and
            // screenPos marks that center.
            this.Origin.X = this.frameSize.X * 0.5f;
            this.Origin.Y = this.frameSize.Y * 0.5f;
        }

        /// <summary>
        /// With 4 frames per row, frame 6 sits in column 6 % 4 = 2 and row 6 / 4 = 1.
        /// </summary>
        public Rectangle GetFrameRect(int frameIndex) {
            int width = (int)frameSize.X;
            int height = (int)frameSize.Y;
            return new Rectangle(width * (frameIndex % framesX), height * (frameIndex / framesX), width, height);
        }

        /// <summary>
        /// At most one frame advances per call and only one frame's time is subtracted, so extra
        /// time carries into later calls. When not looping and the current frame equals stopFrame,
        /// the frame stays put while time keeps adding up.
        /// </summary>
        public void UpdateFrame(float elapsed) {
            if (isPaused) { return; }
            totalElapsedTime += elapsed;
            if (totalElapsedTime > timePerFrame) {
                if (Loop || stopFrame != currentFrame) {
                    currentFrame++;
                    // Keep the Current Frame between 0 and the total frames, minus one.
                    currentFrame = currentFrame % FrameCount;
                    totalElapsedTime -= timePerFrame;
                }
            }
        }

        public void DrawFrame(SpriteBatch batch, Vector2 screenPos) {
            DrawFrame(batch, currentFrame, screenPos);
        }

        public void DrawFrame(SpriteBatch batch, int frame, Vector2 screenPos) {
            int width = (int)frameSize.X;
            int height = (int)frameSize.Y;
            Rectangle sourceRect = new Rectangle(width * (frame % framesX), height * (frame / framesX), width, height);
            // Each call begins and ends its own batch with BlendMode, so it cannot run inside
            // another Begin/End on the same batch.
            batch.Begin(BlendMode);
            batch.Draw(animTexture, screenPos, sourceRect, Color.White, Rotation, Origin, Scale, SpriteEffects.None, Depth);
            batch.End();
        }

        public void Reset() {
            currentFrame = 0;
            totalElapsedTime = 0.0f;
        }

        public void Stop() {
            this.Pause();
            this.Reset();
        }
        public void Play() {
            isPaused = false;
        }
        public void Pause() {
            isPaused = true;
        }

        /// <summary>
        /// SPRITE SHEET
        /// </summary>
        private Texture2D animTexture;
        private float timePerFrame;
        private int currentFrame;
        private float totalElapsedTime;
        private bool isPaused;
        private int framesX;
        private int framesY;
        private Vector2 frameSize;

    }
}
