/*
 * A point-kind light source that adds a radius and an intensity, both defaulting to 1, to the
 * LightSource base. Each constructor passes the POINT_LIGHT type to the base. The copy
 * constructor, used by Clone, duplicates both values. DeSerialise and DoSerialise read and write
 * them after the base data, followed by the position.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Belvavio.Engine.Util;

namespace Belvavio.Engine.Graphics
{
    public class PointLight : LightSource
    {
        private float radius = 1f;
        public float Radius
        {
            get
            {
                return this.radius;
            }
            set
            {
                this.radius = value;
            }
        }

        private float lightIntensity = 1;
        public float LightIntensity
        {
            get
            {
                return this.lightIntensity;
            }
            set
            {
                this.lightIntensity = value;
            }
        }

        public PointLight(String name, SceneObject parent) : base(name, parent, LightSource.LightType.POINT_LIGHT)
        {
        }

        public PointLight(SceneObject parent)
            : base(parent, LightSource.LightType.POINT_LIGHT)
        {
        }

        public PointLight(PointLight source)
            : base(source)
        {
            this.radius = source.radius;
            this.lightIntensity = source.lightIntensity;
        }

        public PointLight() : base(LightType.POINT_LIGHT)
        {

        }

        /// <summary>
        /// Reads in exactly the order DoSerialise writes: base data, radius, intensity, then a
        /// three-component position. A change to one method needs the same change in the other.
        /// </summary>
        override public void DeSerialise(BinaryReader br)
        {
            base.DeSerialise(br);
            this.radius = br.ReadSingle();
            this.lightIntensity = br.ReadSingle();
            this.Position = VectorReader.Read3(br);
        }

        public override void DoSerialise(BinaryWriter bw)
        {
            base.DoSerialise(bw);
            bw.Write(this.radius);
            bw.Write(this.lightIntensity);
            // Position is passed by ref, which the language allows only for a field, not a
            // property.
            VectorWriter.Write3(bw, ref this.Position);
        }

        public override String ToString()
        {
            return this.Name + " - PointLight";
        }

        public override LightSource Clone()
        {
            return new PointLight(this);
        }
    }
}
