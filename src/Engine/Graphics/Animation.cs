using System;
using System.IO;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

using Belvavio.Engine.Util;
using Belvavio.Engine.Resource;

namespace Belvavio.Engine.Graphics
{
    /// <summary>
    /// Represents an animation.
    /// </summary>
    public class Animation
    {
        private string name = string.Empty;
        /// <summary>
        /// Gets or sets the animation name.
        /// </summary>
        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }
        /// <summary>
        /// Gets the total key frames.
        /// </summary>
        public int TotalKeyFrames
        {
            get
            {
                if (Transforms == null)
                    return 0;

                return Transforms.Length;
            }
        }

        public Matrix[] Transforms;
        public Vector3[] Translations;
        public Quaternion[] Rotations;

        /// <summary>
        /// Rotations start as the identity quaternion (W = 1), not the all-zero default, which is
        /// not a valid rotation.
        /// </summary>
        public Animation(string name, int totalKeyFrames)
        {
            this.name = name;
            Transforms = new Matrix[totalKeyFrames];
            Translations = new Vector3[totalKeyFrames];
            Rotations = new Quaternion[totalKeyFrames];
            for (int i = 0; i < totalKeyFrames; i++)
            {
                Rotations[i].W = 1.0f;
            }
        }

        /// <summary>
        /// Copies the arrays one level deep. Matrix, Vector3 and Quaternion are value types, so the
        /// copy shares no frame data with the source.
        /// </summary>
        public Animation(Animation copy)
        {
            name = (string)copy.name.Clone();
            Transforms = (Matrix[])copy.Transforms.Clone();
            Translations = (Vector3[])copy.Translations.Clone();
            Rotations = (Quaternion[])copy.Rotations.Clone();
        }

        /// <summary>
        /// Serialises the animation to a BinaryWriter.
        /// </summary>
        /// <param name="bw">The BinaryWriter to serialise to.</param>
        /// <param name="root">Flags whether this is a root animation</param>
        public void Serialise(BinaryWriter bw, bool root)
        {
            bw.Write(name);
            bw.Write(TotalKeyFrames);

            for (int j = 0; j < TotalKeyFrames; j++)
            {
                MatrixWriter.Write(bw, ref Transforms[j]);
                if (root)
                {
                    VectorWriter.Write3(bw, ref Translations[j]);
                    QuaternionWriter.Write(bw, ref Rotations[j]);
                }
            }
        }

        /// <summary>
        /// Deserialises the animation from a BinaryReader.
        /// </summary>
        /// <param name="br">BinaryReader to deserialise from.</param>
        /// <param name="root">Flags whether this is a root animation</param>
        /// <returns>A new animation based on the deserialised data.</returns>
        public static Animation DeSerialise(BinaryReader br, bool root)
        {
            string name = br.ReadString();
            int totalKeyFrames = br.ReadInt32();

            Animation animation = new Animation(name, totalKeyFrames);

            // A non-root frame is 64 bytes (a 4x4 float matrix). A root frame adds 28 bytes,
            // making 92. Example: 10 root frames take 920 bytes.
            int framesize = 0; // Only load these values for root
            if (root)
                framesize = 12 + 16; // 1 * 12 (Vector3) + 1 * 16 (Quaternion)


            // 1 * 64 (Matrix) + framesize;
            byte[] buffer = new byte[(totalKeyFrames) * (64 + framesize)];
            // Reads all frames in one call and assumes the stream returns every byte requested.
            br.Read(buffer, 0, (totalKeyFrames) * (64 + framesize));

            int offset = 0;
            for (int j = 0; j < totalKeyFrames; j++)
            {
                MatrixReader.Read(buffer, offset, ref animation.Transforms[j]);
                offset += 64;

                // Non-root animations store only the matrix, so translation and rotation are taken
                // from it.
                if (!root)
                {
                    animation.Translations[j] = animation.Transforms[j].Translation;
                    animation.Rotations[j] = Quaternion.CreateFromRotationMatrix(animation.Transforms[j]);
                }
                else
                {
                    // In root frames, the stored translation and rotation follow the matrix.
                    VectorReader.Read(buffer, offset, ref animation.Translations[j]);
                    offset += 12;
                    QuaternionReader.Read(buffer, offset, ref animation.Rotations[j]);
                    offset += 16;
                }
            }
            return animation;
        }

        /// <summary>
        /// Deserialises the animation from a byte[].
        /// </summary>
        /// <param name="data">byte[] to deserialise from.</param>
        /// <param name="root">Flags whether this is a root animation</param>
        /// <returns>A new animation based on the deserialised data.</returns>
        public static Animation DeSerialise(byte[] data, bool root)
        {
            string name = BitConvert.BitToString(data);
            int totalKeyFrames = BitConvert.BitToInt(data);

            Animation animation = new Animation(name, totalKeyFrames);

            // Root frames get only their matrix here. Translations and rotations stay at zero and
            // identity, because this overload reads no root extras.
            for (int j = 0; j < totalKeyFrames; j++)
            {
                BitConvert.BitToMatrix(data, ref animation.Transforms[j]);
                if (!root)
                {
                    animation.Translations[j] = animation.Transforms[j].Translation;
                    animation.Rotations[j] = Quaternion.CreateFromRotationMatrix(animation.Transforms[j]);
                }
            }
            return animation;
        }

        /// <summary>
        /// Deserialises the animation collections from a resource.
        /// </summary>
        /// <param name="resource">Resource to load the data from.</param>
        /// <returns>A new animation based on the deserialised data.</returns>
        public static List<Dictionary<string, Animation>> DeSerialise_NEW(string resource)
        {
            using (BinaryReader br = MasterModelFile.GetResource(resource))
            {
                 ulong header = br.ReadUInt64();
                // Files whose first 8 bytes do not match this value are rejected with null, not an
                // exception.
                if (header != Model.BinVersion.BIN_IMPORT_VERSION_ANIM)
                    return null;

                int collections = br.ReadInt32();
                List<Dictionary<string, Animation>> animationcollections = new List<Dictionary<string, Animation>>(collections);
                

                for (int i = 0; i < collections; i++)
                {
                    int collectionSize = br.ReadInt32();
                    Dictionary<string, Animation> ani = new Dictionary<string, Animation>(collectionSize);
                    for (int j = 0; j < collectionSize; j++)
                    {
                        // Only the first collection is read as root data; all the others use the
                        // matrix-only layout.
                        Animation animation = DeSerialise(br, i == 0);
                        // Animation names must be unique within a collection, or Add throws.
                        ani.Add(animation.Name, animation);

                    }
                    animationcollections.Add(ani);
                }

                return animationcollections;

            }

        }

        /// <summary>
        /// Deserialises the animation collections from a file.
        /// </summary>
        /// <param name="filename">Filename  to load the data from.</param>
        /// <returns>A new animation based on the deserialised data.</returns>
        public static List<Dictionary<string, Animation>> DeSerialise(string filename)
        {
            // Loads the whole file into memory before parsing. The stream is closed before
            // parsing, so a parse error does not leave the file open.
            FileStream fs = File.OpenRead(filename);
            byte[] data = new byte[fs.Length];
            // Assumes a single Read fills the whole buffer.
            fs.Read(data, 0, data.Length);
            fs.Close();

            MemoryStream ms = new MemoryStream(data, false);
            BinaryReader br = new BinaryReader(ms);
            ulong header = br.ReadUInt64();
            if (header != Model.BinVersion.BIN_IMPORT_VERSION_ANIM)
                return null;

            int collections = br.ReadInt32();
            List<Dictionary<string, Animation>> animationcollections = new List<Dictionary<string, Animation>>(collections);

            for (int i = 0; i < collections; i++)
            {
                int collectionSize = br.ReadInt32();
                Dictionary<string, Animation> ani = new Dictionary<string, Animation>(collectionSize);
                for (int j = 0; j < collectionSize; j++)
                {
                    Animation animation = DeSerialise(br, i==0);
                    ani.Add(animation.Name, animation);

                }
                animationcollections.Add(ani);
            }

            return animationcollections;
        }

        /// <summary>
        /// Disposes the animation.
        /// </summary>
        public void Dispose()
        {
            Transforms = null;
            Translations = null;
            Rotations = null;
            return;
        }
    }
}
