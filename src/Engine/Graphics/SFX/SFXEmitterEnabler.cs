/*
 * Enablers switch particle emitters on or off once a trigger is reached while an effect plays.
 * OnTick receives the particle system, the scene object and a time value. When the subclass's
 * condition holds, it sets the Enable flag of the emitter with index EmitterID to the configured
 * value and marks the enabler Toggled. The Time variant fires once the time passes ActivationTime,
 * and can target every emitter when EmitterID is -1. The KeyFrame variant fires once the entity's
 * spatial track reaches ActivationKey. Serialisation uses the same layout as the emitter binders:
 * full type name, emitter index, then subclass fields, with DoDeSerialise recreating the type by
 * reflection.
 */
using System;
using Microsoft.Xna.Framework;
using System.IO;

namespace Belvavio.Engine.Graphics.SFX
{
    public abstract class SFXEmitterEnabler
    {
        /// <summary>
        /// Set to true by OnTick when the trigger condition holds; OnTick never sets it back to
        /// false.
        /// </summary>
        protected bool toggled = false;
        protected int emitterID = 0;

        public bool Toggled
        {
            get { return toggled; }
            set { toggled = value; }
        }

        public int EmitterID
        {
            get { return emitterID; }
            set { emitterID = value; }
        }

        public abstract void OnTick(ParticleSystem system, SceneObject entity, float t);

        public SFXEmitterEnabler()
        {
        }

        public SFXEmitterEnabler(SFXEmitterEnabler source)
        {
            this.emitterID = source.emitterID;
        }

        public abstract SFXEmitterEnabler Clone();

        public virtual void Serialise(BinaryWriter bw)
        {
            // DoDeSerialise reads this name first to pick the class, so it must stay the first
            // value written.
            bw.Write(this.GetType().FullName);
            bw.Write(this.emitterID);
        }

        public virtual void DeSerialise(BinaryReader br)
        {
            emitterID = br.ReadInt32();
        }

        public static SFXEmitterEnabler DoDeSerialise(BinaryReader br)
        {
            String type = br.ReadString();

            System.Reflection.Assembly a = System.Reflection.Assembly.GetExecutingAssembly();
            Type t = a.GetType(type);

            // The concrete type needs a parameterless constructor, which every shown subclass
            // provides.
            SFXEmitterEnabler sfxee = (SFXEmitterEnabler)Activator.CreateInstance(t);
            sfxee.DeSerialise(br);
            return sfxee;
        }
    }

    public class SFXEmitterEnabler_Time : SFXEmitterEnabler
    {
        private float activationTime = 0;
        private bool enable = false;
        public float ActivationTime
        {
            get { return activationTime; }
            set { activationTime = value; }
        }

        public bool Enable
        {
            get { return enable; }
            set { enable = value; }
        }

        public SFXEmitterEnabler_Time()
        {
        }

        public SFXEmitterEnabler_Time(SFXEmitterEnabler_Time source)
            : base(source)
        {
            this.activationTime = source.activationTime;
            this.enable = source.enable;
        }

        public override void OnTick(ParticleSystem system, SceneObject entity, float t)
        {
            // The comparison is strict. With ActivationTime 2.0, a tick at t = 2.0 does nothing
            // and the next tick after it fires. Later ticks apply the same enable value again,
            // because nothing here checks toggled.
            if (t > activationTime)
            {
                this.toggled = true;
                // -1 selects every emitter in the system instead of one index.
                if (this.emitterID == -1)
                {
                    foreach (ParticleEmitter e in system.Emitters)
                    {
                        e.Enable = enable;
                    }
                }
                else
                {
                    system.GetEmitter(emitterID).Enable = enable;
                }
            }
        }

        public override SFXEmitterEnabler Clone()
        {
            return new SFXEmitterEnabler_Time(this);
        }

        public override void Serialise(BinaryWriter bw)
        {
            base.Serialise(bw);

            // A float and then a bool; DeSerialise must read them back in exactly this order.
            bw.Write(activationTime);
            bw.Write(enable);
        }

        public override void DeSerialise(BinaryReader br)
        {
            base.DeSerialise(br);

            activationTime = br.ReadSingle();
            enable = br.ReadBoolean();
        }
    }

    public class SFXEmitterEnabler_KeyFrame : SFXEmitterEnabler
    {
        private int activationKey = 0;
        private bool enable = false;
        public int ActivationKey
        {
            get { return activationKey; }
            set { activationKey = value; }
        }

        public bool Enable
        {
            get { return enable; }
            set { enable = value; }
        }

        public SFXEmitterEnabler_KeyFrame()
        {
        }

        public SFXEmitterEnabler_KeyFrame(SFXEmitterEnabler_KeyFrame source)
            : base(source)
        {
            this.activationKey = source.activationKey;
            this.enable = source.enable;
        }

        public override void OnTick(ParticleSystem system, SceneObject entity, float t)
        {
            // The scene object must be an Entity with a spatial track. The test is inclusive, so
            // with ActivationKey 3 the enabler fires at key frame 3 and on every later frame.
            Track track = (entity as Entity).GetSpatialTrack();
            if (track.KeyFrame >= activationKey)
            {
                this.toggled = true;
                system.GetEmitter(emitterID).Enable = enable;
            }
        }

        public override SFXEmitterEnabler Clone()
        {
            return new SFXEmitterEnabler_KeyFrame(this);
        }

        public override void Serialise(BinaryWriter bw)
        {
            base.Serialise(bw);

            // An int and then a bool, read back in the same order by DeSerialise.
            bw.Write(activationKey);
            bw.Write(enable);
        }

        public override void DeSerialise(BinaryReader br)
        {
            base.DeSerialise(br);

            activationKey = br.ReadInt32();
            enable = br.ReadBoolean();
        }
    }
}
