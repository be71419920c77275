/*
 * Loads and saves a model in a binary format and manages the lifetime of its mesh data. Serialise
 * writes version, renderer name, bones with their hierarchy, meshes, shaders, collision boxes and
 * centre into one file, and both DeSerialise methods read that same sequence back, so a change to
 * the order must be made in all three. The SerialiseShaders, SerialiseMeshes, SerialiseBones and
 * SerialiseAnimations methods each write one section to its own file under ModelManager.ModelPath.
 * CreateInstance passes the model's lists to each ModelInstance and records it; InstanceDisposed
 * removes it and, once none remain and the asset name passes a prefix check, Dispose releases the
 * meshes and clears the model's references.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Belvavio.Engine.Collision;
using System.Diagnostics;
using Belvavio.Engine.Core;
using Belvavio.Engine.Util;
using System.IO;
using Belvavio.Engine.Resource;

namespace Belvavio.Engine.Graphics {
    /// <summary>
    /// Also imports colission info and reads geo create/write bin functions
    /// </summary>
    public class Model {
        #region XNBStuff

        /// <summary>
        /// The export values are written as the leading ulong of each file; the loaders accept only
        /// BIN_EXPORT_VERSION, and each import constant holds the same value as its export
        /// counterpart.
        /// </summary>
        public struct BinVersion {
            public const ulong BIN_IMPORT_VERSION_MESH = 200710312;
            public const ulong BIN_IMPORT_VERSION_ANIM = 20071204;
            public const ulong BIN_IMPORT_VERSION_BONE = 200710312;
            public const ulong BIN_IMPORT_VERSION_MATERIAL = 200710312;
            public const ulong BIN_IMPORT_VERSION_COLLISION = 20071120;
            public const ulong BIN_IMPORT_VERSION = 642273344;

            public const ulong BIN_EXPORT_VERSION_MESH = 200710312;
            public const ulong BIN_EXPORT_VERSION_ANIM = 20071204;
            public const ulong BIN_EXPORT_VERSION_BONE = 200710312;
            public const ulong BIN_EXPORT_VERSION_MATERIAL = 200710312;
            public const ulong BIN_EXPORT_VERSION_COLLISION = 20071120;
            public const ulong BIN_EXPORT_VERSION = 642273344;
        }

        /// <summary>
        /// The filename is used as given, whereas the section writers below prefix
        /// ModelManager.ModelPath.
        /// </summary>
        public void Serialise(string filename) {
            System.IO.FileStream fs = new FileStream(filename, FileMode.Create);
            BinaryWriter writer = new BinaryWriter(fs);

            // File order is: version, renderer, bone count and bones, meshes, shaders, collision
            // boxes, centre; the loaders read in this same order.
            writer.Write(BinVersion.BIN_EXPORT_VERSION);
            // A null renderer is written as an empty string, since BinaryWriter cannot write a
            // null string, and the loaders always read a string here.
            writer.Write(this.renderer ?? string.Empty);

            // Bones are written only when a root bone is set; otherwise a count of zero tells the
            // loaders to skip both the bone records and the hierarchy block.
            if (rootBone != null) {
                writer.Write(this.bones.Length);
                for (int i = 0; i < this.bones.Length; i++) {
                    // The true flag selects the bone record form that the loaders read back with
                    // Bone.DeSerialise(reader, true, ...); SerialiseBones writes with false
                    // instead.
                    this.bones[i].Serialise(writer, true);
                }
                // The hierarchy follows all bone records, matching the loaders, which read it only
                // once the whole bones array is filled.
                Bone.SerialiseBoneHiearchy(writer, this.bones);
            } else {
                writer.Write(0);
            }


            writer.Write(meshes.Count);
            foreach (Mesh m in meshes) {
                m.Serialise(writer);
            }

            writer.Write(shaders.Count);
            foreach (Shader s in shaders) {
                s.Serialise(writer);
            }


            // Written after the shaders because the loaders read collision boxes last, after bones
            // exist, and give each box the bone array.
            writer.Write(obbList.Count);
            foreach (CollisionBox coll in obbList) {
                coll.Serialise(writer);
            }

            // The centre is the final field; a file cut short here fails in the loaders' last
            // read.
            VectorWriter.Write3(writer, ref this.centerPosition);

            fs.Close();
        }

        /// <summary>
        /// Writes only the material section: the material version, the renderer name and the
        /// shaders.
        /// </summary>
        public void SerialiseShaders(string filename) {
            FileStream fs = new System.IO.FileStream(ModelManager.ModelPath + filename, FileMode.Create);
            BinaryWriter writer = new System.IO.BinaryWriter(fs);

            writer.Write(BinVersion.BIN_EXPORT_VERSION_MATERIAL);

            writer.Write(this.renderer);

            writer.Write(shaders.Count);
            foreach (Shader s in shaders) {
                s.Serialise(writer);
            }
            fs.Close();
        }
        /// <summary>
        /// Writes only the mesh section: the mesh version, the mesh count and each mesh.
        /// </summary>
        public void SerialiseMeshes(string filename) {
            FileStream fs = new System.IO.FileStream(ModelManager.ModelPath + filename, FileMode.Create);
            BinaryWriter writer = new System.IO.BinaryWriter(fs);

            writer.Write(BinVersion.BIN_EXPORT_VERSION_MESH);

            writer.Write(meshes.Count);
            foreach (Mesh m in meshes) {
                m.Serialise(writer);
            }
            fs.Close();
        }

        /// <summary>
        /// Requires bones to be set, since bones.Length is read directly; the false flag writes a
        /// different bone record form from the one Serialise uses.
        /// </summary>
        public void SerialiseBones(string filename) {
            FileStream fs = new System.IO.FileStream(ModelManager.ModelPath + filename, FileMode.Create);
            BinaryWriter writer = new System.IO.BinaryWriter(fs);

            writer.Write(BinVersion.BIN_EXPORT_VERSION_BONE);

            writer.Write(bones.Length);
            foreach (Bone bone in bones) {
                bone.Serialise(writer, false);
            }
            Bone.SerialiseBoneHiearchy(writer, this.bones);

            fs.Close();
        }

        /// <summary>
        /// For each bone in array order, writes the count of its named animations and then each
        /// animation, so a reader must know the bone order to match animations to bones; the flag
        /// is true only for bone 0, the index the loaders make the root.
        /// </summary>
        public void SerialiseAnimations(string filename) {
            FileStream fs = new System.IO.FileStream(ModelManager.ModelPath + filename, FileMode.Create);
            BinaryWriter writer = new System.IO.BinaryWriter(fs);

            writer.Write(BinVersion.BIN_EXPORT_VERSION_ANIM);

            writer.Write(bones.Length);
            for (int boneNo = 0; boneNo < this.bones.Length; boneNo++) {
                writer.Write(bones[boneNo].Animations.Count);
                foreach (KeyValuePair<string, Animation> pair in bones[boneNo].Animations) {
                    pair.Value.Serialise(writer, boneNo == 0);
                }
            }
            fs.Close();
        }

        /// <summary>
        /// Import a binary version of model (create a Model), only 1 model/file allowed, std ext = .bin file.
        /// </summary>
        public static Model DeSerialise_NEW(string resource, ContentLoader content, GraphicsDevice device, BufferUsage resourceUsage, string resourceGroup) {
            // The using block disposes the reader from MasterModelFile on both return and throw.
            using (BinaryReader reader = MasterModelFile.GetResource(resource)) {
                ulong version = reader.ReadUInt64();
                // Only an exact match with the export version is accepted; any other first ulong
                // stops the load before anything else is read.
                if (version != BinVersion.BIN_EXPORT_VERSION) {
                    throw new Exception("Cannot load model, invalid format (export version: " + version + ", import version: " + BinVersion.BIN_IMPORT_VERSION + ")");
                } else {
                    Model model = new Model();
                    // Directory and extension are stripped, e.g. "models/knight.bin" gives
                    // "knight".
                    model.assetName = Path.GetFileNameWithoutExtension(resource);
                    // The loaders read a renderer string here, which Serialise writes after the
                    // version.
                    model.renderer = reader.ReadString();

                    //BONES
                    int boneCount = reader.ReadInt32();
                    // With a zero count, bones and RootBone stay null, and the collision boxes
                    // below are read with a null bone array.
                    if (boneCount > 0) {
                        model.bones = new Bone[boneCount];
                        for (int boneNo = 0; boneNo < boneCount; boneNo++) {
                            model.bones[boneNo] = Bone.DeSerialise(reader, true, (boneNo == 0));
                        }
                        Bone.DeSerialiseBoneHiearchy(reader, model.bones);
                        // Bone 0 is the root, the same index flagged as root in the
                        // Bone.DeSerialise calls above.
                        model.RootBone = model.bones[0];
                    }

                    //MESHES 
                    int meshCount = reader.ReadInt32();
                    // The count only sets the initial capacity; a count of zero gives an empty
                    // list, not null.
                    model.Meshes = new List<Mesh>(meshCount);
                    for (int meshNo = 0; meshNo < meshCount; meshNo++) {
                        model.meshes.Add(Mesh.DeSerialise(reader, device, resourceUsage));
                    }

                    //SHADERS (effects)
                    int shCount = reader.ReadInt32();
                    model.Shaders = new List<Shader>(shCount);
                    for (int shNo = 0; shNo < shCount; shNo++) {
                        model.Shaders.Add(Shader.DeSerialise(reader, content, device, resourceGroup));
                    }

                    //COLLISION BOXES
                    int collBoxCount = reader.ReadInt32();
                    for (int collBoxNo = 0; collBoxNo < collBoxCount; collBoxNo++) {
                        // Boxes are appended to the list made by the field initializer, and each
                        // receives the bone array read above.
                        model.obbList.Add(CollisionBox.DeSerialise(reader, model.bones));
                    }
                    // The centre is read last, matching its place in Serialise.
                    VectorReader.Read3(reader, ref model.centerPosition);
                    return model;
                }
            }
        }

        /// <summary>
        /// Import a binary version of model (create a Model), only 1 model/file allowed, std ext = .bin file.
        /// </summary>
        public static Model DeSerialise(string filename, ContentLoader content, GraphicsDevice device, BufferUsage resourceUsage, string resourceGroup) {
            // The whole file is read into a read-only MemoryStream and the file is closed before
            // any parsing, so the file handle is not held while meshes and shaders load.
            System.IO.BinaryReader reader; //Open the file with a binary reader (filename)
            {
                System.IO.FileStream fs = System.IO.File.OpenRead(filename);
                byte[] buffer = new byte[fs.Length];
                fs.Read(buffer, 0, buffer.Length);
                fs.Close();
                System.IO.MemoryStream ms = new System.IO.MemoryStream(buffer, false);
                reader = new System.IO.BinaryReader(ms);
            }

            ulong version = reader.ReadUInt64();
            if (version != Model.BinVersion.BIN_EXPORT_VERSION) {
                throw new Exception("Cannot load model, invalid format (export version: " + version + ", import version: " + Model.BinVersion.BIN_IMPORT_VERSION + ")");
            } else {
                Model model = new Model();
                // Everything after the last slash or backslash, minus the last four characters,
                // becomes the asset name: "models/knight.bin" gives i = 7 and len = 17 - 4 - 7 =
                // 6, so "knight". With no separator LastIndexOfAny returns -1 and i becomes 0.
                int i = (filename.LastIndexOfAny(new char[] { '/', '\\' }) + 1);
                int len = filename.Length - 4 - i;
                model.assetName = filename.Substring(i, len);
                // From here the parsing matches DeSerialise_NEW step for step.
                model.renderer = reader.ReadString();

                //BONES
                int boneCount = reader.ReadInt32();
                if (boneCount > 0) {
                    model.bones = new Bone[boneCount];
                    for (int boneNo = 0; boneNo < boneCount; boneNo++) {
                        model.bones[boneNo] = Bone.DeSerialise(reader, true, (boneNo == 0));
                    }
                    Bone.DeSerialiseBoneHiearchy(reader, model.bones);
                    model.RootBone = model.bones[0];
                }


                //MESHES 
                int meshCount = reader.ReadInt32();
                model.Meshes = new List<Mesh>(meshCount);
                for (int meshNo = 0; meshNo < meshCount; meshNo++) {
                    model.meshes.Add(Mesh.DeSerialise(reader, device, resourceUsage));
                }

                //SHADERS (effects)
                int shCount = reader.ReadInt32();
                model.Shaders = new List<Shader>(shCount);
                for (int shNo = 0; shNo < shCount; shNo++) {
                    model.Shaders.Add(Shader.DeSerialise(reader, content, device, resourceGroup));
                }

                //COLLISION BOXES
                int collBoxCount = reader.ReadInt32();
                for (int collBoxNo = 0; collBoxNo < collBoxCount; collBoxNo++) {
                    model.obbList.Add(CollisionBox.DeSerialise(reader, model.bones));
                }
                VectorReader.Read3(reader, ref model.centerPosition);
                return model;
            }
        }
        private static float ko(byte[] flip) {
            return flip[0] << 24 | flip[1] << 08 | flip[2] << 04 | flip[3];
        }
        #endregion XNBStuff


        /// <summary>
        /// Passed to each ModelInstance by CreateInstance; InstanceDisposed tests the prefix of the
        /// instance's AssetName to decide on disposal.
        /// </summary>
        private string assetName = string.Empty;

        /// <summary>
        /// Every instance made by CreateInstance; when InstanceDisposed empties it, the model may
        /// dispose itself.
        /// </summary>
        private List<ModelInstance> instances = new List<ModelInstance>();

        /// <summary>
        /// Non-null from construction, so the loaders can append boxes without creating the list.
        /// </summary>
        private List<CollisionBox> obbList = new List<CollisionBox>();

        /// <summary>
        /// Filled by the loaders and passed to every instance.
        /// </summary>
        private Vector3 centerPosition;


        #region Properties

        private bool disposed;
        /// <summary>
        /// Set true by the constructors that take existing mesh lists; Dispose uses it to choose
        /// between lowering a reference count and disposing each mesh.
        /// </summary>
        public bool SharedMesh;
        public bool Disposed => this.disposed;

        /// <summary>
        /// A name, resolved through RendererManager.GetRenderer each time CreateInstance runs.
        /// </summary>
        private string renderer;
        public string Renderer {
            get => this.renderer;
            set => this.renderer = value;
        }

        /// <summary>
        /// Index 0 is the root bone in every path that sets rootBone here.
        /// </summary>
        private Bone[] bones;
        public Bone[] Bones {
            get => bones;
            set => this.bones = value;
        }
        private List<Mesh> meshes;
        public List<Mesh> Meshes {
            get => this.meshes;
            set => this.meshes = value;
        }
        /// <summary>
        /// Root bone used for transforming bones.
        /// </summary>
        private Bone rootBone;
        public Bone RootBone {
            get => this.rootBone;
            set => this.rootBone = value;
        }
        /// <summary>
        /// Asset name used for identifying model.
        /// </summary>
        public string AssetName
        {
            get => assetName;
            set => this.assetName = value;
        }

        private List<Shader> shaders;
        public List<Shader> Shaders {
            get => this.shaders;
            set => this.shaders = value;
        }
        public List<ModelInstance> Instances {
            get => this.instances;
            set => this.instances = value;
        }
        public List<CollisionBox> ObbList {
            get => this.obbList;
            set => this.obbList = value;
        }
        #endregion Properties

        /// <summary>
        /// Used by the loaders; meshes, shaders and bones stay null until they are assigned.
        /// </summary>
        public Model() {
            SharedMesh = false;
        }
        /// <summary>
        /// Takes mesh lists held elsewhere and raises each mesh's RefCount by one, marking the
        /// model as sharing so Dispose does not dispose those meshes directly.
        /// </summary>
        public Model(List<Mesh> meshes, List<Shader> shaders) {
            this.meshes = meshes;
            this.shaders = shaders;
            for (int i = 0; i < meshes.Count; i++) {
                meshes[i].RefCount += 1;
            }
            SharedMesh = true;
        }
        public Model(List<Mesh> meshes, List<Shader> shaders, Bone[] bones) {
            this.meshes = meshes;
            this.shaders = shaders;
            this.bones = bones;
            // bones[0] becomes the root; an empty array throws IndexOutOfRangeException.
            this.rootBone = bones[0];
            for (int i = 0; i < meshes.Count; i++) {
                meshes[i].RefCount += 1;
            }
            SharedMesh = true;
        }

        public Model(List<Mesh> meshes, List<Shader> shaders, Bone[] bones, List<Dictionary<string, Animation>> animations) {
            this.meshes = meshes;
            this.shaders = shaders;
            this.bones = bones;
            this.rootBone = bones[0];
            for (int i = 0; i < meshes.Count; i++) {
                meshes[i].RefCount += 1;
            }
            SharedMesh = true;
        }

        #region Instance Stuff
        /// <summary>Creates an instance of the model.</summary>
        public ModelInstance CreateInstance(ContentLoader content, GraphicsDevice device) {
            // The renderer is looked up by its stored name on each call; the instance receives
            // this model's mesh, shader, bone and collision references and records this model as
            // its creator.
            Renderer renderer = Graphics.RendererManager.GetRenderer(this.renderer);
            ModelInstance instance = new ModelInstance(content, this.meshes, this.shaders, this.bones, obbList, renderer, device, assetName, centerPosition);
            instances.Add(instance);
            instance.WhoCreatedMe = this;
            return instance;
        }

        /// <summary>Removes reference to instance from list of instances. If only game data gets created, then disposes.</summary>
        public void InstanceDisposed(ModelInstance instance) {
            // Removing an instance not in the list does nothing, but the disposal check below
            // still runs.
            this.instances.Remove(instance);

            // Disposal happens only when no instances remain and the name does not start with a
            // listed prefix; each comparison checks only its given count of leading characters, so
            // "spear_" tests "spe" and "mace_" tests "mac".
            if ((this.instances.Count == 0) &&
                string.Compare(instance.AssetName, 0, "m_", 0, 2) != 0 &&
                string.Compare(instance.AssetName, 0, "f_", 0, 2) != 0 &&
                string.Compare(instance.AssetName, 0, "dw_", 0, 3) != 0 &&
                string.Compare(instance.AssetName, 0, "ss_", 0, 3) != 0 &&
                string.Compare(instance.AssetName, 0, "spear_", 0, 3) != 0)
            {
                // Names starting with "mac" keep the model loaded even with no instances left.
                if (string.Compare(instance.AssetName, 0, "mace_", 0, 3) == 0) {
                    return;//Wont be removed.
                }

                this.Dispose();
            }
        }
        #endregion Instance Stuff


        /// <summary>Manually disposes unmanaged data, with out touching managed data.</summary>
        internal void Dispose() {
            // A second Dispose fails this assertion; after disposal the lists are null, so a
            // repeated call cannot proceed.
            Trace.Assert(!disposed, "Model already disposed");
            // The model is unregistered from ModelManager before its mesh data is released.
            ModelManager.UnloadModel(this);

            // Only the first mesh's RefCount is lowered and tested; at zero the whole list is
            // handed to ModelManager.UnloadMesh, otherwise the meshes stay for other models
            // sharing them.
            if (this.SharedMesh) {
                this.meshes[0].RefCount -= 1;
                if (this.meshes[0].RefCount == 0) {
                    ModelManager.UnloadMesh(this.meshes);
                }
            } else {
                // A model that owns its meshes disposes each one directly.
                for (int i = 0; i < this.meshes.Count; i++) {
                    this.meshes[i].Dispose();
                }
            }
            // The references are cleared so that later use of this model fails instead of touching
            // released data.
            this.meshes = null;
            this.shaders = null;
            this.instances = null;
            this.bones = null;
            this.disposed = true;
        }
    }
}
