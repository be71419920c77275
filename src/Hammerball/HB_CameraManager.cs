/*
 * Moves, swaps and zooms the scene's active camera each frame, following the ball and the match
 * rules. Cameras are registered by name in a dictionary and made active by writing
 * SceneManager.Instance.ActiveCamera directly. On "StandardCamera", Update pulls the camera across
 * the XZ plane toward the ball owner with a damped spring held inside fixed bounds. On
 * "ZoomedCamera", it narrows and then widens the field of view around CurrentTarget, then hands
 * back to "StandardCamera". ActionCamera starts that zoom by switching camera and setting ZoomIn,
 * and an unfinished win or lose animation on the last ball owner overrides both modes with a
 * camera attached to that player.
 */
using System;
using System.Collections.Generic;
using Belvavio.Engine.Graphics;
using Microsoft.Xna.Framework;

namespace Belvavio.Hammerball
{
    class HB_CameraManager
    {
        #region Singleton

        private static HB_CameraManager instance;

        /// <summary>
        /// The instance is created on first access, and every caller shares it along with its
        /// spring and zoom state.
        /// </summary>
        public static HB_CameraManager Instance
        {
            get
            {
                if (instance == null)
                {
                    return instance = new HB_CameraManager();
                }
                else
                {
                    return instance;
                }
            }
        }
        #endregion

        /// <summary>
        /// Keyed by camera name. Update and the SetCamera overloads look up "StandardCamera",
        /// "ZoomedCamera" and "NearCamera" here, so those names must be registered with AddCamera
        /// first.
        /// </summary>
        private Dictionary<String, Camera> Cameras = new Dictionary<String, Camera>();

        private Entity CurrentTarget;

        /// <summary>
        /// Field of view in radians for the zoomed camera. It starts at π/4, falls to π/8 while
        /// zooming in and rises back to π/4 while zooming out.
        /// </summary>
        private float ZoomFov = (float)Math.PI / 4;
        public void ActionCamera(HB_Player p, Boolean BallCheckOverride)
        {
            Vector3 lastPosition = SceneManager.Instance.ActiveCamera.WorldPosition;

            // && binds tighter than ||, so this reads (ball carried and owned by p) or override.
            // The zoom starts only after the game has started, while SetTarget below runs in every
            // case.
            if (HB_GameManager.Instance.Ball.IsCarried && HB_GameManager.Instance.Ball.Owner == p || BallCheckOverride)
            {
                if (HB_Rules.Instance.GameStarted)
                {
                    // The position argument is read from the camera that was active before the
                    // switch. WorldPosition is then set again to the value captured on entry, so
                    // the zoomed camera starts where the previous one was and aims at the player.
                    Instance.SetCamera("ZoomedCamera", null, SceneManager.Instance.ActiveCamera.WorldPosition, p.WorldPosition, Vector3.Up, (float)Math.PI / 4);
                    SceneManager.Instance.ActiveCamera.WorldPosition = lastPosition;
                    Instance.ZoomIn = true;
                }
            }
            Instance.SetTarget(p);
        }

        /// <summary>
        /// Distance subtracted from the ball owner's X to get the spring's target. It keeps its
        /// last value when neither team case in Update matches.
        /// </summary>
        private float TeamOffset;

        public void AddCamera(String name, Camera camera)
        {
            Cameras.Add(name, camera);
        }

        public void SetCamera(String name)
        {
            // TryGetValue writes the active camera even on a miss, setting it to null when the
            // name is not registered.
            Cameras.TryGetValue(name, out SceneManager.Instance.ActiveCamera);
        }

        /// <summary>
        /// Activates the named camera and reparents it under parent, or under the scene root when
        /// parent is null. It then sets the camera's local position, its aim, and a projection with
        /// near 0.1 and far 250.
        /// </summary>
        public void SetCamera(String name, Entity parent, Vector3 position, Vector3 lookAt, Vector3 up, float fov)
        {
            Cameras.TryGetValue(name, out SceneManager.Instance.ActiveCamera);
            if (parent == null)
            {
                SceneManager.Instance.root.AttachChild(SceneManager.Instance.ActiveCamera);
            }
            else
            {
                parent.AttachChild(SceneManager.Instance.ActiveCamera);
            }
            SceneManager.Instance.ActiveCamera.Position = position;
            SceneManager.Instance.ActiveCamera.LookAt(lookAt, up);
            SceneManager.Instance.ActiveCamera.CreateProjectionMatrix(fov, RenderWindow.AspectRatio, 0.1f, 250.0f);
        }

        public String GetCamera()
        {

            return SceneManager.Instance.ActiveCamera.Name;
        }

        public void SetTarget(Entity target)
        {
            this.CurrentTarget = target;
        }

        /// <summary>
        /// Spring state kept between frames. Velocity persists, while origin, position, stretch and
        /// acceleration are recomputed on each StandardCamera frame. The Y components stand for
        /// world Z.
        /// </summary>
        Vector2 velocity = Vector2.Zero;
        Vector2 position = Vector2.Zero;
        Vector2 origin = Vector2.Zero;
        Vector2 stretch = Vector2.Zero;
        Vector2 acceleration = Vector2.Zero;

        float stiffness = 30;
        float damping = 30;

        /// <summary>
        /// Set by ActionCamera. While it is true, Update zooms in, and Update clears it once the
        /// field of view reaches π/8.
        /// </summary>
        public Boolean ZoomIn = false;

        public void Update(GameTime gameTime)
        {
            float dt = (float)(gameTime.ElapsedGameTime.TotalSeconds);

            if (SceneManager.Instance.ActiveCamera.Name == "StandardCamera")
            {
                // By precedence this means (owner is the ball itself, or a blue player holds it)
                // and the last effect is not PASS, which gives offset 15. A red holder gives 30;
                // any other case keeps the previous offset.
                if ((HB_GameManager.Instance.Ball.Owner == HB_GameManager.Instance.Ball || (HB_GameManager.Instance.Ball.Owner as HB_Player).TeamAssociation == TeamEnum.BLUE) && HB_GameManager.Instance.Ball.LastEffect != BallEffectEnum.PASS)
                {
                    TeamOffset = 15;
                }
                else if (HB_GameManager.Instance.Ball.Owner is HB_Player && (HB_GameManager.Instance.Ball.Owner as HB_Player).TeamAssociation == TeamEnum.RED)
                {
                    TeamOffset = 30;
                }

                origin = new Vector2(SceneManager.Instance.ActiveCamera.WorldPosition.X, SceneManager.Instance.ActiveCamera.WorldPosition.Z);
                position = new Vector2(HB_GameManager.Instance.Ball.Owner.WorldPosition.X - TeamOffset, HB_GameManager.Instance.Ball.Owner.WorldPosition.Z);
                // Stretch is camera minus target in XZ. Example: camera X 0 and owner X 5 with
                // offset 15 give target X -10 and stretch.X 10. At rest, acceleration.X is -30·10
                // = -300, so with dt 1/60 velocity.X becomes -5 and the camera moves about -0.083
                // this frame.
                stretch = origin - position;

                acceleration = -stiffness * stretch - damping * velocity;

                velocity += acceleration * dt;

                // A NaN here would carry into every later frame, so the camera is reset to the
                // origin and the spring is stopped.
                if (float.IsNaN(SceneManager.Instance.ActiveCamera.Position.X) ||
                    float.IsNaN(acceleration.X) ||
                    float.IsNaN(velocity.X))
                {
                    SceneManager.Instance.ActiveCamera.Position = Vector3.Zero;
                    velocity = Vector2.Zero;
                    acceleration = Vector2.Zero;
                }


                // Keeps the camera's world X between about -32.5 and -10 and its Z between -9 and
                // 9. A velocity component is zeroed only when it would push further past a bound,
                // so the camera can still move back inside.
                if ((SceneManager.Instance.ActiveCamera.WorldPosition.X > -10 && velocity.X > 0) || (SceneManager.Instance.ActiveCamera.WorldPosition.X < -32.5f && velocity.X < 0))
                {
                    velocity.X = 0;
                }
                if ((SceneManager.Instance.ActiveCamera.WorldPosition.Z > 9 && velocity.Y > 0) || (SceneManager.Instance.ActiveCamera.WorldPosition.Z < -9 && velocity.Y < 0))
                {
                    velocity.Y = 0;
                }

                SceneManager.Instance.ActiveCamera.Position += new Vector3(velocity.X * dt, 0, velocity.Y * dt);
            }
            else if (SceneManager.Instance.ActiveCamera.Name == "ZoomedCamera")
            {
                // DeltaModifier is capped at 0.5 while the zoomed camera is active, and the
                // zoom-out branch sets it back to 1 at the hand-off.
                if (HB_Rules.Instance.DeltaModifier > 0.5f)
                {
                    HB_Rules.Instance.DeltaModifier = 0.5f;
                }
                if (ZoomIn)
                {
                    // At 0.5 rad/s, going from π/4 (≈0.785) to π/8 (≈0.393) takes about 0.79 s.
                    // The frame that crosses π/8 leaves the projection unchanged and only clears
                    // ZoomIn.
                    ZoomFov -= dt * 0.5f;
                    if (ZoomFov > (float)(Math.PI / 8))
                    {
                        if (CurrentTarget != null)
                        {
                            SceneManager.Instance.ActiveCamera.LookAt(CurrentTarget.WorldPosition, Vector3.Up);
                        }
                        SceneManager.Instance.ActiveCamera.CreateProjectionMatrix(ZoomFov, RenderWindow.AspectRatio, 0.1f, 100);
                    }
                    else
                    {
                        ZoomIn = false;
                    }
                }
                else
                {
                    ZoomFov += dt * 0.5f;
                    if (CurrentTarget != null)
                    {
                        SceneManager.Instance.ActiveCamera.LookAt(CurrentTarget.WorldPosition, Vector3.Up);
                    }
                    SceneManager.Instance.ActiveCamera.CreateProjectionMatrix(ZoomFov, RenderWindow.AspectRatio, 0.1f, 100);

                    if (ZoomFov >= (float)Math.PI / 4)
                    {
                        Vector3 lastPosition = SceneManager.Instance.ActiveCamera.WorldPosition;

                        // TryGetValue replaces ActiveCamera, which is why the zoomed camera's
                        // world position was captured first and is copied onto the standard
                        // camera.
                        Cameras.TryGetValue("StandardCamera", out SceneManager.Instance.ActiveCamera);
                        SceneManager.Instance.ActiveCamera.WorldPosition = lastPosition;

                        HB_Rules.Instance.DeltaModifier = 1;
                    }
                }
            }

            // A running win_01, win_02, win_03 or lose animation on track 1 of the last ball owner
            // takes priority. The near camera is attached to that player at local (0, 0.7, 3.5),
            // aimed at (0, 1, 0), and the return skips the reset below.
            if (HB_GameManager.Instance.Ball.LastOwner != null && HB_GameManager.Instance.Ball.LastOwner.Model.tracks != null)
            {
                if ((HB_GameManager.Instance.Ball.LastOwner.GetTrack(1).Name == "win_01" || HB_GameManager.Instance.Ball.LastOwner.GetTrack(1).Name == "win_02" || HB_GameManager.Instance.Ball.LastOwner.GetTrack(1).Name == "win_03" || HB_GameManager.Instance.Ball.LastOwner.GetTrack(1).Name == "lose") &&
                    !HB_GameManager.Instance.Ball.LastOwner.GetTrack(1).Done && HB_Rules.Instance.GameStarted)
                {
                    SetCamera("NearCamera", HB_GameManager.Instance.Ball.LastOwner, new Vector3(0, 0.7f, 3.5f), new Vector3(0, 1, 0), Vector3.Up, (float)Math.PI / 4);

                    return;
                }
            }
            // Outside those animations, a started game restores StandardCamera every frame unless
            // a zoom is running, which also replaces a near camera left over from an earlier
            // frame.
            if (HB_Rules.Instance.GameStarted && SceneManager.Instance.ActiveCamera.Name != "ZoomedCamera")
            {
                SetCamera("StandardCamera");
            }
        }
    }
}
