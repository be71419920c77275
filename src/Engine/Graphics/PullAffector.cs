using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Belvavio.Engine.Util;

namespace Belvavio.Engine.Graphics
{
    /// <summary>
    /// An affector which pulls particles to a specified particle while it's in range.
    /// </summary>
    public class PullAffector : ParticleAffector
    {
        bool applyScale;
        bool applyColors;

        Vector4 color0, color1;
        Vector2 scale0, scale1;

        protected float minDist2; // Minimum squared distance for a particle to be killed
        protected float force; // Pull force
        protected Vector3 pullOffset; // Offset from the emitter position to pull to

        /// <summary>
        /// Returns the true/false value of interpolating colors.
        /// </summary>
        public bool AnimateColor
        {
            get { return applyColors; }
            set { applyColors = value; }
        }

        /// <summary>
        /// Returns the true/false value of interpolating scale.
        /// </summary>
        public bool AnimateScale
        {
            get { return applyScale; }
            set { applyScale = value; }
        }

        /// <summary>
        /// The starting color. Only used if interpolating.
        /// </summary>
        public Vector4 Color0
        {
            get { return color0; }
            set { color0 = value; }
        }

        /// <summary>
        /// Ending color.
        /// </summary>
        public Vector4 Color1
        {
            get { return color1; }
            set { color1 = value; }
        }

        /// <summary>
        /// Starting scale.
        /// </summary>
        public Vector2 Scale0
        {
            get { return scale0; }
            set { scale0 = value; }
        }

        /// <summary>
        /// Ending scale.
        /// </summary>
        public Vector2 Scale1
        {
            get { return scale1; }
            set { scale1 = value; }
        }

        /// <summary>
        /// Minimum squared distance for a particle to be killed.
        /// </summary>
        public float MinDistanceSquared
        {
            get { return minDist2; }
            set { minDist2 = value; }
        }

        /// <summary>
        /// The force pulling particles.
        /// </summary>
        public float Force
        {
            get { return force; }
            set { force = value; }
        }

        /// <summary>
        /// Offset from the emitter position to pull to.
        /// </summary>
        public Vector3 PullOffset
        {
            get { return pullOffset; }
            set { pullOffset = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PullAffector"/> class.
        /// </summary>
        public PullAffector()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PullAffector"/> class.
        /// </summary>
        /// <param name="name">The name of the affector.</param>
        public PullAffector(String name)
            : base(name)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PullAffector"/> class.
        /// </summary>
        /// <param name="source">The source.</param>
        private PullAffector(PullAffector source)
            : base(source)
        {
            this.applyScale = source.applyScale;
            this.applyColors = source.applyColors;
            this.color0 = source.color0;
            this.color1 = source.color1;
            this.scale0 = source.scale0;
            this.scale1 = source.scale1;
            this.force = source.force;
            this.pullOffset = source.pullOffset;
            this.minDist2 = source.minDist2;
        }

        /// <summary>
        /// Pulls toward emitter 0's parent plus pullOffset. Only live particles tagged with this
        /// affector's id are changed.
        /// </summary>
        public override void Apply(Particle[] particles, float dt, ParticleSystem system)
        {
            ParticleEmitter myEmitter = system.GetEmitter(0);
            SceneObject parentObject = myEmitter.Parent;

            Vector3 targetPos = parentObject.WorldPosition + this.pullOffset;

            for ( int i = 0; i < particles.Length; i++ )
            {
                if (particles[i].AffectorId == this.id && particles[i].Alive)
                {
                    // Normalised age from 0 to 1. For example, Age 0.5 with LifeTime 2 gives t =
                    // 0.25, used for the colour and scale lerps.
                    float t = particles[i].Age / particles[i].LifeTime;

                    Vector3 diff = targetPos - particles[i].Position;
                    float distanceSquared = diff.LengthSquared();
                    // Skipping near-zero distances avoids normalising a zero vector, which would
                    // produce NaN components.
                    if (distanceSquared > float.Epsilon)
                    {
                        if (distanceSquared < this.minDist2)
                            particles[i].Age = float.MaxValue; // Kill it

                        diff.Normalize();
                        // Acceleration is force × dt along the unit direction, so the pull
                        // strength does not depend on distance.
                        particles[i].Velocity = particles[i].Velocity + diff * (this.force * dt);
                    }

                    if (applyColors)
                    {
                        particles[i].Color.X = (color1.X - color0.X) * t + color0.X;
                        particles[i].Color.Y = (color1.Y - color0.Y) * t + color0.Y;
                        particles[i].Color.Z = (color1.Z - color0.Z) * t + color0.Z;
                        particles[i].Color.W = (color1.W - color0.W) * t + color0.W;
                    }

                    if (applyScale)
                    {
                        // Scale factors multiply StartSize, they do not replace it. For example,
                        // scale0 = 1, scale1 = 0 and t = 0.5 give half the start size.
                        particles[i].Size.X = particles[i].StartSize.X * ((scale1.X - scale0.X) * t + scale0.X);
                        particles[i].Size.Y = particles[i].StartSize.Y * ((scale1.Y - scale0.Y) * t + scale0.Y);
                    }
                }
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return "PullAffector";
        }

        /// <summary>
        /// Serialises the affector data into the BinaryWriter.
        /// </summary>
        /// <param name="bw">The BinaryWriter.</param>
        public override void Serialise(BinaryWriter bw)
        {
            // The field order is the file format and must stay identical in DeSerialise.
            bw.Write(this.applyColors);
            bw.Write(this.applyScale);
            bw.Write(this.force);
            bw.Write(this.minDist2);
            VectorWriter.Write3(bw, ref this.pullOffset);
            VectorWriter.Write2(bw, ref this.scale0);
            VectorWriter.Write2(bw, ref this.scale1);
            VectorWriter.Write4(bw, ref this.color0);
            VectorWriter.Write4(bw, ref this.color1);
        }

        /// <summary>
        /// DeSerialises the affector from the BinaryReader.
        /// </summary>
        /// <param name="br">The BinaryReader.</param>
        public override void DeSerialise(BinaryReader br)
        {
            this.applyColors = br.ReadBoolean();
            this.applyScale = br.ReadBoolean();
            this.force = br.ReadSingle();
            this.minDist2 = br.ReadSingle();
            VectorReader.Read3(br, ref this.pullOffset);
            VectorReader.Read2(br, ref this.scale0);
            VectorReader.Read2(br, ref this.scale1);
            VectorReader.Read4(br, ref this.color0);
            VectorReader.Read4(br, ref this.color1);
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>
        /// A copy of the affector.
        /// </returns>
        public override ParticleAffector Clone()
        {
            return new PullAffector(this);
        }
    }
}
