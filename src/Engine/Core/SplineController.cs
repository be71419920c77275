/*
 * Moves a scene object along a Spline by advancing a normalised parameter t from 0 to 1 on each
 * Update, and invokes the done callback when t reaches the end. The speed becomes a per-second
 * step of t, stepValue, which the Path and Velocity setters recompute, so a path must be set
 * before Velocity. Each frame t goes through the spline's arc-length parameterisation and the
 * object is placed at the result. The object is then turned to face its direction of travel, or
 * eased towards the spline's own rotation when the path is a RotationSpline.
 */
using System;
using System.IO;

using Microsoft.Xna.Framework;

using Belvavio.Engine.Graphics;

namespace Belvavio.Engine.Core
{
    public class SplineController : SceneObjectController
    {
        public delegate void DoneCallback();

        protected Spline path;
        protected float velocity;
        protected float rotateVelocity = (float)Math.PI;
        protected bool faceSpline;
        protected float t;
        protected float stepValue;

        protected DoneCallback callback;

        public Spline Path
        {
            get
            {
                return path;
            }
            set
            {
                path = value;
                // Example: velocity 2 on a path of length 10 gives a step of 0.2 per second, so t
                // reaches 1 after 5 seconds, which is what GetTime returns.
                stepValue = velocity / path.Length;
            }
        }

        public float Velocity
        {
            get
            {
                return velocity;
            }
            set
            {
                velocity = value;
                stepValue = velocity / path.Length;
            }
        }

        public float RotateVelocity
        {
            get
            {
                return rotateVelocity;
            }
            set
            {
                rotateVelocity = value;
            }
        }

        public bool FaceSpline
        {
            get
            {
                return faceSpline;
            }
            set
            {
                faceSpline = value;
            }
        }

        public float Position
        {
            get
            {
                return t;
            }
            set
            {
                t = value;
                // Setting a value of 1 or more fires the callback at once, and Update then does
                // nothing while t is exactly 1.
                if (callback != null && t >= 1.0f)
                    callback();
            }
        }

        public virtual float GetTime()
        {
            return path.Length / velocity;
        }

        private Vector3 oldPosition = Vector3.UnitZ;

        public SplineController()
        {
            // Assigns the field rather than the property, so no path length is read; stepValue
            // stays 0 until Path or Velocity is set.
            faceSpline = true;
            path = null;
            velocity = 1.0f;
        }

        public SplineController(Spline path, float velocity, bool faceSpline)
        {
            this.faceSpline = faceSpline;

            this.path = path;
            Velocity = velocity;
        }

        public override void Update(SceneObject sceneObject, float dt)
        {
            // On completion t is clamped to exactly 1, so this check stops movement and keeps the
            // callback from firing again.
            if (path == null || t == 1.0f)
                return;

            if (t == 0 && path is RotationSpline)
                sceneObject.Rotation = ((RotationSpline)path).GetRotation(0);

            t += stepValue * dt;

            if (t >= 1.0f)
            {
                t = 1.0f;
                if (callback != null)
                    callback();
            }

            float arc = path.ParameterizeByArcLength(t);

            sceneObject.Position = path.Interpolate(arc);

            if (faceSpline)
                RotateToSpline(sceneObject);
            else if (path is RotationSpline)
            {
                Quaternion rotation = ((RotationSpline)path).InterpolateRotation(arc);

                // The blend weight is dt times rotateVelocity, capped at 1; with the default of pi
                // and dt of 0.016, each frame closes about 5% of the remaining turn.
                sceneObject.Rotation = Quaternion.Slerp(sceneObject.Rotation, rotation, MathHelper.Clamp(dt * rotateVelocity, 0, 1));
            }
        }

        public DoneCallback Callback
        {
            set
            {
                callback = value;
            }
        }

        protected void RotateToSpline(SceneObject sceneObject)
        {
            // An unchanged position would give a look-at with the same eye and target, so the
            // rotation is kept.
            if (sceneObject.Position != oldPosition)
            {
                Vector3 up = Vector3.UnitY;
                Matrix result = Matrix.Identity;

                Matrix.CreateLookAt(ref oldPosition, ref sceneObject.Position, ref up, out result);
                // CreateLookAt builds a view matrix from the previous position towards the current
                // one, and its inverse is the orientation that faces along the motion.
                sceneObject.Rotation = Quaternion.CreateFromRotationMatrix(Matrix.Invert(result));
            }

            oldPosition.X = sceneObject.Position.X;
            oldPosition.Y = sceneObject.Position.Y;
            oldPosition.Z = sceneObject.Position.Z;
        }

        public override string ToString()
        {
            return "SplineController";
        }

        public override void DoSerialise(BinaryWriter bw)
        {
            path.Serialise(bw);
            bw.Write(velocity);
            bw.Write(faceSpline);
            bw.Write(rotateVelocity);
        }

        protected override void DoDeSerialise(BinaryReader br)
        {
            // Reads in the order DoSerialise writes; Velocity goes through the property after the
            // path is read, so stepValue is rebuilt from the new length.
            path = Spline.DeSerialise(br);
            Velocity = br.ReadSingle();
            faceSpline = br.ReadBoolean();
            rotateVelocity = br.ReadSingle();
        }
    }
}
