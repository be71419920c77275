/*
 * Holds a named material: an effect asset name plus a dictionary of shader parameters, each a type
 * tag with a boxed value. Serialise writes the name, the effect asset, a count, then for each
 * parameter its key, its tag as an int and a value encoded by tag. The BinaryReader DeSerialise
 * reads that same layout back. The byte[] overload reads the same fields in the same order through
 * BitConvert calls on the array.
 */
using System;
using System.IO;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

using Belvavio.Engine.Util;

namespace Belvavio.Engine.Graphics
{
    /// <summary>
    /// Represents a material.
    /// </summary>
    public class Material
    {
        /// <summary>
        /// Keyed by parameter name; Dictionary.Add throws ArgumentException on a repeated name,
        /// both in AddParameter and while deserialising.
        /// </summary>
        private Dictionary<String, Param> parameters = new Dictionary<string, Param>();
        /// <summary>
        /// Gets the parameter list.
        /// </summary>
        public Dictionary<string, Param> Parameters
        {
            get { return parameters; }
        }

        private string name = String.Empty;
        /// <summary>
        /// Gets or sets the material name.
        /// </summary>
        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        private string effectAsset = String.Empty;
        /// <summary>
        /// Gets or sets the effect resource name.
        /// </summary>
        public string EffectAsset
        {
            get { return this.effectAsset; }
            set { this.effectAsset = value; }
        }

        /// <summary>
        /// Available parameter types.
        /// </summary>
        public enum ParamType
        {
            /// <summary>
            /// Stored as its int value (TEXTURE2D 0 up to FLOAT_ARRAY 6), so reordering or
            /// inserting members changes how stored materials read back.
            /// </summary>
            TEXTURE2D,
            MATRIX,
            FLOAT,
            VECTOR2,
            VECTOR3,
            VECTOR4,
            FLOAT_ARRAY,
        }

        public Material()
            : base()
        {

        }

        public Material(string name, string effectAsset)
        {
            this.name = name;
            this.effectAsset = effectAsset;

            return;
        }

        /// <summary>
        /// Adds a shader parameter.
        /// </summary>
        /// <param name="name">Parameter name.</param>
        /// <param name="value">Param to add.</param>
        public void AddParameter(string name, Param value)
        {
            parameters.Add(name, value);
        }

        /// <summary>
        /// Serialises the materitial to a binary writer.
        /// </summary>
        /// <param name="bw">BinaryWriter to serialise to.</param>
        public void Serialise(BinaryWriter bw)
        {
            bw.Write(name);
            bw.Write(effectAsset);

            // The count comes before the entries so the reader knows how many records to loop
            // over.
            bw.Write(parameters.Count);
            Vector2 vector2;
            Vector3 vector3;
            Vector4 vector4;
            Matrix matrix;
            float[] floatArray;
            int i;

            // Records follow the dictionary's enumeration order; the reader adds them back by key,
            // so lookups do not depend on that order.
            foreach (KeyValuePair<string, Param> keyvalue in parameters)
            {
                bw.Write(keyvalue.Key);
                bw.Write((int)keyvalue.Value.Type);
                // No default case: an unknown tag writes nothing after itself, and the reader
                // likewise reads nothing for it, so the two sides stay in step.
                switch (keyvalue.Value.Type)
                {
                    case ParamType.FLOAT:
                        // Each cast unboxes, so Value must hold exactly the type its tag names: a
                        // boxed double tagged FLOAT throws InvalidCastException.
                        bw.Write((float)keyvalue.Value.Value);
                        break;

                    case ParamType.VECTOR2:
                        vector2 = (Vector2)keyvalue.Value.Value;
                        VectorWriter.Write2(bw, ref vector2);
                        break;

                    case ParamType.VECTOR3:
                        vector3 = (Vector3)keyvalue.Value.Value;
                        VectorWriter.Write3(bw, ref vector3);
                        break;

                    case ParamType.VECTOR4:
                        vector4 = (Vector4)keyvalue.Value.Value;
                        VectorWriter.Write4(bw, ref vector4);
                        break;

                    case ParamType.MATRIX:
                        matrix = (Matrix)keyvalue.Value.Value;
                        MatrixWriter.Write(bw, ref matrix);
                        break;

                    case ParamType.TEXTURE2D:
                        // A texture is stored by its asset name string, not by its pixel data.
                        bw.Write((string)keyvalue.Value.Value);
                        break;

                    case ParamType.FLOAT_ARRAY:
                        // Length prefix, then the floats: {0.5, 1} writes int 2 followed by two
                        // 4-byte floats, 12 bytes in all.
                        floatArray = (float[])keyvalue.Value.Value;
                        bw.Write(floatArray.Length);
                        for (i = 0; i < floatArray.Length; i++)
                        {
                            bw.Write(floatArray[i]);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Deserialises the material from a BinaryeReader.
        /// </summary>
        /// <param name="br">BinaryReader to deserialise from.</param>
        /// <returns>A new Material based on the deserialised data.</returns>
        public static Material DeSerialise(BinaryReader br, ContentLoader content)
        {
            Material material = new Material();

            material.name = br.ReadString();
            material.effectAsset = br.ReadString();

            int count = br.ReadInt32();

            ParamType type;
            Param Param;
            int length;
            float[] values;

            for (int i = 0; i < count; i++)
            {
                string paramname = br.ReadString();
                // The cast does not check the range, so a number outside the enum matches no case
                // and leaves the parameter's Value null.
                type = (ParamType)br.ReadInt32();

                Param = new Param();
                Param.Type = type;

                switch (type)
                {
                    case ParamType.TEXTURE2D:
                        Param.Value = br.ReadString();
                        break;

                    case ParamType.FLOAT:
                        Param.Value = br.ReadSingle();
                        break;

                    case ParamType.FLOAT_ARRAY:
                        // The array is sized from the stream; a negative length makes the array
                        // allocation throw OverflowException.
                        length = br.ReadInt32();
                        values = new float[length];
                        for (int j = 0; j < length; j++)
                        {
                            values[j] = br.ReadSingle();
                        }

                        Param.Value = values;
                        break;

                    case ParamType.VECTOR2:
                        // The returned vector is boxed into Value, so Serialise can unbox it with
                        // the matching cast.
                        Param.Value = VectorReader.Read2(br);
                        break;

                    case ParamType.VECTOR3:
                        Param.Value = VectorReader.Read3(br);
                        break;

                    case ParamType.VECTOR4:
                        Param.Value = VectorReader.Read4(br);
                        break;

                    case ParamType.MATRIX:
                        Param.Value = MatrixReader.Read(br);
                        break;
                }

                // A repeated name in the stream throws ArgumentException here and stops the load.
                material.Parameters.Add(paramname, Param);
            }

            return material;
        }

        /// <summary>
        /// Represents a shader Param.
        /// </summary>
        public class Param
        {
            #region Public Fields

            /// <summary>
            /// Type of the Param.
            /// </summary>
            public ParamType Type;
            /// <summary>
            /// Value of the Param.
            /// </summary>
            public object Value;

            #endregion

            /// <summary>
            /// Leaves Type at TEXTURE2D, the enum's zero value, and Value null until they are set.
            /// </summary>
            public Param()
            {
            }

            public Param(ParamType type, object value)
            {
                this.Type = type;
                this.Value = value;
            }

            public void SetValue(object value)
            {
                this.Value = value;
            }

            public void SetType(ParamType type)
            {
                this.Type = type;
            }
        }

        /// <summary>
        /// Same field order and tag handling as the BinaryReader overload, with the values taken
        /// from the byte array instead.
        /// </summary>
        public static Material DeSerialise(byte[] data, ContentLoader content)
        {
            Material material = new Material();

           material.name = BitConvert.BitToString(data);
            material.effectAsset = BitConvert.BitToString(data);

            int count = BitConvert.BitToInt(data);

            ParamType type;
            Param Param;
            int length;
            float[] values;

            for (int i = 0; i < count; i++)
            {
                string paramname = BitConvert.BitToString(data);
                type = (ParamType)BitConvert.BitToInt(data);

                Param = new Param();
                Param.Type = type;

                switch (type)
                {
                    case ParamType.TEXTURE2D:
                        Param.Value = BitConvert.BitToString(data);
                        break;

                    case ParamType.FLOAT:
                        Param.Value = BitConvert.BitToFloat(data);
                        break;

                    case ParamType.FLOAT_ARRAY:
                        // Length comes first, then that many floats, matching the layout Serialise
                        // writes for FLOAT_ARRAY.
                        length = BitConvert.BitToInt(data); ;
                        values = new float[length];
                        for (int j = 0; j < length; j++)
                        {
                            values[j] = BitConvert.BitToFloat(data);
                        }

                        Param.Value = values;
                        break;

                    case ParamType.VECTOR2:
                        Param.Value = BitConvert.BitToVector2(data);
                        break;

                    case ParamType.VECTOR3:
                        Param.Value = BitConvert.BitToVector3(data);
                        break;

                    case ParamType.VECTOR4:
                        Param.Value = BitConvert.BitToVector4(data);
                        break;

                    case ParamType.MATRIX:
                        Param.Value = BitConvert.BitToMatrix(data);
                        break;
                }

                // As in the stream overload, Add throws if the data repeats a parameter name.
                material.Parameters.Add(paramname, Param);
            }

            return material;
        }
    }
}
