/*
 * A particle affector that updates only the live particles tagged with its id on each Apply call.
 * It can add a constant force scaled by the time step, and it can interpolate size between a start
 * and an end multiplier. It always blends colour through three keys, split at ColorInterval. All
 * three use one progress value that rises from 0 at birth to 1 at the end of the lifetime.
 * Settings round-trip through Serialise and DeSerialise in one fixed field order, and Clone copies
 * them.
 */
using Microsoft.Xna.Framework;
using System.IO;
using Belvavio.Engine.Util;

namespace Belvavio.Engine.Graphics {
    public class CommonAffector2 : ParticleAffector {
        private bool applyScale = false;
        public bool AnimateScale { get { return applyScale; } set { applyScale = value; } }
        private bool applyForces = false;
        public bool ApplyForce { get { return applyForces; } set { applyForces = value; } }
        private float interval = 0;
        public float ColorInterval { get { return interval; } set { interval = value; } }
        /// <summary>
        /// Three colour keys: colour runs from index 0 to 1 while progress is below the interval,
        /// then from 1 to 2. Each instance allocates its own array, so the copy constructor copies
        /// the elements into it.
        /// </summary>
        private Vector4[] colors = new Vector4[3];
        public Vector4 Color0 { get { return colors[0]; } set { colors[0] = value; } }
        public Vector4 Color1 { get { return colors[1]; } set { colors[1] = value; } }
        public Vector4 Color2 { get { return colors[2]; } set { colors[2] = value; } }
        protected Vector2 startScale = Vector2.One;
        public Vector2 StartScale { get { return startScale; } set { startScale = value; } }
        protected Vector2 endScale = Vector2.One;
        public Vector2 EndScale { get { return endScale; } set { endScale = value; } }
        protected Vector3 constantForce = new Vector3();
        public Vector3 ConstantForce { get { return constantForce; } set { constantForce = value; } }

        public CommonAffector2() {
        }

        public CommonAffector2(string name)
            : base(name) {
        }

        /// <summary>
        /// Used by Clone. It copies every setting of this class, and the base copy constructor
        /// copies the name and id.
        /// </summary>
        private CommonAffector2(CommonAffector2 source) : base(source) {
            this.applyForces = source.applyForces;
            this.applyScale = source.applyScale;
            this.interval = source.interval;
            this.colors[0] = source.colors[0];
            this.colors[1] = source.colors[1];
            this.colors[2] = source.colors[2];
            this.startScale = source.startScale;
            this.endScale = source.endScale;
            this.constantForce = source.constantForce;
        }

        public override void Apply(Particle[] particles, float dt, ParticleSystem emitter) {
            for (int i = 0; i < particles.Length; i++) {
                // Only particles whose AffectorId equals this affector's id are changed, and dead
                // slots are skipped.
                if (particles[i].AffectorId == id && particles[i].Alive) {
                    // Force accumulates into WorldForce on every call, scaled by dt, so its total
                    // effect grows with elapsed time.
                    if (applyForces) {
                        particles[i].WorldForce.X += constantForce.X * dt;
                        particles[i].WorldForce.Y += constantForce.Y * dt;
                        particles[i].WorldForce.Z += constantForce.Z * dt;
                    }
                    // Progress is 1 - (LifeTime - Age)^2 / LifeTime^2, an ease-out curve that
                    // changes fast early and slows toward the end. For LifeTime 2 and Age 1, (2 -
                    // 1)^2 / 4 = 0.25, giving 0.75. Age 0 gives 0, and Age equal to LifeTime gives
                    // 1.
                    float curagesq = (particles[i].LifeTime - particles[i].Age) * (particles[i].LifeTime - particles[i].Age);
                    float scalef = (1 - (curagesq / (particles[i].LifeTime * particles[i].LifeTime)));
                    if (applyScale) {
                        // Size is the particle's own StartSize times a multiplier lerped from
                        // startScale to endScale. With start 1, end 3 and progress 0.75, the
                        // multiplier is (3 - 1) * 0.75 + 1 = 2.5.
                        particles[i].Size.X = ((endScale.X - startScale.X) * scalef + startScale.X) * particles[i].StartSize.X;
                        particles[i].Size.Y = ((endScale.Y - startScale.Y) * scalef + startScale.Y) * particles[i].StartSize.Y;
                    }
                    // Progress is remapped to 0..1 within the colour segment it falls in. With
                    // interval 0.5 and progress 0.75, the else branch gives (0.75 - 0.5) / 0.5 =
                    // 0.5, halfway from colors[1] to colors[2]. Progress 0.25 gives 0.5 between
                    // colors[0] and colors[1].
                    if (scalef < interval) {
                        float lt = scalef / interval;
                        Vector4.Lerp(ref colors[0], ref colors[1], lt, out particles[i].Color);
                    } else {
                        float lt = (scalef - interval) / (1 - interval);
                        Vector4.Lerp(ref colors[1], ref colors[2], lt, out particles[i].Color);
                    }
                }
            }
        }

        public override string ToString() {
            return "CommonAffector2";
        }

        /// <summary>
        /// The write order here defines the payload format, and DeSerialise reads the same fields
        /// in the same order, so the two must change together. The name and id are written before
        /// this by DoSerialise.
        /// </summary>
        public override void Serialise(BinaryWriter bw) {
            bw.Write(applyForces);
            bw.Write(applyScale);
            bw.Write(interval);

            VectorWriter.Write3(bw, ref constantForce);
            VectorWriter.Write2(bw, ref startScale);
            VectorWriter.Write2(bw, ref endScale);

            VectorWriter.Write4(bw, ref colors[0]);
            VectorWriter.Write4(bw, ref colors[1]);
            VectorWriter.Write4(bw, ref colors[2]);
        }

        /// <summary>
        /// Called by ParticleAffector.DoDeSerialise after it has read the name and id.
        /// </summary>
        public override void DeSerialise(BinaryReader br) {
            applyForces = br.ReadBoolean();
            applyScale = br.ReadBoolean();
            interval = br.ReadSingle();

            VectorReader.Read3(br, ref constantForce);
            VectorReader.Read2(br, ref startScale);
            VectorReader.Read2(br, ref endScale);

            VectorReader.Read4(br, ref colors[0]);
            VectorReader.Read4(br, ref colors[1]);
            VectorReader.Read4(br, ref colors[2]);
        }

        public override ParticleAffector Clone() {
            return new CommonAffector2(this);
        }
    }
}
