/*
 * Provides a gamepad-driven camera built on Camera. Every constructor fixes the projection at a
 * PiOver4 field of view, the RenderWindow aspect ratio and clip planes at 1 and 1500, and one
 * constructor also places and aims the camera. Each Update reads player one's gamepad only while
 * SceneManager reports this as the active camera, applies moves and turns scaled by frame time,
 * then calls Camera.Update so the view matrix and frustum reflect them. The drawFrustum and
 * drawCamera helpers outline the frustum and a box through LineRenderer.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Belvavio.Engine.Graphics;

namespace Belvavio.Game
{
    /// <summary>
    /// Simple class for a gamepad controlled camera.  While it is the active camera,
    /// X and B move it from side to side, A and Y move it forward and back, and the
    /// right thumbstick turns it.
    /// </summary>
    public class SampleCamera : Camera
    {
        public bool RenderCamera
        {
            set { renderCamera = value; }
            get { return renderCamera; }
        }

        public bool RenderFrustum
        {
            set { renderFrustum = value; }
            get { return renderFrustum; }
        }

        bool renderCamera = true;
        bool renderFrustum = false;

        float angle;
        float distance;

        float rotationSpeed = 0.2f;
        /// <summary>
        /// This is in units per second: with DeltaTimeSeconds at 0.016, holding B passes 16 * 0.016
        /// = 0.256 to Translate along UnitX for that frame. rotationSpeed likewise turns a full
        /// stick deflection of 1 into 0.2 per second.
        /// </summary>
        float translationSpeed = 16.0f;

        public SampleCamera(string name) : base(name, MathHelper.PiOver4,
            RenderWindow.AspectRatio, 1.0f, 1500.0f)
        {

        }

        public SampleCamera(SceneObject parent) : base(parent, MathHelper.PiOver4,
            RenderWindow.AspectRatio, 1.0f, 1500.0f)
        {

        }

        public SampleCamera(string name, SceneObject parent) : base(name, parent,
            MathHelper.PiOver4, RenderWindow.AspectRatio, 1.0f, 1500.0f)
        {

        }

        public SampleCamera(string name, SceneObject parent, Vector3 position, Vector3 lookAt)
            : base(name, parent, MathHelper.PiOver4, RenderWindow.AspectRatio,
            1.0f, 1500.0f)
        {
            Position = position;
            // Position must be set first, because Camera.LookAt reads Position to build View and
            // then derives Rotation from the inverse of that view.
            LookAt(lookAt, Vector3.Up);
        }

        /// <summary>
        /// Helper function which draws the outline of the camera's frustum.
        /// </summary>
        public void drawFrustum(Microsoft.Xna.Framework.Graphics.Color color)
        {
            // The frustum is built from Projection alone, not ViewProjection, so its corners are
            // relative to the camera and not placed at its position in the world.
            BoundingFrustum bfrustum = new BoundingFrustum(Projection);
            Vector3[] corners;

            LineRenderer lr = LineRenderer.Instance;

            corners = bfrustum.GetCorners();

            // XNA returns the near-plane corners as 0 to 3 and the far-plane corners as 4 to 7.
            // The first four lines trace the near rectangle, the next four the far one, and the
            // last four join matching corners.
            lr.DrawLine(corners[0], corners[1], color);
            lr.DrawLine(corners[0], corners[3], color);
            lr.DrawLine(corners[2], corners[3], color);
            lr.DrawLine(corners[2], corners[1], color);
            lr.DrawLine(corners[4], corners[5], color);
            lr.DrawLine(corners[4], corners[7], color);
            lr.DrawLine(corners[6], corners[7], color);
            lr.DrawLine(corners[6], corners[5], color);
            lr.DrawLine(corners[0], corners[4], color);
            lr.DrawLine(corners[1], corners[5], color);
            lr.DrawLine(corners[2], corners[6], color);
            lr.DrawLine(corners[3], corners[7], color);
        }

        public void drawCamera(Microsoft.Xna.Framework.Graphics.Color color, float size)
        {
            LineRenderer.Instance.DrawBox(Vector3.Zero, size, color);

        }

        public override void Render()
        {
            base.Render();
        }

        /// <summary>
        /// Check for gamepad input to move and turn the camera
        /// </summary>
        public override void Update()
        {
            // Only the active camera responds, so several SampleCameras can exist without all of
            // them moving on the same input.
            if (SceneManager.Instance.ActiveCamera == this)
            {
                if (GamePad.GetState(PlayerIndex.One).Buttons.X == ButtonState.Pressed)
                {
                    Translate(Vector3.UnitX, -DeltaTimeSeconds * translationSpeed);
                }
                if (GamePad.GetState(PlayerIndex.One).Buttons.B == ButtonState.Pressed)
                {
                    Translate(Vector3.UnitX, DeltaTimeSeconds * translationSpeed);
                }
                if (GamePad.GetState(PlayerIndex.One).Buttons.A == ButtonState.Pressed)
                {
                    Translate(Vector3.UnitZ, DeltaTimeSeconds * translationSpeed);
                }
                if (GamePad.GetState(PlayerIndex.One).Buttons.Y == ButtonState.Pressed)
                {
                    Translate(Vector3.UnitZ, -DeltaTimeSeconds * translationSpeed);
                }

                Vector2 pos = GamePad.GetState(PlayerIndex.One).ThumbSticks.Right;

                float rotationY =
                    pos.Y * rotationSpeed;
                float rotationX =
                    pos.X * rotationSpeed;
                // Pitch turns about the Right vector set by the previous BuildViewMatrix, while
                // yaw turns about world UnitY with the stick's X negated.
                Rotate(Right, rotationY * DeltaTimeSeconds);
                Rotate(Vector3.UnitY, rotationX * -DeltaTimeSeconds);
            }
            // This must run after the moves so that Camera.Update rebuilds View, ViewProjection
            // and the frustum from this frame's position and rotation.
            base.Update();
        }

    }
}
