using System;
using Microsoft.Xna.Framework;
using Belvavio.Engine.Core;
using Belvavio.Engine.Physics;
using System.IO;
namespace Belvavio.Engine.Graphics {
	/// <summary>
	/// A derived particle emitter that generates particles based on a given spline.
	/// </summary>
	internal class SplineEmitter : ParticleEmitter
	{
		private float angle;
		public float Angle { get { return angle; } set { angle = value; } }

		private Spline spline;
		public Spline Spline { get { return spline; } set { spline = value; } }

		/// <summary>
		/// Default constructor
		/// </summary>
		public SplineEmitter() : base()
		{
		}

		/// <summary>
		/// Named constructor
		/// </summary>
		/// <param name="name">The new emitter's assigned name</param>
		public SplineEmitter(string name) : base(name)
		{
		}

		/// <summary>
		/// Fully named constructor
		/// </summary>
		/// <param name="name">The new emitter's assigned name</param>
		/// <param name="angle">The maximum angle deviant from the Y axis.</param>
		/// <param name="spline">The spline to generate emitter positional points on.</param>
		public SplineEmitter(string name, float angle, Spline spline)
			: base(name)
		{
			this.angle = angle;
			this.spline = spline;
		}

		/// <summary>
		/// Intialises a new particle.
		/// </summary>
		public override void GenerateParticle(ref Particle particle, float dt)
		{
			if(spline == null) {
				base.GenerateParticle(ref particle, dt);
				return;
			}

			float randPointOnSpline = Rand.Unit();
			float randDirectionOnSurface = Rand.Unit();


			Vector3 initialPoint = spline.InterpolateByArcLength(randPointOnSpline);
			Vector3 velocity = SpecialMath.RandomDeviant(randDirectionOnSurface * angle, WorldTransform.Forward, WorldTransform.Up);
			particle.Velocity = velocity;
			particle.Force.X = particle.Velocity.X;
			particle.Force.Y = particle.Velocity.Y;
			particle.Force.Z = particle.Velocity.Z;

			particle.Position = initialPoint;
			if(!inheritPosition) {
				particle.Position = Vector3.Transform(particle.Position, DerivedRotation);
				particle.Position = particle.Position + WorldPosition;
			}
			base.GenerateParticle(ref particle, dt);
		}

		/// <summary>
		/// To String.
		/// </summary>
		public override string ToString()
		{ return "SplineEmitter"; }


		/// <summary>
		/// Writes the settings of this spline emitter to disk.
		/// </summary>
		/// <param name="bw">Binary writer.</param>
		protected override void Serialise(System.IO.BinaryWriter bw)
		{
			bw.Write(angle);
			// The spline may be unset; GenerateParticle then leaves the particle to the base emitter.
			bw.Write(spline != null);
			if(spline != null)
				spline.Serialise(bw);
		}


		/// <summary>
		/// Reads the settings of a spline emitter from disk.
		/// </summary>
		/// <param name="br">Binary reader.</param>
		protected override void DeSerialise(System.IO.BinaryReader br)
		{
			angle = br.ReadSingle();
			if(br.ReadBoolean())
				spline = Spline.DeSerialise(br);
		}


		/// <summary>
		/// Returns a linked clone of this emitter.
		/// </summary>
		public override ParticleEmitter Clone()
		{
			return new SplineEmitter(this);
		}


		/// <summary>
		/// Updates this spline emitter.
		/// </summary>
		public override void Update()
		{
			base.Update();
		}


		/// <summary>
		/// Copy constructor used for cloning.
		/// </summary>
		/// <param name="source">The source emitter to copy info from.</param>
		private SplineEmitter(SplineEmitter source) : base(source)
		{
			// Copy.
			angle = source.angle;
			spline = source.spline;
		}
	}
}
