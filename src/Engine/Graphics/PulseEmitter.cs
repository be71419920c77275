/*
 * Emits each batch as an evenly spaced ring of particles in the XZ plane around the emitter, each
 * moving and pushed straight outward. The base Update sets the batch size, and this class's Update
 * turns it into an angle step. Every GenerateParticle call places one particle on the ring,
 * advances the angle, and lets the base class scale its motion.
 */
using System;
using Microsoft.Xna.Framework;

namespace Belvavio.Engine.Graphics
{
    class PulseEmitter : ParticleEmitter
    {
        protected float radius = 1.0f;

        private float ang;
        private float deltaAngle;

        public float Radius
        {
            get { return radius; }
            set { radius = value; }
        }
        
        private PulseEmitter(PulseEmitter source)
            : base(source)
        {
            radius = source.radius;
        }

        public PulseEmitter()
            : base()
        {
        }

        public PulseEmitter(string name)
            : base(name)
        {
        }

        public PulseEmitter(string name, float radius)
            : base(name)
        {
            this.radius = radius;
        }

        /// <summary>
        /// Velocity and Force take the unit outward direction from the ring position before any
        /// world offset is added, so the base class's speed and thrust act radially.
        /// </summary>
        public override void GenerateParticle(ref Particle particle, float dt)
        {
            particle.Position.X = radius * (float)Math.Cos(ang);
            particle.Position.Z = radius * (float)Math.Sin(ang);
            particle.Position.Y = 0;
            Vector3.Normalize(ref particle.Position, out particle.Velocity);
            particle.Force = particle.Velocity;

            // Without inheritPosition the ring is centred on the emitter's world position; with
            // it, the particle starts at the origin and the base links it to this emitter.
            if (!inheritPosition)
            {
                particle.Position.X += WorldPosition.X;
                particle.Position.Y += WorldPosition.Y;
                particle.Position.Z += WorldPosition.Z;
            }
            else
            {
                particle.Position = Vector3.Zero;
            }

            particle.Rotation = ang;

            ang += deltaAngle;

            base.GenerateParticle(ref particle, dt);
        }

        public override void Update()
        {
            base.Update();

            // Runs after every base Update while particles of the batch remain, so the step
            // divides the full circle by the remaining count and the angle restarts at 0: a batch
            // of 4 gives angles 0, π/2, π and 3π/2.
            if (spawnCount > 0)
            {
                deltaAngle = MathHelper.TwoPi / SpawnCount;
                ang = 0;
            }
        }

        #region Serialisation

        /// <summary>
        /// Radius is written after all base fields, and DeSerialise reads it back from the same
        /// place.
        /// </summary>
        protected override void Serialise(System.IO.BinaryWriter bw)
        {
            bw.Write(radius);
        }

        protected override void DeSerialise(System.IO.BinaryReader br)
        {
            radius = br.ReadSingle();
        }

        public override ParticleEmitter Clone()
        {
            return new PulseEmitter(this);
        }

        public override string ToString()
        {
            return "PulseEmitter";
        }

        #endregion
    }
}
