/*
 * Moves a scene object along a path spline at a speed that a second spline can scale, and stores
 * its settings in binary. Update advances a normalised arc-length progress t kept in the base
 * controller, places the object at the matching path point and turns it. GetTime predicts the
 * run's length with the same scaling, and DoDeSerialise must read fields in DoSerialise's order.
 */
using System;
using Microsoft.Xna.Framework;
using System.IO;
using Belvavio.Engine.Graphics;

namespace Belvavio.Engine.Core
{
	/// <summary>
	/// Spline controller whose speed along the path is scaled by a velocity spline
	/// </summary>
	internal class SplineVelocityController : SplineController
	{
		private Spline velocitySpline;
		public Spline VelocitySpline { get { return velocitySpline; } set { velocitySpline = value; } }

		public SplineVelocityController()
		{
			faceSpline = true;
		}

		public SplineVelocityController(Spline path, Spline velocitySpline, bool faceSpline)
		{
			this.faceSpline = faceSpline;
			this.path = path;
			this.velocitySpline = velocitySpline;
		}

		public override void Update(SceneObject sceneObject, float dt)
		{
			// Once t is clamped to 1 the run is over, so this return also keeps the callback below
			// from firing again on later frames.
			if (path == null || t == 1f)
			{
				return;
			}

			if (t == 0f && path is RotationSpline)
			{
				sceneObject.Rotation = (path as RotationSpline).GetRotation(0);
			}

			float currentVelocity = velocity;
			if (velocitySpline != null)
			{
				// The velocity spline's Z component, read at the same arc-length progress, is the
				// speed factor, with its sign dropped.
				currentVelocity *= Math.Abs(velocitySpline.InterpolateByArcLength(t).Z);
			}

			// Speed over path length gives progress per unit of dt: velocity 5, factor 2, length
			// 10 and dt 0.1 give stepValue 1, so t rises by 0.1.
			stepValue = currentVelocity / path.Length;
			t += stepValue * dt;
			if (t >= 1f)
			{
				t = 1f;
				if (callback != null)
				{
					callback();
				}
			}

			float parameter = path.ParameterizeByArcLength(t);
			sceneObject.Position = path.Interpolate(parameter);

			if (faceSpline)
			{
				RotateToSpline(sceneObject);
			}
			else if (path is RotationSpline)
			{
				Quaternion targetRotation = (path as RotationSpline).InterpolateRotation(parameter);
				sceneObject.Rotation = Quaternion.Slerp(sceneObject.Rotation, targetRotation, MathHelper.Clamp(dt * rotateVelocity, 0f, 1f));
			}
		}

		public override float GetTime()
		{
			if (velocitySpline == null)
			{
				return path.Length / velocity;
			}
			return GetScaledTime();
		}

		private float GetScaledTime()
		{
			const int samples = 100;
			float inverseScaleSum = 0f;
			for (int i = 0; i < samples; i++)
			{
				float s = (i + 0.5f) / samples;
				// Midpoint samples of the inverse factor, since slow stretches take longer; a
				// constant factor of 2 averages 0.5 and halves the plain time.
				inverseScaleSum += 1f / Math.Abs(velocitySpline.InterpolateByArcLength(s).Z);
			}
			return path.Length / velocity * inverseScaleSum / samples;
		}

		public override string ToString()
		{
			return "SplineVelocityController";
		}

		public override void DoSerialise(BinaryWriter bw)
		{
			path.Serialise(bw);
			// The velocity spline may be unset (Update then keeps the plain velocity).
			bw.Write(velocitySpline != null);
			if (velocitySpline != null)
			{
				velocitySpline.Serialise(bw);
			}
			bw.Write(velocity);
			bw.Write(faceSpline);
			bw.Write(rotateVelocity);
		}

		protected override void DoDeSerialise(BinaryReader br)
		{
			// Any path type written by DoSerialise can be read back here.
			path = Spline.DeSerialise(br);
			if (br.ReadBoolean())
			{
				velocitySpline = Spline.DeSerialise(br);
			}
			velocity = br.ReadSingle();
			faceSpline = br.ReadBoolean();
			rotateVelocity = br.ReadSingle();
		}
	}
}
