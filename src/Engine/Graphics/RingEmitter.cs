/*
 * Spawns particles on a circle of the set radius in the emitter's local XY plane, each at a random
 * angle and moving straight outward from the centre. GenerateParticle picks the point and may
 * rotate it into camera or world orientation. It then turns the point's direction into a unit
 * velocity and force and places the particle relative to the world position unless positions are
 * inherited, before handing it to the base emitter. Only the radius is saved and cloned here.
 */
using System;
using Belvavio.Engine.Core;

using Microsoft.Xna.Framework;
using System.IO;
using Microsoft.Xna.Framework.Graphics;
using Belvavio.Engine.Physics;

namespace Belvavio.Engine.Graphics
{
    class RingEmitter : Graphics.ParticleEmitter
    {
        public float Radius { get { return radius; } set { radius = value; } } 
        /// <summary>
        /// Defaults to 1 for emitters built without a radius.
        /// </summary>
        protected float radius = 1;

        public RingEmitter()
        {

        }

        public RingEmitter(string name)
            : base(name)
        {

        }

        public RingEmitter(string name, float radius)
            : base(name)
        {
            this.radius = radius;
        }


        /// <summary>
        /// Used only by Clone: base(source) copies the shared emitter settings and this copies the
        /// radius.
        /// </summary>
        private RingEmitter(RingEmitter source)
            : base(source)
        {
            radius = source.radius;
        }

        public override void GenerateParticle(ref Particle particle, float dt)
        {
            // Scales Rand.Unit() by 2π to pick the spawn angle; for example 0.25 gives π/2, so
            // with radius 2 the point is (0, 2, 0).
            float ang = Rand.Unit() * MathHelper.TwoPi;
            float x = radius * (float)Math.Cos(ang);
            float y = radius * (float)Math.Sin(ang);
            float z = 0;

            // Expands the quaternion into a 3x3 rotation matrix and multiplies the point by it,
            // tilting the ring by Rotation; the doubled components q2x..q2z supply the 2xy and 2wz
            // style terms of that matrix.
            if (FaceCamera)
            {
                float q2x = Rotation.X + Rotation.X;
                float q2y = Rotation.Y + Rotation.Y;
                float q2z = Rotation.Z + Rotation.Z;

                float q0q2x = Rotation.W * q2x;
                float q0q2y = Rotation.W * q2y;
                float q0q2z = Rotation.W * q2z;

                float q1q2x = Rotation.X * q2x;
                float q1q2y = Rotation.X * q2y;
                float q1q2z = Rotation.X * q2z;

                float q2q2y = Rotation.Y * q2y;
                float q2q2z = Rotation.Y * q2z;

                float q3q3z = Rotation.Z * q2z;

                float vx = x * (1 - q2q2y - q3q3z) + y * (q1q2y - q0q2z) + z * (q1q2z + q0q2y);
                float vy = x * (q1q2y + q0q2z) + y * (1 - q1q2x - q3q3z) + z * (q2q2z - q0q2x);
                float vz = x * (q1q2z - q0q2y) + y * (q2q2z + q0q2x) + z * (1 - q1q2x - q2q2y);

                x = vx;
                y = vy;
                z = vz;
            }
            else if (!inheritRotation)
            {
                // Without camera facing, the derived world rotation turns the ring unless rotation
                // is inherited, using the same matrix expansion as above.
                float q2x = DerivedRotation.X + DerivedRotation.X;
                float q2y = DerivedRotation.Y + DerivedRotation.Y;
                float q2z = DerivedRotation.Z + DerivedRotation.Z;

                float q0q2x = DerivedRotation.W * q2x;
                float q0q2y = DerivedRotation.W * q2y;
                float q0q2z = DerivedRotation.W * q2z;

                float q1q2x = DerivedRotation.X * q2x;
                float q1q2y = DerivedRotation.X * q2y;
                float q1q2z = DerivedRotation.X * q2z;
                float q2q2y = DerivedRotation.Y * q2y;
                float q2q2z = DerivedRotation.Y * q2z;
                float q3q3z = DerivedRotation.Z * q2z;

                float vx = x * (1 - q2q2y - q3q3z) + y * (q1q2y - q0q2z) + z * (q1q2z + q0q2y);
                float vy = x * (q1q2y + q0q2z) + y * (1 - q1q2x - q3q3z) + z * (q2q2z - q0q2x);
                float vz = x * (q1q2z - q0q2y) + y * (q2q2z + q0q2x) + z * (1 - q1q2x - q2q2y);

                x = vx;
                y = vy;
                z = vz;
            }

            // Normalising the rotated point gives the outward direction, so the velocity set here
            // has length 1 whatever the radius; the (0, 2, 0) example yields (0, 1, 0).
            float lengthSquared = x*x + y*y + z*z;
            float inverseLength = 1 / (float)Math.Sqrt(lengthSquared);

            particle.Velocity.X = x * inverseLength;
            particle.Velocity.Y = y * inverseLength;
            particle.Velocity.Z = z * inverseLength;

            particle.Force.X = particle.Velocity.X;
            particle.Force.Y = particle.Velocity.Y;
            particle.Force.Z = particle.Velocity.Z;


            // With inherited positions the particle stays in emitter-local space; otherwise the
            // world position is added here.
            if (!inheritPosition)
            {
                particle.Position.X = x + WorldPosition.X;
                particle.Position.Y = y + WorldPosition.Y;
                particle.Position.Z = z + WorldPosition.Z;
            }
            else
            {
                particle.Position.X = x;
                particle.Position.Y = y;
                particle.Position.Z = z;
            }

            // Keeps the spawn angle from before any camera or world rotation.
            particle.Rotation = ang;   

             
            base.GenerateParticle(ref particle,dt);
        }

        public override void Update()
        {
            base.Update();
           
        }

        /// <summary>
        /// Writes a single float, which DeSerialise must read back in the same place.
        /// </summary>
        protected override void Serialise(BinaryWriter bw)
        {
            bw.Write(radius);
        }

        protected override void DeSerialise(BinaryReader br)
        {
            radius = br.ReadSingle();
        }

        public override Graphics.ParticleEmitter Clone()
        {
			return new RingEmitter(this);
        }

        public override string ToString()
        {
            return "RingEmitter";
        }

    }
}
