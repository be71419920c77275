/*
 * Animates live particles that carry this affector's id: each call can add a constant force scaled
 * by the time step, and can blend size and color by how far each particle is through its life. The
 * flags choose which effects run. Serialise and DeSerialise share one field order, and Clone
 * copies every setting through the private copy constructor.
 */
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Belvavio.Engine.Util;

namespace Belvavio.Engine.Graphics
{
    public class CommonAffector : ParticleAffector
    {
        private bool applyColors;
        /// <summary>
        /// Sets or gets whether to apply color fading.
        /// </summary>
        public bool AnimateColors
        {
            get { return this.applyColors; }
            set { this.applyColors = value; }
        }

        private bool applyUV;
        /// <summary>
        /// Sets or gets whether to apply UV.
        /// </summary>
        public bool AnimateTexture
        {
            get { return this.applyUV; }
            set { this.applyUV = value; }
        }

        private bool applyScale;
        /// <summary>
        /// Sets or gets whether to apply scale.
        /// </summary>
        public bool AnimateScale
        {
            get { return this.applyScale; }
            set { this.applyScale = value; }
        }

        private bool applyForces;
        /// <summary>
        /// Sets or gets whether to apply forces.
        /// </summary>
        public bool ApplyForce
        {
            get { return this.applyForces; }
            set { this.applyForces = value; }
        }

        /// <summary>
        /// Defaults to the zero vector, so turning on color animation without setting both colors
        /// fades toward (0,0,0,0).
        /// </summary>
        private Vector4 startColor;
        /// <summary>
        /// Sets or gets the start color.
        /// </summary>
        public Vector4 StartColor
        {
            get { return this.startColor; }
            set { this.startColor = value; }
        }

        private Vector4 endColor;
        /// <summary>
        /// Sets or gets the end color.
        /// </summary>
        public Vector4 EndColor
        {
            get { return this.endColor; }
            set { this.endColor = value; }
        }

        /// <summary>
        /// Both scales default to One, so turning on scaling without setting them leaves Size equal
        /// to StartSize.
        /// </summary>
        private Vector2 startScale = Vector2.One;
        /// <summary>
        /// Sets or gets the start scale.
        /// </summary>
        public Vector2 StartScale
        {
            get { return this.startScale; }
            set { this.startScale = value; }
        }

        private Vector2 endScale = Vector2.One;
        /// <summary>
        /// Sets or gets the end scale.
        /// </summary>
        public Vector2 EndScale
        {
            get { return this.endScale; }
            set { this.endScale = value; }
        }

        private Vector3 constantForce;
        /// <summary>
        /// Sets or gets the linear force.
        /// </summary>
        public Vector3 ConstantForce
        {
            get { return this.constantForce; }
            set { this.constantForce = value; }
        }

        public CommonAffector()
        {

        }

        public CommonAffector(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Used only by Clone; base(source) copies the inherited state, and every setting here is
        /// copied one by one.
        /// </summary>
        private CommonAffector(CommonAffector source)
            : base(source)
        {
            this.applyForces = source.applyForces;
            this.applyScale = source.applyScale;
            this.applyColors = source.applyColors;
            this.applyUV = source.applyUV;
            this.startColor = source.startColor;
            this.endColor = source.endColor;
            this.startScale = source.startScale;
            this.endScale = source.endScale;
            this.constantForce = source.constantForce;
        }

        /// <summary>
        /// Walks the whole array and skips particles tagged with another affector's id, so several
        /// affectors can share one particle array.
        /// </summary>
        public override void Apply(Particle[] particles, float dt, ParticleSystem emitter)
        {
            for (int i = 0; i < particles.Length; i++)
            {
                if (particles[i].AffectorId == id)
                {
                    if (particles[i].Alive)
                    {
                        // The force builds up over calls: with constantForce (0,-10,0) and dt
                        // 0.016, each call adds (0,-0.16,0).
                        if (applyForces) particles[i].Force += constantForce * dt;
                        // Age 1.5 with LifeTime 3 gives 0.5. This is float division, so LifeTime 0
                        // throws nothing and yields infinity or NaN.
                        float factor = particles[i].Age / particles[i].LifeTime;
                        // Scales each component of StartSize: startScale (1,1), endScale (3,3),
                        // factor 0.5 gives (2,2), so StartSize (4,4) becomes (8,8).
                        if (applyScale) particles[i].Size = particles[i].StartSize * Vector2.Lerp(startScale, endScale, factor);
                        // The out form writes the blended color straight into the particle's Color
                        // field.
                        if (applyColors) Vector4.Lerp(ref startColor, ref endColor, factor, out particles[i].Color);
                    }
                }
            }
        }

        public override string ToString()
        {
            return "CommonAffector";
        }

        /// <summary>
        /// Writes three flags, the force as three floats, both scales as two floats each, then both
        /// colors as four floats each. DeSerialise must read in this same order, and the texture
        /// flag is not stored.
        /// </summary>
        public override void Serialise(BinaryWriter bw)
        {
            bw.Write(this.applyForces);
            bw.Write(this.applyScale);
            bw.Write(this.applyColors);
            VectorWriter.Write3(bw, ref this.constantForce);
            VectorWriter.Write2(bw, ref this.startScale);
            VectorWriter.Write2(bw, ref this.endScale);
            VectorWriter.Write4(bw, ref this.startColor);
            VectorWriter.Write4(bw, ref this.endColor);
        }

        /// <summary>
        /// Reads in Serialise's order; the texture flag keeps whatever value this object already
        /// had.
        /// </summary>
        public override void DeSerialise(BinaryReader br)
        {
            this.applyForces = br.ReadBoolean();
            this.applyScale = br.ReadBoolean();
            this.applyColors = br.ReadBoolean();
            VectorReader.Read3(br, ref this.constantForce);
            VectorReader.Read2(br, ref this.startScale);
            VectorReader.Read2(br, ref this.endScale);
            VectorReader.Read4(br, ref this.startColor);
            VectorReader.Read4(br, ref this.endColor);
        }

        public override ParticleAffector Clone()
        {
            return new CommonAffector(this);
        }

        /// <summary>
        /// Changes the alpha on the start and end color.
        /// </summary>
        /// <param name="start">Start value.</param>
        /// <param name="end">End value.</param>
        public void SetAlpha(float start, float end)
        {
            // Only the W components change, so the RGB fade stays as it was.
            this.startColor.W = start;
            this.endColor.W = end;
        }
    }
}
