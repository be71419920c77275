using System;
using Microsoft.Xna.Framework;
using System.IO;
using Microsoft.Xna.Framework.Graphics;

namespace Belvavio.Engine.Graphics
{
    class SpiralEmitter2 : ParticleEmitter
    {
        /// <summary>
        /// Gets or sets the angle of the spiral from its derived rotation.
        /// </summary>
        public Single Angle { get { return angle; } set { angle = value; } }

        /// <summary>
        /// Gets or sets the initial range from the emitters derived position where particles start generating from.
        /// </summary>
        public float StartRadius { get { return startRadius; } set { startRadius = value; } }

        /// <summary>
        /// Gets or sets how many units the start radius increaes (in Y axis) per second.
        /// </summary>
        public float RadialSpeed { get { return radialSpeed; } set { radialSpeed = value; } }

        /// <summary>
        /// Gets or sets how many units to move away from the emitter's derived position (in Z axis) per second.
        /// </summary>
        public float OffsetSpeed { get { return offsetSpeed; } set { offsetSpeed = value; } }

        /// <summary>
        /// Gets or sets how many radians the particle moves around the spiral per second.
        /// </summary>
        public float AngularSpeed { get { return angularSpeed; } set { angularSpeed = value; } }

        /// <summary>
        /// The angle at which the particle resets to its initial state (MathHelper.TwoPi represents full revolution).
        /// </summary>
        public float MaxAngle { get { return maxAngle; } set { maxAngle = value; } }
        /// <summary>
        /// Spiral angle in radians relative to the emitter's derived rotation (or transform).
        /// </summary>
        private float angle = MathHelper.Pi;

        protected float radialSpeed;
        protected float offsetSpeed;
        protected float angularSpeed;
        /// <summary>
        /// Initial radius at which to generate particles from at its derived position.
        /// </summary>
        protected float startRadius = 1.0f;
        private float offset;
        private float radius;

        private float maxAngle = MathHelper.TwoPi;

        private float ang;
        private float lastAng;
        private float lastRadius;
        private float lastOffset;

        private float angStep;
        private float radiusStep;
        private float offsetStep;

        private Vector3 lastParticlePosition;

        /// <summary>
        /// Initializes a new instance of the SpiralEmitter2 class.
        /// </summary>
        private SpiralEmitter2(SpiralEmitter2 source) : base(source)
        {
            this.angle = source.angle;
            this.angularSpeed = source.angularSpeed;
            this.startRadius = source.startRadius;
            this.radialSpeed = source.radialSpeed;
            this.maxAngle = source.maxAngle;
            this.offsetSpeed = source.offsetSpeed;
        }

        /// <summary>
        /// Initializes a new instance of the SpiralEmitter2 class.
        /// </summary>
        public SpiralEmitter2():base()
        {}

        /// <summary>
        /// Initializes a new instance of the SpiralEmitter2 class.
        /// </summary>
        public SpiralEmitter2(string name): base(name)
        {}

        /// <summary>
        /// Initializes a new instance of the SpiralEmitter2 class.
        /// </summary>
        public SpiralEmitter2(string name, Single angle, Single angularSpeed, Single maxAngle, Single radius, Single radialSpeed, Single offsetSpeed)
            : base(name)
        {
            this.angle = angle;
            this.angularSpeed = angularSpeed;
            this.maxAngle = maxAngle;
            this.startRadius = radius;
            this.radialSpeed = radialSpeed;
            this.offsetSpeed = offsetSpeed;
            this.radius = this.startRadius;
        }

        public override void GenerateParticle(ref Particle particle, float dt)
        {
            // Each particle in a frame steps from last frame's spiral state towards the current
            // one, which spreads the particles of one update along the arc instead of stacking
            // them.
            float angle = (lastAng += angStep);
            float radius = (lastRadius += radiusStep);
            float offset = (lastOffset += offsetStep);
            particle.Position.X = radius * (float)Math.Cos((double)angle);
            particle.Position.Y = radius * (float)Math.Sin((double)angle);
            particle.Position.Z = -offset;

            if (!inheritPosition)
            {
                // This is the rotation-matrix form of the derived rotation quaternion, applied to
                // the spiral-local position before adding the world position.
                float x = DerivedRotation.X + DerivedRotation.X;
                float y = DerivedRotation.Y + DerivedRotation.Y;
                float z = DerivedRotation.Z + DerivedRotation.Z;
                float wx = DerivedRotation.W * x;
                float wy = DerivedRotation.W * y;
                float wz = DerivedRotation.W * z;
                float xx = DerivedRotation.X * x;
                float xy = DerivedRotation.X * y;
                float xz = DerivedRotation.X * z;
                float yy = DerivedRotation.Y * y;
                float yz = DerivedRotation.Y * z;
                float zz = DerivedRotation.Z * z;

                float vx = particle.Position.X * (1f - yy - zz)
                        + particle.Position.Y * (xy - wz)
                        + particle.Position.Z * (xz + wy);
                float vy = particle.Position.X * (xy + wz)
                        + particle.Position.Y * (1f - xx - zz)
                        + particle.Position.Z * (yz - wx);
                float vz = particle.Position.X * (xz - wy)
                        + particle.Position.Y * (yz + wx)
                        + particle.Position.Z * (1f - xx - yy);

                particle.Position.X = vx + WorldPosition.X;
                particle.Position.Y = vy + WorldPosition.Y;
                particle.Position.Z = vz + WorldPosition.Z;
            }

            // The direction comes from the previously generated particle, which makes the velocity
            // tangent to the spiral. Two equal positions give a zero vector, and normalising it
            // yields NaN.
            particle.Velocity = particle.Position - lastParticlePosition;
            Vector3.Normalize(ref particle.Velocity, out particle.Velocity);

            particle.Force.X = particle.Velocity.X;
            particle.Force.Y = particle.Velocity.Y;
            particle.Force.Z = particle.Velocity.Z;

            lastParticlePosition = particle.Position;
            base.GenerateParticle(ref particle, dt);
        }

        public override void Update()
        {
            base.Update();

            // The spiral restarts only once it has passed maxAngle while particles are being
            // spawned. With the default of TwoPi, that is one full revolution.
            if (spawnCount > 0 && ang > maxAngle)
            {
                ang = 0.0f;
                offset = 0.0f;
                radius = startRadius;
                lastRadius = startRadius;
                lastAng = 0.0f;
                lastOffset = 0.0f;
            }
            lastRadius = radius;
            lastAng = ang;
            lastOffset = offset;
            radius += radialSpeed * DeltaTimeSeconds;
            offset += offsetSpeed * DeltaTimeSeconds;
            ang += angularSpeed * DeltaTimeSeconds;

            // The angle, offset and radius steps are current minus last, so they all carry the
            // same sign as their speeds.
            offsetStep = offset - lastOffset;
            radiusStep = radius - lastRadius;
            angStep = ang - lastAng;
        }

        protected override void Serialise(BinaryWriter bw)
        {
            // The field order here must match DeSerialise. Base emitter data is not written.
            bw.Write(angle); 
            bw.Write(angularSpeed);
            bw.Write(startRadius);
            bw.Write(radialSpeed);
            bw.Write(maxAngle);
            bw.Write(offsetSpeed);
        }
        protected override void DeSerialise(BinaryReader br)
        {
            angle = br.ReadSingle(); 
            angularSpeed = br.ReadSingle();
            startRadius = br.ReadSingle();
            radialSpeed = br.ReadSingle();
            maxAngle = br.ReadSingle();
            offsetSpeed = br.ReadSingle();
        }

        public override ParticleEmitter Clone()
        {
            return new SpiralEmitter2(this);
        }

        public override string ToString()
        {
            return "SpiralEmitter2";
        }
    }
}
