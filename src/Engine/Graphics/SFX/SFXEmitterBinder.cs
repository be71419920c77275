/*
 * Binders attach a particle system's emitters to the scene. Each concrete binder's OnBind hangs
 * the emitter with index EmitterID either on a named bone of an entity or directly under a scene
 * object. The static BindLocation instead parents every emitter of a system to the scene root at
 * one fixed position. Binders are copied through Clone, which calls the copy constructors. They
 * are written to a binary stream as the full type name, then the emitter index, then any subclass
 * fields. DoDeSerialise reads the name back, creates that type from the executing assembly, and
 * lets DeSerialise read the remaining fields in the same order.
 */
using System;
using Microsoft.Xna.Framework;
using System.IO;

namespace Belvavio.Engine.Graphics.SFX
{
    public abstract class SFXEmitterBinder
    {
        /// <summary>
        /// Index handed to ParticleSystem.GetEmitter by each subclass's OnBind.
        /// </summary>
        protected int emitterID = 0;

        public int EmitterID
        {
            get { return emitterID; }
            set { emitterID = value; }
        }

        public static void BindLocation(ParticleSystem system, Vector3 location)
        {
            // All emitters of the system get the same location; no per-emitter offset is applied.
            foreach (ParticleEmitter emitter in system.Emitters)
            {
                SceneManager.Instance.root.AttachChild(emitter);
                emitter.Position = location;
            }
        }

        public abstract void OnBind(ParticleSystem system, SceneObject entity);

        public SFXEmitterBinder()
        {
        }

        public SFXEmitterBinder(SFXEmitterBinder source)
        {
            this.emitterID = source.emitterID;
        }

        public abstract SFXEmitterBinder Clone();

        public virtual void Serialise(BinaryWriter bw)
        {
            // The type name comes first because DoDeSerialise needs it to choose which class to
            // create before any field is read.
            bw.Write(this.GetType().FullName);
            bw.Write(this.emitterID);
        }

        public virtual void DeSerialise(BinaryReader br)
        {
            emitterID = br.ReadInt32();
        }

        public static SFXEmitterBinder DoDeSerialise(BinaryReader br)
        {
            String type = br.ReadString();

            System.Reflection.Assembly a = System.Reflection.Assembly.GetExecutingAssembly();
            Type t = a.GetType(type);

            // The named type must be in the executing assembly and have a parameterless
            // constructor; a name not found there gives a null Type.
            SFXEmitterBinder binder = (SFXEmitterBinder)Activator.CreateInstance(t);
            binder.DeSerialise(br);
            return binder;
        }
    }

    public class SFXEmitterBinder_BindToBone : SFXEmitterBinder
    {
        private String boneBinding;
        public String BoneBinding
        {
            get { return boneBinding; }
            set { boneBinding = value; }
        }

        public SFXEmitterBinder_BindToBone()
        {
        }

        public SFXEmitterBinder_BindToBone(SFXEmitterBinder_BindToBone source)
            : base(source)
        {
            this.boneBinding = source.boneBinding;
        }

        /// <summary>
        /// The scene object is cast to Entity for the bone attach, and the emitter picked by
        /// emitterID goes under the bone named by BoneBinding.
        /// </summary>
        public override void OnBind(ParticleSystem system, SceneObject entity)
        {
            (entity as Entity).AttachObjectToBone(system.GetEmitter(emitterID), boneBinding);
        }

        public override SFXEmitterBinder Clone()
        {
            return new SFXEmitterBinder_BindToBone(this);
        }

        public override void Serialise(BinaryWriter bw)
        {
            base.Serialise(bw);
            // Written after the base fields, so DeSerialise reads it only after base.DeSerialise
            // has consumed the type-independent part.
            bw.Write(boneBinding);
        }

        public override void DeSerialise(BinaryReader br)
        {
            base.DeSerialise(br);

            boneBinding = br.ReadString();
        }
    }

    public class SFXEmitterBinder_BindToEntity : SFXEmitterBinder
    {
        public SFXEmitterBinder_BindToEntity()
        {
        }

        public SFXEmitterBinder_BindToEntity(SFXEmitterBinder_BindToEntity source)
            : base(source)
        {
        }

        public override void OnBind(ParticleSystem system, SceneObject entity)
        {
            // The emitter becomes a direct child of the scene object rather than of one of its
            // bones.
            entity.AttachChild(system.GetEmitter(emitterID));
        }

        public override SFXEmitterBinder Clone()
        {
            return new SFXEmitterBinder_BindToEntity(this);
        }

        public override void Serialise(BinaryWriter bw)
        {
            base.Serialise(bw);
        }

        public override void DeSerialise(BinaryReader br)
        {
            base.DeSerialise(br);
        }
    }
}
