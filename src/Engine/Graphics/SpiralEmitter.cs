/*
 * Spawns particles along a spiral that winds outward and along the local Z axis over time. Update
 * advances a running angle, radius and offset by their per-second speeds and records how far each
 * moved this frame. GenerateParticle places each new particle one such step past the previous one,
 * so consecutive spawns trace the curve. Once the angle passes MaxAngle, the spiral restarts at
 * angle zero and StartRadius. Only the six configuration values are saved and cloned, not the
 * running state.
 */
using System;
using System.IO;

using Belvavio.Engine.Core;
using Belvavio.Engine.Physics;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Belvavio.Engine.Graphics
{
    class SpiralEmitter : Graphics.ParticleEmitter
    {
        protected float radialSpeed;
        protected float offsetSpeed;
        protected float angularSpeed;
        /// <summary>
        /// offset, radius and ang are the spiral's running position, advanced by Update; the last*
        /// fields hold the point the next spawn builds on, and the *Step fields hold one frame's
        /// advance.
        /// </summary>
        float offset;
        float radius;
        float ang;
        float lastAng;
        float lastRadius;
        float lastOffset;

        float angStep;
        float radiusStep;
        float offsetStep;

        /// <summary>
        /// Angle is the spread passed to RandomDeviant for particle velocity, not the spiral's
        /// running angle ang.
        /// </summary>
        public float Angle { get { return angle; } set { angle = value; } }
        public float StartRadius { get { return startRadius; } set { startRadius = value; } }
        public float RadialSpeed { get { return radialSpeed; } set { radialSpeed = value; } }
        public float OffsetSpeed { get { return offsetSpeed; } set { offsetSpeed = value; } }
        public float AngularSpeed { get { return angularSpeed; } set { angularSpeed = value; } }
        public float MaxAngle { get { return maxAngle; } set { maxAngle = value; } }

        float angle = MathHelper.Pi;
        protected float startRadius = 1;
        float maxAngle = MathHelper.TwoPi;

        /// <summary>
        /// Copies configuration only, so the clone's running radius, angle and offset start at zero
        /// rather than at StartRadius.
        /// </summary>
        private SpiralEmitter(SpiralEmitter source)
            : base(source)
		{
			angle = source.angle;
			angularSpeed = source.angularSpeed;
			startRadius = source.startRadius;
			radialSpeed = source.radialSpeed;
			maxAngle = source.maxAngle;
			offsetSpeed = source.offsetSpeed;
		}

        public SpiralEmitter()
        {

        }

        public SpiralEmitter(string name)
            : base(name)
        {
        }
        public SpiralEmitter(string name, float angle , float angularSpeed , float maxAngle , float radius , float radialSpeed , float offsetSpeed )
            : base(name)
        {
            this.angle = angle; 
            this.angularSpeed = angularSpeed;
            this.maxAngle = maxAngle;
            this.startRadius = radius;
            this.radialSpeed = radialSpeed;
            this.offsetSpeed = offsetSpeed;
            // Only this constructor starts the running radius at StartRadius; the other
            // constructors leave it at zero.
            this.radius = startRadius;
        }

        public override void GenerateParticle(ref Particle particle, float dt)
        {

            // Each call moves one step past the last spawned point and stores the result: the
            // first spawn after Update lands on the current running value, and a second spawn in
            // the same frame lands a step further.
            float ang = lastAng + angStep;
            lastAng = ang;

            // This local radius shadows the field of the same name.
            float radius = lastRadius + radiusStep;
            lastRadius = radius;

            float offset = lastOffset + offsetStep;
            lastOffset = offset;

            // With inherited positions the velocity deviates about local Z with Y as up; otherwise
            // it deviates about the world transform's forward and up.
            if (inheritPosition)
                particle.Velocity = Engine.Physics.SpecialMath.RandomDeviant(angle, Vector3.UnitZ, Vector3.UnitY);
            else
                particle.Velocity = Engine.Physics.SpecialMath.RandomDeviant(angle, WorldTransform.Forward, WorldTransform.Up);

            particle.Force.X = particle.Velocity.X;
            particle.Force.Y = particle.Velocity.Y;
            particle.Force.Z = particle.Velocity.Z;


            // For example, radius 2, ang π/2 and offset 0.5 give the local position (0, 2, 0.5).
            particle.Position.X = radius * (float)Math.Cos(ang);
            particle.Position.Y = radius * (float)Math.Sin(ang);
            particle.Position.Z = offset;

            // Moving into world space depends on inheritPosition here, not inheritRotation: the
            // same quaternion-to-matrix product as the ring emitter, followed by adding the world
            // position.
            if (!inheritPosition)
            {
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

                float x = particle.Position.X * (1 - q2q2y - q3q3z) + particle.Position.Y * (q1q2y - q0q2z) + particle.Position.Z * (q1q2z + q0q2y);
                float y = particle.Position.X * (q1q2y + q0q2z) + particle.Position.Y * (1 - q1q2x - q3q3z) + particle.Position.Z * (q2q2z - q0q2x);
                float z = particle.Position.X * (q1q2z - q0q2y) + particle.Position.Y * (q2q2z + q0q2x) + particle.Position.Z * (1 - q1q2x - q2q2y);

                particle.Position.X = x + WorldPosition.X;
                particle.Position.Y = y + WorldPosition.Y;
                particle.Position.Z = z + WorldPosition.Z;
            }




            base.GenerateParticle(ref particle, dt);
            
        }

        public override void Update()
        {
            base.Update();

            // The wrap check runs before advancing and only once particles have spawned. For
            // example, with angularSpeed 2 and 0.5 s frames, ang reaches 7 after seven updates,
            // which is past 2π, so the eighth update resets to angle 0 and StartRadius and then
            // advances to 1.
            if (this.spawnCount > 0 && ang > maxAngle)
            {
                ang = 0;
                offset = 0;
                radius = startRadius;
                lastRadius = startRadius;
                lastAng = 0;
                lastOffset = 0;
            }

            lastRadius = radius;
            lastAng = ang;
            lastOffset = offset;

            radius += radialSpeed * SceneObject.DeltaTimeSeconds;
            offset += offsetSpeed * SceneObject.DeltaTimeSeconds;
            ang += angularSpeed * SceneObject.DeltaTimeSeconds;


            // The angle, offset and radius steps are current minus last, so they all carry the
            // same sign as their speeds.
            offsetStep = offset - lastOffset;
            radiusStep = radius - lastRadius;
            angStep = ang - lastAng;
        }

        /// <summary>
        /// The write order must match DeSerialise field for field.
        /// </summary>
        protected override void Serialise(BinaryWriter bw)
        {
            bw.Write(angle);
            bw.Write(angularSpeed);
            bw.Write(startRadius);
            bw.Write(radialSpeed);
            bw.Write(maxAngle);
            bw.Write(offsetSpeed);
        }

        /// <summary>
        /// Leaves the running radius as it is; it is not reset to the loaded StartRadius.
        /// </summary>
        protected override void DeSerialise(BinaryReader br)
        {
            angle = br.ReadSingle();
            angularSpeed = br.ReadSingle();
            startRadius = br.ReadSingle();
            radialSpeed = br.ReadSingle();
            maxAngle = br.ReadSingle();
            offsetSpeed = br.ReadSingle();
        }

        public override Graphics.ParticleEmitter Clone()
        {
			return new SpiralEmitter(this);
        }
        public override string ToString()
        {
            return "SpiralEmitter";
        }
    }
}
