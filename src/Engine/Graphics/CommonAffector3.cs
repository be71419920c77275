/*
 * Animates particles that are tagged with this affector's id, with three separate effects that can
 * each be turned on or off: a constant force, a size multiplier and a colour. Each frame, Apply
 * turns a particle's Age/LifeTime into a progress value using one of four curves. That value is
 * then blended across three key points in two segments, split at an interval. Serialise and
 * DeSerialise store the same settings in a fixed binary order. Clone gives a separate copy through
 * the private copy constructor.
 */
using System;
using Microsoft.Xna.Framework;
using Belvavio.Engine.Util;
using System.IO;

namespace Belvavio.Engine.Graphics
{
    public class CommonAffector3 : ParticleAffector
    {
        /// <summary>
        /// Each flag guards one independent section of Apply. Because bool fields default to false,
        /// a newly built affector changes no particle until at least one flag is set.
        /// </summary>
        private bool applyScale;
        private bool applyForces;
        private bool applyColors;

        /// <summary>
        /// The interval is where, in the 0..1 progress value, the first segment (key 0 to key 1)
        /// hands over to the second (key 1 to key 2). For example, 0.25 gives the first quarter of
        /// progress to the first blend and the rest to the second.
        /// </summary>
        private Interpolator colorInterpolator;
        private float colorInterval;
        private Interpolator scaleInterpolator;
        private float scaleInterval;
        /// <summary>
        /// These fixed three-entry arrays hold the key points, indexed 0, 1 and 2. The Color0..2
        /// and Scale0..2 properties read and write single entries.
        /// </summary>
        private Vector4[] colors = new Vector4[3];
        private Vector2[] scales = new Vector2[3];

        /// <summary>
        /// This is added to each particle's WorldForce in proportion to dt, so the amount added
        /// depends on elapsed time rather than on how many frames run.
        /// </summary>
        protected Vector3 constantForce;

        /// <summary>
        /// Each curve is a function of t = Age/LifeTime. LINEAR is t, INV_EXP2 is 1-(1-t)^2 (fast
        /// early, slow late), EXP2 is t^2, and EXP3 is t^3.
        /// </summary>
        public enum Interpolator
        {
            LINEAR, INV_EXP2, EXP2, EXP3
        };

        public bool AnimateColor
        {
            get { return applyColors; }
            set { applyColors = value; }
        }
        public bool AnimateScale
        {
            get { return applyScale; }
            set { applyScale = value; }
        }
        public bool ApplyForce
        {
            get { return applyForces; }
            set { applyForces = value; }
        }
        public Interpolator ColorInterpolator
        {
            get { return colorInterpolator; }
            set { colorInterpolator = value; }
        }
        public float ColorInterval
        {
            get { return colorInterval; }
            set { colorInterval = value; }
        }
        public Vector4 Color0
        {
            get { return colors[0]; }
            set { colors[0] = value; }
        }
        public Vector4 Color1
        {
            get { return colors[1]; }
            set { colors[1] = value; }
        }
        public Vector4 Color2
        {
            get { return colors[2]; }
            set { colors[2] = value; }
        }
        public Interpolator ScaleInterpolator
        {
            get { return scaleInterpolator; }
            set { scaleInterpolator = value; }
        }
        public float ScaleInterval
        {
            get { return scaleInterval; }
            set { scaleInterval = value; }
        }
        public Vector2 Scale0
        {
            get { return scales[0]; }
            set { scales[0] = value; }
        }
        public Vector2 Scale1
        {
            get { return scales[1]; }
            set { scales[1] = value; }
        }
        public Vector2 Scale2
        {
            get { return scales[2]; }
            set { scales[2] = value; }
        }
        public Vector3 ConstantForce
        {
            get { return constantForce; }
            set { constantForce = value; }
        }


        ///////////////////////////
        //Construction/Destruction
        ///////////////////////////
        public CommonAffector3()
            : base()
        {
        }

        public CommonAffector3(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Copies each array element into this instance's own arrays instead of sharing the
        /// source's arrays. The elements are structs, so later edits to one affector's keys never
        /// reach the other.
        /// </summary>
        private CommonAffector3(CommonAffector3 source) : base(source)
        {
            this.applyForces = source.applyForces;
            this.applyScale = source.applyScale;
            this.applyColors = source.applyColors;
            this.scaleInterval = source.scaleInterval;
            this.colorInterval = source.colorInterval;
            this.colors[0] = source.colors[0];
            this.colors[1] = source.colors[1];
            this.colors[2] = source.colors[2];
            this.scales[0] = source.scales[0];
            this.scales[1] = source.scales[1];
            this.scales[2] = source.scales[2];
            this.constantForce = source.constantForce;
            this.scaleInterpolator = source.scaleInterpolator;
            this.colorInterpolator = source.colorInterpolator;
        }
        //End Construction/Destruction


        //////////////////////////
        //Abstract Method Overides
        //////////////////////////
        //Method to apply this affector
        public override void Apply(Particle[] particles, float dt, ParticleSystem emitter)
        {
            // Only particles whose AffectorId equals this id and that are Alive are touched.
            // Force, scale and colour run in that order, each only if its flag is set. coef is
            // shared as a scratch value, but the scale and colour sections each recompute it from
            // their own interpolator, so they can follow different curves.
            float coef;

            //Loop through each particle
            for (int i = 0; i < particles.Length; ++i)
            {
                //Check that this is one of our particles
                if (particles[i].AffectorId == this.id && particles[i].Alive)
                {
                    //Check if this affector should apply forces
                    if (applyForces)
                    {
                        //Apply the constant force times the delta (time from last updated) to 
                        //the world force vector
                        particles[i].WorldForce += constantForce * dt;
                    }

                    //Check if Scale should be applied
                    if (applyScale)
                    {
                        //Calculate our interpolator coeficient
                        if (scaleInterpolator == Interpolator.LINEAR)
                        {
                            // Example: Age 2, LifeTime 4 gives coef 0.5.
                            coef = particles[i].Age / particles[i].LifeTime;
                        }
                        else if (scaleInterpolator == Interpolator.INV_EXP2)
                        {
                            // This is the squared time remaining. Example: Age 1, LifeTime 4 gives
                            // invAge 9, so coef = 1 - 9/16 = 0.4375, well ahead of the linear
                            // 0.25.
                            float invAge = (particles[i].LifeTime - particles[i].Age)
                                * (particles[i].LifeTime - particles[i].Age);
                            coef = 1.0f - (invAge / (particles[i].LifeTime *
                                particles[i].LifeTime));
                        }
                        else if (scaleInterpolator == Interpolator.EXP2)
                        {
                            // Example: Age 1, LifeTime 4 gives 1/16 = 0.0625, which lags behind
                            // linear early on and catches up at the end.
                            coef = (particles[i].Age * particles[i].Age) /
                                (particles[i].LifeTime * particles[i].LifeTime);
                        }
                        else
                        {
                            // This branch handles EXP3, and also any other Interpolator value,
                            // such as an unknown integer read by DeSerialise. Example: Age 1,
                            // LifeTime 4 gives 1/64.
                            coef = (particles[i].Age * particles[i].Age * particles[i].Age) /
                                (particles[i].LifeTime * particles[i].LifeTime * particles[i].LifeTime);
                        }

                        //Determine which interpolation section we are in
                        if (coef < scaleInterval)
                        {
                            // This rescales progress in the first segment to 0..1. Example:
                            // interval 0.5 and coef 0.25 give lerpFactor 0.5, halfway from Scale0
                            // to Scale1.
                            float lerpFactor = coef / scaleInterval;

                            // Scale keys are multipliers on the particle's StartSize, not absolute
                            // sizes. So Scale = (1,1) keeps the starting size, and each axis is
                            // handled separately.
                            particles[i].Size.X = ((scales[1].X - scales[0].X) * lerpFactor + scales[0].X)
                                * particles[i].StartSize.X;
                            particles[i].Size.Y = ((scales[1].Y - scales[0].Y) * lerpFactor + scales[0].Y)
                                * particles[i].StartSize.Y;
                        }
                        else
                        {
                            // This rescales the remaining progress to 0..1. Example: interval 0.25
                            // and coef 0.5 give (0.25)/(0.75) ≈ 0.333, a third of the way from
                            // Scale1 to Scale2. At coef 1, the size reaches exactly Scale2 ×
                            // StartSize.
                            float lerpFactor = (coef - scaleInterval) / (1.0f - scaleInterval);

                            particles[i].Size.X = ((scales[2].X - scales[1].X) * lerpFactor + scales[1].X)
                                * particles[i].StartSize.X;
                            particles[i].Size.Y = ((scales[2].Y - scales[1].Y) * lerpFactor + scales[1].Y)
                                * particles[i].StartSize.Y;
                        }
                    }

                    //Check is Color should be applied
                    if (applyColors)
                    {
                        //Calculate our interpolator coeficient
                        if (colorInterpolator == Interpolator.LINEAR)
                        {
                            // The colour section uses the same four curves as the scale section,
                            // but it is chosen by colorInterpolator, so colour and size can age on
                            // different curves.
                            coef = particles[i].Age / particles[i].LifeTime;
                        }
                        else if (colorInterpolator == Interpolator.INV_EXP2)
                        {
                            float invAge = (particles[i].LifeTime - particles[i].Age)
                                * (particles[i].LifeTime - particles[i].Age);
                            coef = 1.0f - (invAge / (particles[i].LifeTime *
                                particles[i].LifeTime));
                        }
                        else if (colorInterpolator == Interpolator.EXP2)
                        {
                            coef = (particles[i].Age * particles[i].Age) /
                                (particles[i].LifeTime * particles[i].LifeTime);
                        }
                        else
                        {
                            coef = (particles[i].Age * particles[i].Age * particles[i].Age) /
                                (particles[i].LifeTime * particles[i].LifeTime * particles[i].LifeTime);
                        }

                        //Determine which interpolation section we are in
                        if (coef < colorInterval)
                        {
                            // Example: colorInterval 0.4 and coef 0.2 give lerpFactor 0.5, the
                            // midpoint between Color0 and Color1.
                            float lerpFactor = coef / colorInterval;

                            // Colour keys are absolute values written straight into the particle.
                            // Unlike size, they are not scaled by any starting value, and all four
                            // channels including W are blended the same way.
                            particles[i].Color.X = (colors[1].X - colors[0].X) * lerpFactor + colors[0].X;
                            particles[i].Color.Y = (colors[1].Y - colors[0].Y) * lerpFactor + colors[0].Y;
                            particles[i].Color.Z = (colors[1].Z - colors[0].Z) * lerpFactor + colors[0].Z;
                            particles[i].Color.W = (colors[1].W - colors[0].W) * lerpFactor + colors[0].W;
                        }
                        else
                        {
                            // At coef equal to colorInterval this starts at Color1. At coef 1 it
                            // lands exactly on Color2.
                            float lerpFactor = (coef - colorInterval) / (1.0f - colorInterval);

                            particles[i].Color.X = (colors[2].X - colors[1].X) * lerpFactor + colors[1].X;
                            particles[i].Color.Y = (colors[2].Y - colors[1].Y) * lerpFactor + colors[1].Y;
                            particles[i].Color.Z = (colors[2].Z - colors[1].Z) * lerpFactor + colors[1].Z;
                            particles[i].Color.W = (colors[2].W - colors[1].W) * lerpFactor + colors[1].W;
                        }
                    }//END: if(applyColors)
                }//END if(particles[i].AffectorId == id)
            }//END for (int i = 0; i < particles.Length; ++i)
        }//END public override void Apply(...)


        //Method to convert affector to a string
        public override String ToString()
        {
            // Returns a fixed tag that does not depend on any of the settings.
            return "F_C3_S3";
        }
        
        // Write and read binary
        public override void Serialise(BinaryWriter bw)
        {
            //Write color values
            bw.Write(applyColors);

            //Write scale values
            bw.Write(applyScale);

            //Write control values
            bw.Write(applyForces);

            //Write constant force
            VectorWriter.Write3(bw, ref constantForce);

            //Write scale values
            bw.Write((int)scaleInterpolator);
            // The write order must match DeSerialise field for field: the colour, scale and force
            // flags, then the force vector, then the scale block, then the colour block. Within
            // each block, the interpolator comes as an int, then the interval as a float, then the
            // three keys.
            bw.Write(scaleInterval);
            // Scale keys are written in index order 0, 1, 2, and DeSerialise reads them back into
            // the same slots.
            VectorWriter.Write2(bw, ref scales[0]);
            VectorWriter.Write2(bw, ref scales[1]);
            VectorWriter.Write2(bw, ref scales[2]);

            //Write color values
            bw.Write((int)colorInterpolator);
            // The colour block mirrors the scale block, but each key is written as four
            // components.
            bw.Write(colorInterval);
            VectorWriter.Write4(bw, ref colors[0]);
            VectorWriter.Write4(bw, ref colors[1]);
            VectorWriter.Write4(bw, ref colors[2]);
        }

        /// <summary>
        /// Overwrites every setting that Serialise writes, reading in the same order. The
        /// interpolators are cast from raw ints without a range check, so an unknown value is kept
        /// and later follows the cubic branch in Apply.
        /// </summary>
        public override void DeSerialise(BinaryReader br)
        {
            //Read color values
            applyColors = br.ReadBoolean();

            //Read scale values
            applyScale = br.ReadBoolean();

            //Read control values
            applyForces = br.ReadBoolean();

            //Read constant force
            VectorReader.Read3(br, ref constantForce);

            //Read scale values
            scaleInterpolator = (Interpolator)br.ReadInt32();
            scaleInterval = br.ReadSingle();
            VectorReader.Read2(br, ref scales[0]);
            VectorReader.Read2(br, ref scales[1]);
            VectorReader.Read2(br, ref scales[2]);

            //Read color values
            colorInterpolator = (Interpolator)br.ReadInt32();
            colorInterval = br.ReadSingle();
            VectorReader.Read4(br, ref colors[0]);
            VectorReader.Read4(br, ref colors[1]);
            VectorReader.Read4(br, ref colors[2]);
        }

        public override ParticleAffector Clone()
        {
            // Uses the private copy constructor, so the clone gets its own key arrays along with
            // everything the base copy constructor carries over.
            return new CommonAffector3(this);
        }
    }
}
