/*
 * Holds one skeleton joint (name, bind matrices, child links and a per-bone animation dictionary)
 * and reads and writes skeletons in a binary layout. Each bone's own record (name, inverse bind
 * matrix, child count and, optionally, animations) is written by Serialise and read by
 * DeSerialise. Parent and child links are written afterwards, as indices, by
 * SerialiseBoneHiearchy, and DeSerialiseBoneHiearchy restores them once every bone exists. The
 * skeleton loaders read a version tag, a bone count, each bone record and then the hierarchy, so
 * the child arrays sized in the first pass are filled in the second. Dispose walks down through
 * Children.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Belvavio.Engine.Util;
using Microsoft.Xna.Framework;


namespace Belvavio.Engine.Graphics
{
    public class Bone
    {
        public BoneController controller;
        
        /// <summary>
        /// Stays -1 until DeSerialiseBoneHiearchy sets it to the bone's position in the array; the
        /// hierarchy format stores links as these indices.
        /// </summary>
        private int index = -1;

        private string name = string.Empty;

        private Bone[] children;

        /// <summary>
        /// Left null for bone 0, because the hierarchy format writes no parent for the first bone
        /// in the array.
        /// </summary>
        public Bone Parent;

        public Matrix Transform = Matrix.Identity;

        public Vector3 Translation = Vector3.Zero;
        public Quaternion Rotation = Quaternion.Identity;

        public Quaternion q0;
        public Vector3 v0;

        /// <summary>
        /// On deserialise, BindPose is computed as the inverse of this matrix, so only this one is
        /// written to the stream.
        /// </summary>
        public Matrix InverseBoneBindMatrix = Matrix.Identity;
        public Matrix BindPose = Matrix.Identity;

        private Dictionary<string, Animation> animations;

        public Animation[] Tracks = new Animation[2] { null, null };

        public Bone[] Children
        {
            get { return children; }
            set { children = value; }
        }

        public int Index
        {
            get { return index; }
            set { index = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public Dictionary<string, Animation> Animations
        {
            get { return animations; }
            set { animations = value; }
        }

        public Bone() { }

        /// <summary>
        /// Copies the name, index and both bind matrices. Children gets only a new array of the
        /// same length whose entries are all null, and animations is the same dictionary object as
        /// the source's, not a copy. Parent, the pose fields, controller and Tracks keep their
        /// defaults.
        /// </summary>
        public Bone(Bone source)
        {
            this.name = source.name;
            this.index = source.index;
            this.InverseBoneBindMatrix = source.InverseBoneBindMatrix;
            this.BindPose = source.BindPose;
            if (source.Children != null)
            {
                this.children = new Bone[source.children.Length];
            }
            this.animations = source.animations;
        }

        /// <summary>
        /// Writes this bone's record: name, inverse bind matrix, then child count (0 when Children
        /// is null). If writeAnimation is set, the animation count and each animation follow, and a
        /// null dictionary writes count 0 and stops. Child indices are not written here but by
        /// SerialiseBoneHiearchy. The flag passed to Animation.Serialise is true only for the bone
        /// whose index is 0.
        /// </summary>
        public void Serialise(BinaryWriter bw, bool writeAnimation)
        {
            bw.Write(name);
            MatrixWriter.Write(bw, ref this.InverseBoneBindMatrix);

            if (children != null)
            {
                bw.Write(children.Length);
            }
            else
            {
                bw.Write(0);
            }

            if (writeAnimation)
            {
                if (animations == null)
                {
                    bw.Write(0);
                    return;
                }
                bw.Write(animations.Count);
                foreach (KeyValuePair<string, Animation> kvp in animations)
                {
                    kvp.Value.Serialise(bw, index == 0);
                }
            }
        }

        /// <summary>
        /// Serialises bone hiearchy index by index
        /// </summary>
        public static void SerialiseBoneHiearchy(BinaryWriter bw, Bone[] bones)
        {
            // Writes, for each bone in array order, its parent's index (skipped for bone 0) and
            // then each child's index. Example: root 0 with children 1 and 2, both childless,
            // writes 1, 2, then 0 for bone 1 and 0 for bone 2. The reader needs the same order and
            // the same child counts.
            for (int i = 0; i < bones.Length; i++)
            {
                if (i>0)
                {
                    bw.Write(bones[i].Parent.Index);
                }
                if (bones[i].Children != null)
                {
                    for (int j = 0; j < bones[i].Children.Length; j++)
                    {
                        bw.Write(bones[i].Children[j].Index);
                    }
                }
            }
        }

        /// <summary>
        /// Must run after every bone record is read, because it fills Children arrays whose length
        /// came from the stored child count. Bones stored with 0 children have null Children and
        /// read nothing. It also sets each bone's index to its array position, and reads parent
        /// indices only for i &gt; 0.
        /// </summary>
        public static void DeSerialiseBoneHiearchy(BinaryReader br, Bone[] bones)
        {
            for (int i = 0; i < bones.Length; i++)
            {
                bones[i].index = i;
                if (i>0)
                {
                    int pi = br.ReadInt32();
                    bones[i].Parent = bones[pi];
                }
                if (bones[i].Children != null)
                {
                    for (int j = 0; j < bones[i].Children.Length; j++)
                    {
                        int ci = br.ReadInt32();
                        bones[i].Children[j] = bones[ci];
                    }
                }
            }
        }

        /// <summary>
        /// Same layout and order as the BinaryReader overload, read from data through BitConvert.
        /// </summary>
        public static void DeSerialiseBoneHiearchy(byte[] data, Bone[] bones)
        {
            for (int i = 0; i < bones.Length; i++)
            {
                bones[i].index = i;
                if (i > 0)
                {
                    int pi = BitConvert.BitToInt(data);
                    bones[i].Parent = bones[pi];
                }
                if (bones[i].Children != null)
                {
                    for (int j = 0; j < bones[i].Children.Length; j++)
                    {
                        int ci = BitConvert.BitToInt(data);
                        bones[i].Children[j] = bones[ci];
                    }
                }
            }
        }

        /// <summary>
        /// Reads the record Serialise writes, in the same order, and derives BindPose by inverting
        /// the stored matrix. A child count of 0 or less leaves Children null. hasAnimation must
        /// match the writeAnimation used when writing, or later fields are read from the wrong
        /// place. Animations are keyed by name, so a duplicate name makes Dictionary.Add throw.
        /// </summary>
        public static Bone DeSerialise(BinaryReader br, bool hasAnimation, bool root)
        {
            Bone b = new Bone();

            b.name = br.ReadString();
            MatrixReader.Read(br, ref b.InverseBoneBindMatrix);
            Matrix.Invert(ref b.InverseBoneBindMatrix, out b.BindPose);

            int children = br.ReadInt32();
            if (children > 0)
            {
                b.Children = new Bone[children];
            }

            if (hasAnimation)
            {
                int anims = br.ReadInt32();
                if (anims > 0)
                {
                    b.animations = new Dictionary<string, Animation>(anims);
                    for (int i = 0; i < anims; i++)
                    {
                        Animation a = Animation.DeSerialise(br, root);
                        b.animations.Add(a.Name, a);
                    }
                }
            }
            return b;
        }


        /// <summary>
        /// Byte-array twin of the reader above, with the same field order.
        /// </summary>
        public static Bone DeSerialise(byte[] data, bool hasAnimation, bool root)
        {
            Bone b = new Bone();

            b.name = BitConvert.BitToString(data);
            BitConvert.BitToMatrix(data, ref b.InverseBoneBindMatrix);
            Matrix.Invert(ref b.InverseBoneBindMatrix, out b.BindPose);

            int children = BitConvert.BitToInt(data);
            if (children > 0)
            {
                b.Children = new Bone[children];
            }

            if (hasAnimation)
            {
                int anims = BitConvert.BitToInt(data);
                if (anims > 0)
                {
                    b.animations = new Dictionary<string, Animation>(anims);
                    for (int i = 0; i < anims; i++)
                    {
                        Animation a = Animation.DeSerialise(data, root);
                        b.animations.Add(a.Name, a);
                    }
                }
            }
            return b;
        }

        /// <summary>
        /// Returns null when the leading 64-bit tag differs from
        /// Model.BinVersion.BIN_IMPORT_VERSION_BONE. Bone records are read without animations, with
        /// the root flag true only for the first bone, and then the hierarchy. The reader is
        /// disposed on leaving the using block.
        /// </summary>
        public static Bone[] DeSerialise_NEW(string resource)
        {
            using (BinaryReader br = Resource.MasterModelFile.GetResource(resource))
            {
                UInt64 check = br.ReadUInt64();
                if(check != Model.BinVersion.BIN_IMPORT_VERSION_BONE)
                    return null;

                int count = br.ReadInt32();

                Bone[] bones = new Bone[count];

                for (int i = 0; i < count; i++)
                {
                    bones[i] = Bone.DeSerialise(br, false, i == 0);
                }

                Bone.DeSerialiseBoneHiearchy(br, bones);

                return bones;
            }

        }

        /// <summary>
        /// Same format as DeSerialise_NEW, but the whole file is read into memory first and parsed
        /// from a MemoryStream.
        /// </summary>
        public static Bone[] DeSerialise(string filename)
        {
            FileStream fs = File.OpenRead(filename);
            byte[] data = new byte[fs.Length];
            fs.Read(data, 0, data.Length);
            fs.Close();
            MemoryStream ms = new MemoryStream(data, false);
            BinaryReader br = new BinaryReader(ms);

            UInt64 check = br.ReadUInt64();
            if (check != Model.BinVersion.BIN_IMPORT_VERSION_BONE)
                return null;

            int count = br.ReadInt32();

            Bone[] bones = new Bone[count];

            for (int i = 0; i < count; i++)
            {
                bones[i] = Bone.DeSerialise(br, false, i == 0);
            }

            Bone.DeSerialiseBoneHiearchy(br, bones);

            return bones;
        }

        public void Dispose()
        {
            // Clear empties the dictionary for every bone that shares it, including copies made by
            // the copy constructor.
            if (this.animations != null)
            {
                this.animations.Clear();
            }
            this.animations = null;

            this.controller = null;

            // Disposes recursively down the hierarchy through Children; the Parent link is left as
            // it is.
            if (this.children != null)
            {
                for (int i = 0; i < this.children.Length; i++)
                {
                    this.children[i].Dispose();
                }
            }
            this.children = null;
            this.Tracks = null;
        }
    }
}
