/*
 * Emits particles from a circle in the emitter's local X–Y plane, either anywhere inside it or on
 * its rim, with velocities deviating from the emitter's forward direction. Its three settings are
 * written and read in the same order: solid, angle, radius.
 */
using System;
using System.IO;

using Microsoft.Xna.Framework;

using Belvavio.Engine.Core;
using Belvavio.Engine.Util;
using Belvavio.Engine.Physics;

namespace Belvavio.Engine.Graphics {
	class CircleEmitter : ParticleEmitter {
		private CircleEmitter(CircleEmitter source) : base(source)	{
			this.solid = source.solid;
			this.angle = source.angle;
			this.radius = source.radius;
		}

		public CircleEmitter() { }

		public CircleEmitter(string name) : base(name) { }

		public CircleEmitter(string name, float radius, float angle, bool solid)
			: base(name) {
			this.angle = angle;
			this.solid = solid;
			this.radius = radius;

		}


		public bool Solid { get { return solid; } set { solid = value; } }
		public float Angle { get { return angle; } set { angle = value; } }
		public float Radius { get { return radius; } set { radius = value; } }

		private float angle = MathHelper.Pi;
		protected float radius = 1;
		private bool solid;




		/// <summary>
		/// The polar angle rad2 is drawn over a full turn. When solid, the distance from the center
		/// is uniform between 0 and radius and the deviation is a random fraction of angle; on the
		/// rim the full angle is passed.
		/// </summary>
		public override void GenerateParticle(ref Particle particle, float dt) {
			float rad2 = Rand.Unit() * (float)(Math.PI * 2);
			if (solid) {

				particle.Velocity = SpecialMath.RandomDeviant(Rand.Unit() * angle, WorldTransform.Forward, WorldTransform.Up);

				float dist = Rand.Unit() * radius;
				particle.Position.X = dist * (float)Math.Cos(rad2);
				particle.Position.Y = dist * (float)Math.Sin(rad2);
				particle.Position.Z = 0;

			} else {
				particle.Velocity = SpecialMath.RandomDeviant(angle, WorldTransform.Forward, WorldTransform.Up);

				particle.Position.X = radius * (float)Math.Cos(rad2);
				particle.Position.Y = radius * (float)Math.Sin(rad2);
				particle.Position.Z = 0;
			}
			// Force starts equal to the velocity.
			particle.Force.X = particle.Velocity.X;
			particle.Force.Y = particle.Velocity.Y;
			particle.Force.Z = particle.Velocity.Z;

			// Without inherited position the local spawn point is rotated by DerivedRotation and
			// moved by WorldPosition into world space; otherwise it is left in local coordinates.
			if (inheritPosition == false) {
				Vector3.Transform(ref particle.Position, ref DerivedRotation, out particle.Position);

				particle.Position.X += WorldPosition.X;
				particle.Position.Y += WorldPosition.Y;
				particle.Position.Z += WorldPosition.Z;
			}

			base.GenerateParticle(ref particle, dt);
		}

		protected override void Serialise(BinaryWriter bw) {
			bw.Write(solid);
			bw.Write(angle);
			bw.Write(radius);
		}

		protected override void DeSerialise(BinaryReader br) {
			solid = br.ReadBoolean();
			angle = br.ReadSingle();
			radius = br.ReadSingle();
		}


		public override ParticleEmitter Clone() {
			return new CircleEmitter(this);
		}

		public override string ToString() {
			return "CircleEmitter";
		}
	}
}
