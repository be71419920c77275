/*
 * Holds an oriented box tied to an optional skeleton bone, with an offset matrix and an id, and
 * moves these boxes to and from a binary layout. Each record is the id, then the bone's index or
 * -1 for none, then the offset matrix, then the box bounds. The box center is not written, so
 * every loaded or cloned box is centred at the origin. The list loaders read an 8-byte version
 * that must equal the collision import version, then an int count, then that many records. Each
 * record goes through the stream reader, which resolves bone indexes against the bone array the
 * caller passes.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Belvavio.Engine.Graphics;
using Belvavio.Engine.Resource;
using Belvavio.Engine.Util;

namespace Belvavio.Engine.Collision
{
    public class CollisionBox
    {
        /// <summary>
        /// Used by the physics engine
        /// </summary>
        public Matrix Offset = Matrix.Identity;
        /// <summary>
        /// Mainly used by the graphic engine when rendering debuging. Careful as this value is. Not set in game BG model!!
        /// </summary>
        private Color color = Color.White;
        private int id;
        private Bone bone;
        /// <summary>
        /// Clone and serialisation keep only its Bounds; the center is always rebuilt as zero.
        /// </summary>
        public OBB Obb;

        public int Id
        {
            get { return id; }
            set { id = value; }
        }

        public Bone Bone
        {
            get { return bone; }
            set { bone = value; }
        }

        public Color Color
        {
            get { return color; }
            set
            {
                color = value;
            }
        }

        public CollisionBox(OBB obb)
        {
            this.Obb = obb;
        }

        public CollisionBox(Bone bone, OBB obb)
        {
            this.bone = bone;
            this.Obb = obb;
        }

        public CollisionBox(Bone bone, OBB obb, Matrix offset)
        {
            this.bone = bone;
            this.Obb = obb;
            this.Offset = offset;
        }

        public CollisionBox(int id, Bone bone, OBB obb, Matrix offset)
        {
            this.id = id;
            this.bone = bone;
            this.Obb = obb;
            this.Offset = offset;
        }

        /// <summary>
        /// Builds a new OBB from Bounds alone, so the copy's center is zero whatever the source's
        /// was. The Bone is the same object as the source's, while the Matrix offset is a value
        /// copy.
        /// </summary>
        public CollisionBox Clone()
        {
            OBB clonedObb = new OBB(Vector3.Zero, this.Obb.Bounds);

            CollisionBox result = new CollisionBox(id, bone, clonedObb, this.Offset);
            return result;
        }

        /// <summary>
        /// The field order here must match both DeSerialise overloads: id, bone index, offset,
        /// bounds.
        /// </summary>
        public void Serialise(BinaryWriter bw)
        {
            bw.Write(id);
             // A missing bone is written as index -1, which the readers turn back into a null
             // bone.
             if (bone != null) bw.Write(bone.Index); else bw.Write(-1);
             MatrixWriter.Write(bw, ref Offset);
             Vector3 bounds = Obb.Bounds;
             VectorWriter.Write3(bw, ref bounds);
        }

        public static CollisionBox DeSerialise(BinaryReader br, Bone[] bones)
        {
            int id = br.ReadInt32();
            int bi = br.ReadInt32();
            Matrix offset = MatrixReader.Read(br);
            Vector3 bounds = VectorReader.Read3(br);

             Bone seBone = null;
             // Index -1 or a null bone array leaves the box without a bone. Any other index must
             // lie within the array, or the lookup throws.
             if (bones != null && bi >= 0)
                 seBone = bones[bi];

             OBB obb = new OBB(Vector3.Zero, bounds);

            CollisionBox cb = new CollisionBox(id, seBone, obb, offset);

            return cb;
        }

        /// <summary>
        /// Builds the box the same way as the stream overload, but takes its four fields from
        /// BitConvert calls on the array.
        /// </summary>
        public static CollisionBox DeSerialise(byte[] data, Bone[] bones)
        {
            int id = BitConvert.BitToInt(data);
            int bi = BitConvert.BitToInt(data);
            Matrix offset = BitConvert.BitToMatrix(data);
            Vector3 bounds = BitConvert.BitToVector3(data);

            Bone seBone = null;
            if (bones != null && bi >= 0)
                seBone = bones[bi];

            OBB obb = new OBB(Vector3.Zero, bounds);

            CollisionBox cb = new CollisionBox(id, seBone, obb, offset);

            return cb;
        }

        /// <summary>
        /// Reads the list from a named resource through MasterModelFile instead of from disk. It
        /// returns null when the leading version does not match, and the reader is disposed on
        /// every exit.
        /// </summary>
        public static List<CollisionBox> DeSerialise_NEW(string resource, Bone[] bones)
        {
            using (BinaryReader br = MasterModelFile.GetResource(resource))
            {
                ulong file = br.ReadUInt64();
                if (file != Model.BinVersion.BIN_IMPORT_VERSION_COLLISION)
                    return null;
                int count = br.ReadInt32();
                // The count sizes the list up front, so a negative count makes this constructor
                // throw.
                List<CollisionBox> BGCollisions = new List<CollisionBox>(count);
                for (int i = 0; i < count; i++)
                {
                    BGCollisions.Add(CollisionBox.DeSerialise(br, bones));
                }

                return BGCollisions;
            }
        }

        /// <summary>
        /// Loads the whole file into a buffer and closes it before parsing. It then uses the same
        /// layout as DeSerialise_NEW and returns null on a version mismatch.
        /// </summary>
        public static List<CollisionBox> DeSerialise(string filename, Bone[] bones)
        {
            using (FileStream fs = File.OpenRead(filename))
            {
                byte[] data = new byte[fs.Length];
                fs.Read(data, 0, data.Length);
                fs.Close();
                using (MemoryStream ms = new MemoryStream(data, false))
                {
                    using (BinaryReader br = new BinaryReader(ms))
                    {
                        ulong file = br.ReadUInt64();
                        if (file != Model.BinVersion.BIN_IMPORT_VERSION_COLLISION)
                            return null;
                        int count = br.ReadInt32();
                        List<CollisionBox> BGCollisions = new List<CollisionBox>(count);
                        for (int i = 0; i < count; i++)
                        {
                            BGCollisions.Add(CollisionBox.DeSerialise(br, bones));
                        }

                        return BGCollisions;
                    }
                }
            }
        }
    }
}
