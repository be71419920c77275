/*
 * Emits particles from a box: each particle gets a random velocity that deviates from a forward
 * axis and a random start point inside a box whose half-extents are size times the particle scale,
 * and the base emitter then finishes it. Clone copies the box settings through a private
 * constructor. Serialise and DeSerialise write and read them in a fixed order.
 */
using System;

using Belvavio.Engine.Core;
using Microsoft.Xna.Framework;
using Belvavio.Engine.Physics;
using Belvavio.Engine.Util;
using System.IO;
using Belvavio.Engine.Graphics;


namespace Belvavio.Engine.Graphics
{
	class BoxEmitter : ParticleEmitter
	{
		protected bool solid = true;
		public bool Solid
		{
			get { return solid; }
			set { solid = value; }
		}

		protected float angle = MathHelper.Pi;
		public float Angle
		{
			get { return angle; }
			set { angle = value; }
		}

		protected Vector3 size = Vector3.One * 0.1f;
		public Vector3 Size
		{
			get { return size; }
			set { size = value; }
		}

		public static Random rnd = new Random();
		/// <summary>
		/// Used by Clone, so a clone carries the base emitter state plus this box's solid, angle
		/// and size.
		/// </summary>
		private BoxEmitter(BoxEmitter source)
			: base(source)
		{
			solid = source.solid;
			angle = source.angle;
			size = source.size;
		}

		public BoxEmitter() : base()
		{
		}

		public BoxEmitter(string name) : base (name)
		{
		}

		public BoxEmitter(string name, Vector3 size, float angle, bool solid)
			: base(name)
		{
			this.size = size;
			this.angle = angle;
			this.solid = solid;
		}

		/// <summary>
		/// With inheritPosition set, velocity and position stay in the emitter's local frame (Z
		/// forward, Y up); otherwise velocity uses the world forward and up, and the position is
		/// rotated and offset into world space below.
		/// </summary>
		public override void GenerateParticle(ref Particle particle, float dt)
		{
			float u = Rand.Unit();

			if (inheritPosition)
			{
				particle.Velocity = SpecialMath.RandomDeviant(u * angle, Vector3.UnitZ, Vector3.UnitY);
			}
			else
			{
				particle.Velocity = SpecialMath.RandomDeviant(u * angle, WorldTransform.Forward, WorldTransform.Up);
			}


			// Force starts equal to the initial velocity.
			particle.Force.X = particle.Velocity.X;
			particle.Force.Y = particle.Velocity.Y;
			particle.Force.Z = particle.Velocity.Z;

			Vector3 scaledSize = size* particleScale;
			float v = Rand.Unit();
			float w = Rand.Unit();

			// Each axis is uniform between minus and plus the scaled half-size: with size 0.1,
			// particleScale 2 and a random value of 0.75, X = -0.2 + 0.75 * 0.4 = 0.1.
			particle.Position = new Vector3(
				-scaledSize.X + u * 2.0f * scaledSize.X,
				-scaledSize.Y + v * 2.0f * scaledSize.Y,
				-scaledSize.Z + w * 2.0f * scaledSize.Z);

			if (!inheritPosition)
			{
					particle.Position = Vector3.Transform(particle.Position, DerivedRotation);
					particle.Position = particle.Position + WorldPosition;
			}
			particle.Rotation = 0;
			base.GenerateParticle(ref particle, dt);
		}

		public override string ToString()
		{
			return "BoxEmitter";
		}


				/// <summary>
				/// Writes solid, angle and then size; DeSerialise must read the same three fields
				/// in this order, or every later value is misread.
				/// </summary>
				protected override void Serialise(BinaryWriter bw)
				{
						bw.Write(solid);
						bw.Write(angle);
						VectorWriter.Write3(bw, ref size);
				}

				protected override void DeSerialise(BinaryReader br)
				{
						solid = br.ReadBoolean();
						angle = br.ReadSingle();
						VectorReader.Read3(br, ref size);
				}

				public override void Render()
				{
						base.Render();
				}

		public override ParticleEmitter Clone()
		{
			return new BoxEmitter(this);
		}
	}
}
