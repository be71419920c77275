/*
 * Holds the tuning ranges for a particle source and turns them into per-particle values. Update
 * counts down a randomised spawn interval and sets how many particles the next batch holds. Each
 * GenerateParticle call draws one particle's speed, force, lifetime, size, colour and texture cell
 * from those ranges, and uses up one particle of that batch. A subclass puts a direction into
 * Velocity and Force before calling the base GenerateParticle, which scales them by drawn
 * magnitudes. Emission stops by itself after a time or particle budget. Settings round-trip
 * through a binary stream that starts with the concrete type name.
 */
using System;
using System.IO;

using Belvavio.Engine;
using Belvavio.Engine.Core;
using Belvavio.Engine.Graphics;
using Microsoft.Xna.Framework;
using Belvavio.Engine.Util;

namespace Belvavio.Engine.Graphics
{
	public abstract class ParticleEmitter : SceneObject
    {
        protected bool inheritPosition = false;
        protected bool inheritRotation = false;
        private bool faceCamera = false;
        private bool interpolationDirty = true;

        protected float particleScale = 1.0f;
        protected Vector2 minSize = Vector2.One * 0.1f;
        protected Vector2 maxSize = Vector2.One * 0.1f;
        protected float minSpawnTime = 0f;
        protected float maxSpawnTime = 0f;
        protected int minSpawnCount = 1;
        protected int maxSpawnCount = 1;
        protected float minVelocity = 0.0f;
        protected float maxVelocity = 0.0f;
        protected float minForce = 0.0f;
        protected float maxForce = 0.0f;
        /// <summary>
        /// Mass is kept as its inverse, so minInvMass belongs to the lightest particle and is the
        /// larger of the pair; MinMass and MaxMass convert on each access.
        /// </summary>
        protected float minInvMass = 1f;
        protected float maxInvMass = 1f;
        protected float minLifeTime = 1f;
        protected float maxLifeTime = 1f;
        protected float minRotationSpeed = 0f;
        protected float maxRotationSpeed = 0f;
        protected bool enable = true;
        protected int minUVOffsetX = 0;
        protected int maxUVOffsetX = 0;
        protected int minUVOffsetY = 0;
        protected int maxUVOffsetY = 0;
        /// <summary>
        /// Any value of 0 or below turns the count limit off, because Update only checks it when it
        /// is above 0.
        /// </summary>
        protected int stopEmitAfterCount = -1;
        /// <summary>
        /// float.MaxValue leaves the time limit effectively off.
        /// </summary>
        protected float stopEmitAfterTime = float.MaxValue;
        protected Vector4 minColorRange = Vector4.One;
        protected Vector4 maxColorRange = Vector4.One;
        /// <summary>
        /// Step between texture cells in UV units; GenerateParticle multiplies the drawn cell index
        /// by it and also hands it to the particle as its cell size.
        /// </summary>
        protected float textureOffsetX = 1.0f;
        protected float textureOffsetY = 1.0f;
        protected Vector2 uv0 = Vector2.Zero;
        protected Vector2 uv1 = Vector2.UnitY;
        protected Vector2 uv2 = Vector2.One;
        protected Vector2 uv3 = Vector2.UnitX;

        /// <summary>
        /// Particles still owed from the current batch: Update sets it and each GenerateParticle
        /// call takes one off.
        /// </summary>
        protected int spawnCount = 0;
        /// <summary>
        /// Seconds until the next batch; starting at 0 makes the first enabled Update spawn a batch
        /// at once.
        /// </summary>
        protected float time = 0;
        protected Random random = new Random();

        /// <summary>
        /// Set from GetDerivedRotation at the start of each Update, whether or not the emitter is
        /// enabled.
        /// </summary>
        public Quaternion DerivedRotation;
        public Vector3 LastSpawnPosition;

        /// <summary>
        /// Copied into every generated particle.
        /// </summary>
        private byte affectorId = 0;

        /// <summary>
        /// Both counters measure the current enabled run against the stop limits; the Enable setter
        /// clears them, and so does Update when a limit is hit.
        /// </summary>
        private int numParticlesGenerated = 0;
        private float totalTimeEnabled = 0;

        public ParticleEmitter()
            : base()
        {
        }

        public ParticleEmitter(String name)
            : base(name)
        {
        }

        /// <summary>
        /// Copies the configuration only; runtime state (spawnCount, time, the generated count, the
        /// enabled time), the random generator and DerivedRotation start fresh on the copy.
        /// </summary>
        protected ParticleEmitter(ParticleEmitter source)
            : base(source, "Emitter")
        {
            enable = source.enable;

            inheritRotation = source.inheritRotation;
            inheritPosition = source.inheritPosition;
            faceCamera = source.faceCamera;
            particleScale = source.particleScale;
            minSpawnCount = source.minSpawnCount;
            maxSpawnCount = source.maxSpawnCount;

            minSpawnTime = source.minSpawnTime;
            maxSpawnTime = source.maxSpawnTime;
            minVelocity = source.minVelocity;
            maxVelocity = source.maxVelocity;
            minForce = source.minForce;
            maxForce = source.maxForce;
            minInvMass = source.minInvMass;
            maxInvMass = source.maxInvMass;
            minColorRange = source.minColorRange;
            maxColorRange = source.maxColorRange;
            minSize = source.minSize;
            maxSize = source.maxSize;
            minLifeTime = source.minLifeTime;
            maxLifeTime = source.maxLifeTime;
            minRotationSpeed = source.minRotationSpeed;
            maxRotationSpeed = source.maxRotationSpeed;

            stopEmitAfterCount = source.stopEmitAfterCount;
            stopEmitAfterTime = source.stopEmitAfterTime;

            minUVOffsetX = source.minUVOffsetX;
            maxUVOffsetX = source.maxUVOffsetX;
            minUVOffsetY = source.minUVOffsetY;
            maxUVOffsetY = source.maxUVOffsetY;
            textureOffsetX = source.textureOffsetX;
            textureOffsetY = source.textureOffsetY;

            uv0 = source.uv0;
            uv1 = source.uv1;
            uv2 = source.uv2;
            uv3 = source.uv3;
            affectorId = source.affectorId;
        }

        public bool InterpolationDirty
        {
            get { return interpolationDirty; }
            set { interpolationDirty = value; }
        }

        public byte AffectorId
        {
            get { return affectorId; }
            set { affectorId = value; }
        }

        public bool InheritPosition
        {
            get { return inheritPosition; }
            set { inheritPosition = value; }
        }

        public bool InheritRotation
        {
            get { return inheritRotation; }
            set { inheritRotation = value; }
        }

        public bool FaceCamera
        {
            get { return faceCamera; }
            set { faceCamera = value; }
        }

        public float ParticleScale
        {
            get { return particleScale; }
            set { particleScale = value; }
        }

        public Vector2 MinSize
        {
            get { return minSize; }
            set { minSize = value; }
        }
        public Vector2 MaxSize
        {
            get { return maxSize; }
            set { maxSize = value; }
        }

        /// <summary>
        /// Each Min/Max setter pair keeps min ≤ max by dragging the other bound along: setting
        /// MinSpawnTime to 3 while MaxSpawnTime is 2 raises MaxSpawnTime to 3, and setting
        /// MaxSpawnTime to 1 then lowers MinSpawnTime to 1.
        /// </summary>
        public float MinSpawnTime
        {
            get { return minSpawnTime; }
            set
            {
                minSpawnTime = value;

                if (minSpawnTime > maxSpawnTime)
                {
                    maxSpawnTime = minSpawnTime;
                }
            }
        }
        public float MaxSpawnTime
        {
            get { return maxSpawnTime; }
            set
            {
                maxSpawnTime = value;

                if (maxSpawnTime < minSpawnTime)
                {
                    minSpawnTime = maxSpawnTime;
                }
            }
        }

        /// <summary>
        /// Update passes these to Random.Next, which throws if the lower bound exceeds the upper,
        /// so this clamping keeps that call valid.
        /// </summary>
        public int MinSpawnCount
        {
            get { return minSpawnCount; }
            set
            {
                minSpawnCount = value;

                if (minSpawnCount > maxSpawnCount)
                {
                    maxSpawnCount = minSpawnCount;
                }
            }
        }
        public int MaxSpawnCount
        {
            get { return maxSpawnCount; }
            set
            {
                maxSpawnCount = value;

                if (maxSpawnCount < minSpawnCount)
                {
                    minSpawnCount = maxSpawnCount;
                }
            }
        }

        public float MinVelocity
        {
            get { return minVelocity; }
            set
            {
                minVelocity = value;

                if (minVelocity > maxVelocity)
                {
                    maxVelocity = minVelocity;
                }
            }
        }
        public float MaxVelocity
        {
            get { return maxVelocity; }
            set
            {
                maxVelocity = value;

                if (maxVelocity < minVelocity)
                {
                    minVelocity = maxVelocity;
                }
            }
        }

        public float MinForce
        {
            get { return minForce; }
            set
            {
                minForce = value;

                if (minForce > maxForce)
                {
                    maxForce = minForce;
                }
            }
        }
        public float MaxForce
        {
            get { return maxForce; }
            set
            {
                maxForce = value;

                if (maxForce < minForce)
                {
                    minForce = maxForce;
                }
            }
        }

        /// <summary>
        /// Stores the inverse, so a larger mass gives a smaller minInvMass; the check keeps
        /// minInvMass ≥ maxInvMass, i.e. MinMass ≤ MaxMass. Example: with both inverses at 1,
        /// MinMass = 2 stores 0.5 and pulls maxInvMass down to 0.5, so MaxMass then reads 2. A
        /// value of 0 stores positive infinity.
        /// </summary>
        public float MinMass
        {
            get { return 1.0f / minInvMass; }
            set
            {
                minInvMass = 1.0f / value;
                if (minInvMass < maxInvMass)
                {
                    maxInvMass = minInvMass;
                }
            }
        }
        /// <summary>
        /// Mirror of MinMass: MaxMass = 0.5 stores 2, and because that exceeds a minInvMass of 1,
        /// the minimum inverse is raised to 2, so MinMass then reads 0.5.
        /// </summary>
        public float MaxMass
        {
            get { return 1.0f / maxInvMass; }
            set
            {
                maxInvMass = 1.0f / value;
                if (maxInvMass > minInvMass)
                {
                    minInvMass = maxInvMass;
                }
            }
        }

        public float MinLifeTime
        {
            get { return minLifeTime; }
            set
            {
                minLifeTime = value;
                if (minLifeTime > maxLifeTime)
                {
                    maxLifeTime = minLifeTime;
                }
            }
        }
        public float MaxLifeTime
        {
            get { return maxLifeTime; }
            set
            {
                maxLifeTime = value;
                if (maxLifeTime < minLifeTime)
                {
                    minLifeTime = maxLifeTime;
                }
            }
        }

        public float MinRotationSpeed
        {
            get { return minRotationSpeed; }
            set
            {
                minRotationSpeed = value;

                if (minRotationSpeed > maxRotationSpeed)
                {
                    maxRotationSpeed = minRotationSpeed;
                }
            }
        }
        public float MaxRotationSpeed
        {
            get { return maxRotationSpeed; }
            set
            {
                maxRotationSpeed = value;

                if (maxRotationSpeed < minRotationSpeed)
                {
                    minRotationSpeed = maxRotationSpeed;
                }
            }
        }

        /// <summary>
        /// Any assignment, even of the current value, restarts the stop-limit counters; the spawn
        /// timer is left as it is.
        /// </summary>
        public bool Enable
        {
            get { return enable; }
            set
            {
                enable = value;
                numParticlesGenerated = 0;
                totalTimeEnabled = 0;
            }
        }

        public int StopEmitAfterCount
        {
            get { return stopEmitAfterCount; }
            set { stopEmitAfterCount = value; }
        }
        public float StopEmitAfterTime
        {
            get { return stopEmitAfterTime; }
            set { stopEmitAfterTime = value; }
        }


        public Vector4 MinColorRange
        {
            get { return minColorRange; }
            set { minColorRange = value; }
        }
        public Vector4 MaxColorRange
        {
            get { return maxColorRange; }
            set { maxColorRange = value; }
        }

        public int MinUVOffsetX
        {
            get { return minUVOffsetX; }
            set { minUVOffsetX = value; }
        }
        public int MaxUVOffsetX
        {
            get { return maxUVOffsetX; }
            set { maxUVOffsetX = value; }
        }
        public int MinUVOffsetY
        {
            get { return minUVOffsetY; }
            set { minUVOffsetY = value; }
        }
        public int MaxUVOffsetY
        {
            get { return maxUVOffsetY; }
            set { maxUVOffsetY = value; }
        }
        public float TextureOffsetX
        {
            get { return textureOffsetX; }
            set { textureOffsetX = value; }
        }
        public float TextureOffsetY
        {
            get { return textureOffsetY; }
            set { textureOffsetY = value; }
        }


        /// <summary>
        /// Particles remaining in the current batch; PulseEmitter divides its circle by this
        /// number.
        /// </summary>
        public int SpawnCount
        {
            get { return spawnCount; }
        }

        #region Serialisation

        /// <summary>
        /// Subclass hooks for their own fields: DoSerialise calls Serialise last and DoDeSerialise
        /// calls DeSerialise last, so each override must read exactly what its counterpart writes,
        /// in the same order.
        /// </summary>
        protected abstract void Serialise(BinaryWriter bw);
        protected abstract void DeSerialise(BinaryReader br);

        public abstract ParticleEmitter Clone();

        #endregion

        /// <summary>
        /// Expects an override to have put a direction into Velocity and Force already; here they
        /// are multiplied by a speed and a thrust drawn between the min and max, then, along with
        /// size and lifetime, by particleScale. Example: direction (1,0,0), speeds 2 to 4,
        /// Rand.Unit() returning 0.5 and particleScale 2 give a speed of 3 and a Velocity of
        /// (6,0,0).
        /// </summary>
        public virtual void GenerateParticle(ref Particle particle, float dt)
        {
            particle.WorldForce.X = 0.0f;
            particle.WorldForce.Y = 0.0f;
            particle.WorldForce.Z = 0.0f;

            particle.AffectorId = affectorId;

            // With inheritPosition the particle keeps a reference to this emitter; otherwise any
            // emitter reference already in the struct is cleared.
            if (inheritPosition)
            {
                particle.Emitter = this;
            }
            else
            {
                particle.Emitter = null;
            }

            // Velocity
             float speed = minVelocity + Rand.Unit() * (maxVelocity - minVelocity);
             particle.Velocity.X *= speed;
             particle.Velocity.Y *= speed;
             particle.Velocity.Z *= speed;
             particle.RotationSpeed = minRotationSpeed + Rand.Unit() * (maxRotationSpeed - minRotationSpeed);

             // Lifetime 
             particle.LifeTime = minLifeTime + Rand.Unit() * (maxLifeTime - minLifeTime);

             // Force
             float thrust = minForce + Rand.Unit() * (maxForce - minForce);
             particle.Force.X *= thrust;
             particle.Force.Y *= thrust;
             particle.Force.Z *= thrust;

             // Size
             particle.Size.X = (maxSize.X - minSize.X) * Rand.Unit() + minSize.X;
             particle.Size.Y = (maxSize.Y - minSize.Y) * Rand.Unit() + minSize.Y;
             particle.Size = particle.Size * particleScale;

             particle.Force = particle.Force * particleScale;
             particle.LifeTime = particle.LifeTime * particleScale;
             particle.Velocity = particle.Velocity * particleScale;

             // Color
             float colorFactor = Rand.Unit();
             particle.Color.X = ((maxColorRange.X - minColorRange.X) * colorFactor) + minColorRange.X;
             particle.Color.Y = ((maxColorRange.Y - minColorRange.Y) * colorFactor) + minColorRange.Y;
             particle.Color.Z = ((maxColorRange.Z - minColorRange.Z) * colorFactor) + minColorRange.Z;
             particle.Color.W = ((maxColorRange.W - minColorRange.W) * colorFactor) + minColorRange.W;

             // UV
             float uvOffsetX = ((float)random.Next(minUVOffsetX, maxUVOffsetX + 1)) * textureOffsetX;
             float uvOffsetY = ((float)random.Next(minUVOffsetY, maxUVOffsetY + 1)) * textureOffsetY;

             particle.uv0.X = uvOffsetX;
             particle.uv0.Y = uvOffsetY;

             particle.uvX = textureOffsetX;
             particle.uvY = textureOffsetY;

            // Uses up one particle of the batch scheduled in Update.
            spawnCount--;
        }

        public override void Update()
        {
            base.Update();

            this.DerivedRotation = GetDerivedRotation();

            if (!enable) { return; }

            // Billboarding replaces the emitter's own Rotation each frame with one that faces the
            // active camera; with no camera, the previous rotation stays.
            if (faceCamera && SceneManager.Instance.ActiveCamera != null)
            {
                Matrix t = Matrix.CreateBillboard(WorldPosition, SceneManager.Instance.ActiveCamera.WorldPosition, SceneManager.Instance.ActiveCamera.Up, SceneManager.Instance.ActiveCamera.WorldTransform.Forward);

                Quaternion.CreateFromRotationMatrix(ref t, out this.Rotation);
            }

            totalTimeEnabled += SceneObject.DeltaTimeSeconds;

            // The limits are checked before a new batch is scheduled. numParticlesGenerated grows
            // by whole batches when they are scheduled, so the count can overshoot: with a limit
            // of 10 and batches of 4 it reaches 12, and emission stops on the following Update.
            if (totalTimeEnabled > stopEmitAfterTime || ((stopEmitAfterCount > 0) && (numParticlesGenerated >= stopEmitAfterCount)))
            {
                // The fields are written directly rather than through Enable, and time is zeroed,
                // so a later re-enable spawns a batch on its first Update.
                enable = false;
                totalTimeEnabled = 0f;
                numParticlesGenerated = 0;
                time = 0;
                return;
            }

            time -= SceneObject.DeltaTimeSeconds;
            if (time <= 0.0f)
            {
                // Random.Next excludes maxSpawnCount, so a batch holds minSpawnCount to
                // maxSpawnCount - 1 particles, or exactly minSpawnCount when the two are equal.
                // Any particles not yet generated from the previous batch are replaced by this
                // count.
                spawnCount = random.Next(minSpawnCount, maxSpawnCount);
                numParticlesGenerated += spawnCount;
                time = Rand.Range(minSpawnTime, maxSpawnTime);
            }
        }

        public override void Render()
        {
            base.Render();
        }

        /// <summary>
        /// Writes the concrete type name first so DoDeSerialise can build the right subclass; the
        /// field order below is the file format and must match DoDeSerialise exactly.
        /// particleScale, enable and uv0 to uv3 are not written, so a loaded emitter keeps its
        /// field defaults for them.
        /// </summary>
        public void DoSerialise(BinaryWriter bw)
        {
            bw.Write(this.GetType().FullName);

            bw.Write(inheritRotation);
            bw.Write(inheritPosition);
            bw.Write(faceCamera);

            bw.Write(minInvMass);
            bw.Write(maxInvMass);
            bw.Write(minForce);
            bw.Write(maxForce);
            bw.Write(minVelocity);
            bw.Write(maxVelocity);
            bw.Write(minSpawnTime);
            bw.Write(maxSpawnTime);
            bw.Write(minSpawnCount);
            bw.Write(maxSpawnCount);
            bw.Write(minLifeTime);
            bw.Write(maxLifeTime);
            bw.Write(minRotationSpeed);
            bw.Write(maxRotationSpeed);
            
            VectorWriter.Write4(bw, ref minColorRange);
            VectorWriter.Write4(bw, ref maxColorRange);

            bw.Write(minUVOffsetX);
            bw.Write(maxUVOffsetX);
            bw.Write(minUVOffsetY);
            bw.Write(maxUVOffsetY);
            bw.Write(textureOffsetX);
            bw.Write(textureOffsetY);
            VectorWriter.Write2(bw, ref minSize);
            VectorWriter.Write2(bw, ref maxSize);


            bw.Write(stopEmitAfterCount);
            bw.Write(stopEmitAfterTime);

            VectorWriter.Write3(bw, ref Position);
            QuaternionWriter.Write(bw, ref Rotation);

            bw.Write(affectorId);

            Serialise(bw);
        }

        /// <summary>
        /// FileMode.Create overwrites any existing file at that path.
        /// </summary>
        public void Serialise(string filename)
        {
            FileStream fs = new FileStream(filename, FileMode.Create);
            BinaryWriter bw = new BinaryWriter(fs);
            DoSerialise(bw);
            fs.Close();

        }

        /// <summary>
        /// Looks up the stored type name in this class's assembly and builds the type through its
        /// public parameterless constructor; an unknown name makes GetType return null, and
        /// CreateInstance then throws. Values go straight into fields, bypassing the min/max
        /// clamping of the properties.
        /// </summary>
        public static ParticleEmitter DoDeSerialise(BinaryReader br)
        {
            string className = br.ReadString();

            Type type = typeof(ParticleEmitter).Assembly.GetType(className);
            ParticleEmitter pe = (ParticleEmitter)Activator.CreateInstance(type);

            pe.inheritRotation = br.ReadBoolean();
            pe.inheritPosition = br.ReadBoolean();
            pe.faceCamera = br.ReadBoolean();
            pe.minInvMass = br.ReadSingle();
            pe.maxInvMass = br.ReadSingle();
            pe.minForce = br.ReadSingle();
            pe.maxForce = br.ReadSingle();
            pe.minVelocity = br.ReadSingle();
            pe.maxVelocity = br.ReadSingle();
            pe.minSpawnTime = br.ReadSingle();
            pe.maxSpawnTime = br.ReadSingle();
            pe.minSpawnCount = br.ReadInt32();
            pe.maxSpawnCount = br.ReadInt32();
            pe.minLifeTime = br.ReadSingle();
            pe.maxLifeTime = br.ReadSingle();
            pe.minRotationSpeed = br.ReadSingle();
            pe.maxRotationSpeed = br.ReadSingle();
            
            VectorReader.Read4(br, ref pe.minColorRange);
            VectorReader.Read4(br, ref pe.maxColorRange);
            
            pe.minUVOffsetX = br.ReadInt32();
            pe.maxUVOffsetX = br.ReadInt32();
            pe.minUVOffsetY = br.ReadInt32();
            pe.maxUVOffsetY = br.ReadInt32();
            pe.textureOffsetX = br.ReadSingle();
            pe.textureOffsetY = br.ReadSingle();

            VectorReader.Read2(br, ref pe.minSize);
            VectorReader.Read2(br, ref pe.maxSize);


            pe.stopEmitAfterCount = br.ReadInt32();
            pe.stopEmitAfterTime = br.ReadSingle();

            VectorReader.Read3(br, ref pe.Position);
            QuaternionReader.Read(br, ref pe.Rotation);

            pe.affectorId = br.ReadByte();


            pe.DeSerialise(br);

            return pe;
        }

        /// <summary>
        /// Reads the whole file into memory and closes it, then parses from a read-only
        /// MemoryStream.
        /// </summary>
        public static ParticleEmitter DeSerialise(string filename)
        {
            FileStream fs = File.OpenRead(filename);

            byte[] buffer = new byte[fs.Length];
            fs.Read(buffer, 0, buffer.Length);
            fs.Close();

            MemoryStream ms = new MemoryStream(buffer, false);
            BinaryReader br = new BinaryReader(ms);

            return DoDeSerialise(br);
        }  
    }
}
