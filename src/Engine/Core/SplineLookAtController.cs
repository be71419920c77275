/*
 * Follows a spline like its base controller, but recomputes the step every frame and scales speed
 * by the absolute Z of a velocity spline sampled at t, when one is set. When the object is not
 * facing along the spline, it is turned to look at a target point. A change of target is eased
 * over time from the previously blended point to the new one instead of snapping.
 */
using System;
using System.IO;

using Microsoft.Xna.Framework;

using Belvavio.Engine.Graphics;
using Belvavio.Engine.Util;

namespace Belvavio.Engine.Core
{
    class SplineLookAtController : SplineController
    {
        // Velocity * SplineZ
        private Spline velocitySpline;
        private Vector3 lookAt;
        private Vector3 oldLookAt;

        /// <summary>
        /// This is a rate, not a duration: the blend weight is elapsed time times this value, so
        /// 0.5 completes a blend in 2 seconds.
        /// </summary>
        private float lerpLookAtTime = 0.5f;
        private float time;

        public Spline VelocitySpline
        {
            get
            {
                return velocitySpline;
            }
            set
            {
                velocitySpline = value;
            }
        }

        public Vector3 LookAt
        {
            get
            {
                return lookAt;
            }
            set
            {
                if (lookAt != value)
                {
                    // The blend starts again from wherever the current blend had reached, so a
                    // target change mid-blend continues from the view already in use.
                    oldLookAt = Vector3.Lerp(oldLookAt, lookAt, MathHelper.Clamp(time * lerpLookAtTime, 0, 1));
                    lookAt = value;
                    time = 0;
                }
            }
        }

        public float LerpLookAtTime
        {
            get
            {
                return lerpLookAtTime;
            }
            set
            {
                lerpLookAtTime = value;
            }
        }


        public SplineLookAtController()
        {

        }

        public override void Update(SceneObject sceneObject, float dt)
        {
            if (path == null || t == 1.0f)
                return;

            float speed = velocity;

            if (velocitySpline != null)
                speed = speed * Math.Abs(velocitySpline.InterpolateByArcLength(t).Z);

            // Recomputed each frame because speed can vary along the path, which is also why
            // DoDeSerialise can assign the velocity field directly.
            stepValue = speed / path.Length;

            t += stepValue * dt;

            if (t >= 1.0f)
            {
                t = 1.0f;
                if (callback != null)
                    callback();
            }

            float arc = path.ParameterizeByArcLength(t);

            sceneObject.Position = path.Interpolate(arc);

            Vector3 currentLookAt = lookAt;

            // Time advances only while a blend is under way; once the blended point equals lookAt,
            // the blend ends and its clock resets.
            if (oldLookAt != lookAt)
            {
                time += dt;
                currentLookAt = Vector3.Lerp(oldLookAt, currentLookAt, MathHelper.Clamp(time * lerpLookAtTime, 0, 1));

                if (currentLookAt == lookAt)
                {
                    oldLookAt = lookAt;
                    time = 0;
                }
            }

            if (faceSpline)
                RotateToSpline(sceneObject);
            else
            {
                // Skipped when the object sits on the target, where there is no direction to look
                // along.
                if (sceneObject.Position != currentLookAt)
                {
                    Vector3 up = Vector3.UnitY;
                    Matrix result = Matrix.Identity;

                    Matrix.CreateLookAt(ref sceneObject.Position, ref currentLookAt, ref up, out result);
                    sceneObject.Rotation = Quaternion.CreateFromRotationMatrix(Matrix.Invert(result));
                }
            }
        }

        public override string ToString()
        {
            return "SplineLookAtController";
        }

        public override void DoSerialise(BinaryWriter bw)
        {
            path.Serialise(bw);
            // A flag comes before the optional velocity spline so the reader knows whether one
            // follows; rotateVelocity and LerpLookAtTime are not written.
            bool hasVSpline = !(velocitySpline == null);
            bw.Write(hasVSpline);
            if (hasVSpline)
            {
                velocitySpline.Serialise(bw);
            }

            bw.Write(velocity);

            VectorWriter.Write3(bw, ref lookAt);
            bw.Write(faceSpline);
        }

        protected override void DoDeSerialise(BinaryReader br)
        {
            path = Spline.DeSerialise(br);
            bool hasVSpline = br.ReadBoolean();
            if (hasVSpline)
            {
                velocitySpline = Spline.DeSerialise(br);
            }
            else
                velocitySpline = null;
            velocity = br.ReadSingle();
            lookAt = VectorReader.Read3(br);
            faceSpline = br.ReadBoolean();
        }
    }
}
