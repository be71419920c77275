// Base of every particle system: the particle pool and its free slots, the emitters that spawn into
// it, the affectors that act on it, the shader it draws with, and the .ps reader and writer.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Belvavio.Engine.Resource;

namespace Belvavio.Engine.Graphics
{
    public abstract class ParticleSystem
    {
        protected Particle[] particles;
        /// <summary>
        /// Indices of the dead slots in particles; spawning pops one, retiring pushes it back.
        /// </summary>
        protected Stack<int> free;
        protected List<ParticleAffector> affectors = new List<ParticleAffector>();
        protected List<ParticleEmitter> emitters = new List<ParticleEmitter>();
        protected Shader particleShader;
        protected string assetName = string.Empty;
        protected ParticleRenderFlag renderFlag = ParticleRenderFlag.NORMAL;
        protected int bucket = 0;
        /// <summary>
        /// Set by KillParticles; the subclass's Update kills every particle and clears it.
        /// </summary>
        protected bool killParticles = false;
        protected bool hasAlive = false;
        /// <summary>
        /// Guards what Update hands over to Render, which run on different threads.
        /// </summary>
        protected readonly object Lock = new object();

        //--- Constructor (public)
        public ParticleSystem()
        {
        }

        public ParticleSystem(int maxParticles, Shader shader)
        {
            Allocate(maxParticles);
            this.particleShader = shader;
        }

        //--- Clone (protected)
        /// <summary>
        /// The clone gets its own empty pool of the same size and its own copies of the emitters and
        /// affectors. The shader is shared until the subclass sets its own; asset name and bucket
        /// are left for the caller.
        /// </summary>
        protected ParticleSystem(ParticleSystem source)
        {
            Allocate(source.particles.Length);
            this.renderFlag = source.renderFlag;
            this.particleShader = source.particleShader;
            foreach (ParticleEmitter pe in source.emitters)
            {
                this.emitters.Add(pe.Clone());
            }
            lock (source.affectors)
            {
                foreach (ParticleAffector pa in source.affectors)
                {
                    this.affectors.Add(pa.Clone());
                }
            }
        }

        //--- Properties (public)
        public List<ParticleEmitter> Emitters
        {
            get { return emitters; }
        }

        public Shader ParticleShader
        {
            get { return particleShader; }
        }

        /// <summary>
        /// The cache key the system was loaded under, and the file name it is saved under.
        /// </summary>
        public string AssetName
        {
            get { return assetName; }
            set { assetName = value; }
        }

        /// <summary>
        /// Which of ParticleManager's three update lists holds the system.
        /// </summary>
        public int Bucket
        {
            get { return bucket; }
            set { bucket = value; }
        }

        public ParticleRenderFlag RenderFlag
        {
            get { return renderFlag; }
        }

        public bool KillParticles
        {
            set { killParticles = value; }
        }

        //--- Methods (public)
        public ParticleEmitter GetEmitter(int index)
        {
            return emitters[index];
        }

        public ParticleAffector GetAffector(int index)
        {
            return affectors[index];
        }

        /// <summary>
        /// Turns each emitter's scheduled spawns into particles taken from the free slots. The
        /// emitter fills in motion, size, colour, lifetime and affector; the system starts the
        /// particle's life. A burst of world-space particles is spread evenly along the path from
        /// the emitter's LastSpawnPosition to where it is now, so a moving emitter leaves no gaps,
        /// unless InterpolationDirty says the emitter has jumped. When the pool is full the rest of
        /// a burst waits for free slots.
        /// </summary>
        public void GenerateParticles(float dt)
        {
            for (int e = 0; e < emitters.Count; e++)
            {
                ParticleEmitter pe = emitters[e];
                int count = pe.SpawnCount;
                if (count <= 0)
                {
                    continue;
                }

                Vector3 trail = Vector3.Zero;
                if (!pe.InterpolationDirty)
                {
                    trail = pe.LastSpawnPosition - pe.WorldPosition;
                }

                for (int i = 0; pe.SpawnCount > 0 && free.Count > 0; i++)
                {
                    int slot = free.Pop();
                    pe.GenerateParticle(ref particles[slot], dt);
                    particles[slot].Alive = true;
                    particles[slot].Age = 0;
                    particles[slot].StartSize = particles[slot].Size;

                    // The last particle of the burst starts at the emitter, the first one nearest
                    // to where the previous burst started. Emitter-bound particles keep positions
                    // relative to the emitter and are not moved.
                    if (!pe.InheritPosition)
                    {
                        float back = 1.0f - (i + 1) / (float)count;
                        particles[slot].Position.X += trail.X * back;
                        particles[slot].Position.Y += trail.Y * back;
                        particles[slot].Position.Z += trail.Z * back;
                    }
                    hasAlive = true;
                }

                pe.LastSpawnPosition = pe.WorldPosition;
                pe.InterpolationDirty = false;
            }
        }

        /// <summary>
        /// Drops every particle and makes a pool of the new size, all slots free.
        /// </summary>
        public virtual void Resize(int maxParticles)
        {
            Allocate(maxParticles);
        }

        public abstract void Update(float dt);

        /// <summary>
        /// technique: 0 normal, 1 glow, 2 distort.
        /// </summary>
        public abstract void Render(float dt, int technique);

        public abstract ParticleSystem Clone();

        /// <summary>
        /// The emitters go with the system; the shader is left to the subclass that draws with it,
        /// since a clone shares its source's until it sets its own.
        /// </summary>
        public virtual void Dispose()
        {
            foreach (ParticleEmitter pe in emitters)
            {
                pe.Dispose(true);
            }
            emitters.Clear();
            lock (affectors)
            {
                affectors.Clear();
            }
            this.particleShader = null;
        }

        //--- Methods (protected)
        /// <summary>
        /// Called when the system's shader has changed, so a subclass can pass it on.
        /// </summary>
        protected virtual void ChangeShader()
        {
        }

        private void Allocate(int maxParticles)
        {
            this.particles = new Particle[maxParticles];
            this.free = new Stack<int>(maxParticles);
            // Pushed from the top so slot 0 is handed out first.
            for (int i = maxParticles - 1; i >= 0; i--)
            {
                this.free.Push(i);
            }
            this.hasAlive = false;
        }

        #region Serialisation

        /// <summary>
        /// The subclass's own data, written after the base's and read back by DeSerialise.
        /// </summary>
        protected virtual void Serialise(BinaryWriter bw)
        {
        }

        /// <summary>
        /// Runs after the base has read its part, so particles, shader, emitters and affectors are
        /// already there.
        /// </summary>
        protected virtual void DeSerialise(BinaryReader br, string resourceGroup)
        {
        }

        /// <summary>
        /// Field order here is the file format and must match DoDeSerialise exactly: the full type
        /// name, max particles, render flag, the shader record, the emitters and the affectors (each
        /// a count and then the records), then the subclass's data.
        /// </summary>
        public void Serialise(string filename)
        {
            FileStream fs = new FileStream(filename, FileMode.Create);
            BinaryWriter bw = new BinaryWriter(fs);

            bw.Write(this.GetType().FullName);
            bw.Write(particles.Length);
            bw.Write((int)renderFlag);
            particleShader.Serialise(bw);

            bw.Write(emitters.Count);
            foreach (ParticleEmitter pe in emitters)
            {
                pe.DoSerialise(bw);
            }
            lock (affectors)
            {
                bw.Write(affectors.Count);
                foreach (ParticleAffector pa in affectors)
                {
                    pa.DoSerialise(bw);
                }
            }

            Serialise(bw);
            fs.Close();
        }

        /// <summary>
        /// Reads a system from master.dat; the resource name includes its .ps extension.
        /// </summary>
        public static ParticleSystem DeSerialise_NEW(string resource, string resourceGroup)
        {
            using (BinaryReader br = MasterModelFile.GetResource(resource))
            {
                return DoDeSerialise(br, resourceGroup);
            }
        }

        /// <summary>
        /// The whole file is read into memory first, which closes the file before parsing begins.
        /// </summary>
        public static ParticleSystem DeSerialise(string filename, string resourceGroup)
        {
            FileStream fs = File.OpenRead(filename);
            byte[] buffer = new byte[fs.Length];
            fs.Read(buffer, 0, buffer.Length);
            fs.Close();

            MemoryStream ms = new MemoryStream(buffer, false);
            BinaryReader br = new BinaryReader(ms);

            return DoDeSerialise(br, resourceGroup);
        }

        /// <summary>
        /// The class must live in the same assembly as ParticleSystem and have a public
        /// parameterless constructor, because Activator.CreateInstance needs one. The pool is made
        /// through Resize, so a subclass sizes its own buffers with it.
        /// </summary>
        private static ParticleSystem DoDeSerialise(BinaryReader br, string resourceGroup)
        {
            string className = br.ReadString();

            Type type = typeof(ParticleSystem).Assembly.GetType(className);
            ParticleSystem ps = (ParticleSystem)Activator.CreateInstance(type);

            ps.Resize(br.ReadInt32());
            ps.renderFlag = (ParticleRenderFlag)br.ReadInt32();
            ps.particleShader = Shader.DeSerialise(br, ContentLoader.Instance, RenderWindow.GraphicsDevice, resourceGroup);
            ps.ChangeShader();

            int count = br.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                ps.emitters.Add(ParticleEmitter.DoDeSerialise(br));
            }
            count = br.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                ps.affectors.Add(ParticleAffector.DoDeSerialise(br));
            }

            ps.DeSerialise(br, resourceGroup);
            return ps;
        }

        #endregion
    }
}
