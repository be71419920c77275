/*
 * Base for particle affectors. Subclasses implement Apply, Clone and their own payload Serialise
 * and DeSerialise, while this class holds the shared name and byte id and frames each record. A
 * record is the type's full name, then the name, the id and the subclass payload. DoDeSerialise
 * reads the type name back, creates that type through its parameterless constructor and lets the
 * new instance read its own payload.
 */
using System;
using System.IO;
using System.Reflection;

namespace Belvavio.Engine.Graphics {
    public abstract class ParticleAffector {
        private string name = "NewAffector";
        public string Name { get { return name; } set { name = value; } }

        /// <summary>
        /// CommonAffector2 matches this against each particle's AffectorId. It is a single byte, so
        /// it ranges from 0 to 255.
        /// </summary>
        protected byte id;
        public byte Id { get { return id; } set { id = value; } }

        public ParticleAffector() {
        }

        public ParticleAffector(string name) {
            this.name = name;
        }

        protected ParticleAffector(ParticleAffector source) {
            this.name = source.name;
            this.id = source.id;
        }

        public void Serialise(string filename) {
            // FileMode.Create overwrites any existing file of that name.
            FileStream fs = new FileStream(filename, FileMode.Create);
            BinaryWriter bw = new BinaryWriter(fs);
            this.DoSerialise(bw);
            fs.Close();
        }

        public void DoSerialise(BinaryWriter bw) {
            bw.Write(this.GetType().FullName);
            bw.Write(this.name);
            bw.Write(this.id);
            this.Serialise(bw);
        }

        public static ParticleAffector DoDeSerialise(BinaryReader br) {
            string type = br.ReadString();
            Assembly a = Assembly.GetExecutingAssembly();
            // The lookup only searches the executing assembly, so only affector types defined
            // there can be restored. CreateInstance also needs the type to have a public
            // parameterless constructor.
            Type t = a.GetType(type);
            ParticleAffector p = (ParticleAffector)System.Activator.CreateInstance(t);
            p.name = br.ReadString();
            p.Id = br.ReadByte();
            p.DeSerialise(br);
            return p;
        }

        public static ParticleAffector DeSerialise(string filename) {
            FileStream fs = File.OpenRead(filename);
            // The whole file is read into memory first and then parsed from a read-only
            // MemoryStream.
            byte[] bytes = new byte[fs.Length];
            fs.Read(bytes, 0, bytes.Length);
            fs.Close();
            MemoryStream ms = new MemoryStream(bytes, false);
            BinaryReader br = new BinaryReader(ms);
            return DoDeSerialise(br);
        }

        public abstract void Apply(Particle[] particles, float dt, ParticleSystem system);
        public abstract void Serialise(BinaryWriter bw);
        public abstract void DeSerialise(BinaryReader br);
        public abstract ParticleAffector Clone();
    }
}
