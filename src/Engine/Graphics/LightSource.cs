/*
 * Base class for scene lights that holds ambient, diffuse and specular colours plus a type tag,
 * and reads and writes a lighting file. SerialiseAll writes a skybox record, the toon renderer's
 * image and edge settings, the scene glow and then each light. DeSerialiseAll reads the same
 * fields in the same order, then calls CreateLightSource until it returns null near the end of the
 * stream. Each light record is a type byte and a name, written by Serialise, followed by the
 * colour and controller data from DoSerialise. CreateLightSource reads that header itself and then
 * hands the body to DeSerialise.
 */
using System;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Belvavio.Engine.Graphics {
    public abstract class LightSource : SceneObject {

        /// <summary>
        /// Stored as one byte at the head of each light record, and CreateLightSource maps it back
        /// to a concrete class, so these numeric values are part of the file format.
        /// </summary>
        protected enum LightType : byte {
            DIRECTIONAL = 0, POINT_LIGHT = 1, SPOT_LIGHT = 2
        }

        Color ambientColor = Color.White;
        Color diffuseColor = Color.White;
        Color specularColor = Color.White;

        LightType lightType;

        public abstract LightSource Clone();

        public Color AmbientColor {
            set { ambientColor = value; }
            get { return ambientColor; }
        }
        public Color DiffuseColor {
            set { diffuseColor = value; }
            get { return diffuseColor; }
        }
        public Color SpecularColor {
            set { specularColor = value; }
            get { return specularColor; }
        }

        protected LightSource(LightType type) {
            lightType = type;
        }

        protected LightSource(SceneObject parent, LightType type) : base(parent) {
            lightType = type;
        }

        protected LightSource(String name, SceneObject parent, LightType type) : base(name, parent) {
            lightType = type;
        }

        /// <summary>
        /// Copy constructor for Clone implementations: it copies the three colours and the type
        /// tag, and passes the source and the string "Light" to the SceneObject copy constructor.
        /// </summary>
        protected LightSource(LightSource source) : base(source, "Light") {
            ambientColor = source.ambientColor;
            diffuseColor = source.diffuseColor;
            specularColor = source.specularColor;
            lightType = source.lightType;
        }

        /// <summary>
        /// Writes the header that CreateLightSource expects (type byte, then name) before the body,
        /// which is why DeSerialise never reads the header.
        /// </summary>
        protected virtual void Serialise(BinaryWriter bw) {
            bw.Write((byte)lightType);
            bw.Write(Name);
            DoSerialise(bw);

        }

        /// <summary>
        /// Each colour goes out as four floats via ToVector4, then a bool records whether a scene
        /// controller follows; DeSerialise reads them in exactly this order.
        /// </summary>
        public virtual void DoSerialise(BinaryWriter bw) {
            Vector4 v = ambientColor.ToVector4();
            Util.VectorWriter.Write4(bw, ref v);
            v = diffuseColor.ToVector4();
            Util.VectorWriter.Write4(bw, ref v);
            v = specularColor.ToVector4();
            Util.VectorWriter.Write4(bw, ref v);

            if (SceneController == null) {
                bw.Write(false);
            }
            else {
                bw.Write(true);
                SceneController.Serialise(bw);
            }
        }

        public virtual void DeSerialise(BinaryReader br) {
            ambientColor = new Color(Util.VectorReader.Read4(br));
            diffuseColor = new Color(Util.VectorReader.Read4(br));
            specularColor = new Color(Util.VectorReader.Read4(br));
            // When the flag is false, the existing SceneController is left as it was.
            if (br.ReadBoolean()) {
                SceneController = Core.SceneObjectController.DeSerialise(br);
            }
        }

        public static void DeSerialiseAll(String filename) {
            FileStream fs = File.OpenRead(filename);
            BinaryReader br = new BinaryReader(fs);

            bool hasSkybox = br.ReadBoolean();
            if (hasSkybox) {
                // Any existing "Skybox" object is disposed with its children and replaced by a new
                // Entity loaded from the stored asset name.
                Entity skyBox = SceneManager.Instance.GetSceneObject("Skybox") as Entity;
                if (skyBox != null) skyBox.Dispose(true);
                skyBox = new Entity(ModelManager.LoadModel(
                    br.ReadString(), ContentLoader.Instance,
                    RenderWindow.GraphicsDevice,
                    BufferUsage.WriteOnly, "Volatile"), "Skybox");
                // One stored float is applied to all three axes, matching the Scale.X value that
                // SerialiseAll writes.
                skyBox.ScaleUniform(br.ReadSingle());
                Util.QuaternionReader.Read(br, ref skyBox.Rotation);
                if (SceneManager.Instance.Root != skyBox) SceneManager.Instance.Root.AttachChild(skyBox);
            }

            DeferredToonRenderer renderer = (DeferredToonRenderer)RendererManager.GetRenderer("DeferredToonRenderer");
            renderer.ImageSettings = DeferredToonRenderer.ImageCorrectionSettings.DeSerialise(br);
            renderer.EdgeShaderSettings = DeferredToonRenderer.EdgeSettings.DeSerialise(br);
            SceneManager.Instance.SceneCombiner.SceneGlow = br.ReadSingle();
            LightSource src = null;
            // Each pass reads one light, and the loop stops once CreateLightSource reports that no
            // full record remains.
            do {
                src = CreateLightSource(br);
            } while (src != null);
            fs.Close();
        }

        public static void SerialiseAll(FileStream stream) {
            // First, the skybox and its scaling value.
            BinaryWriter bw = new BinaryWriter(stream);
            // Because this is a direct cast, a "Skybox" object that is not an Entity throws
            // InvalidCastException instead of being treated as absent.
            Entity skyBox = (Entity)SceneManager.Instance.GetSceneObject("Skybox");
            if (skyBox == null) {
                bw.Write(false); // No skybox.
            }
            else {
                bw.Write(true);
                bw.Write(skyBox.Model.AssetName);
                bw.Write(skyBox.Scale.X); // Uniform scale, so a single component is enough.
                Util.QuaternionWriter.Write(bw, ref skyBox.Rotation);
            }

            DeferredToonRenderer renderer = (DeferredToonRenderer)RendererManager.GetRenderer("DeferredToonRenderer");

            renderer.ImageSettings.Serialise(bw);
            renderer.EdgeShaderSettings.Serialise(bw);

            bw.Write(SceneManager.Instance.SceneCombiner.SceneGlow);
            // Lights are written in the scene manager's index order with no count stored, so the
            // reader relies on reaching the end of the stream.
            for (int k = 0; k < SceneManager.Instance.NumberOfLights; k++) {
                SceneManager.Instance.GetLight(k).Serialise(bw);
            }
        }

        public static LightSource CreateLightSource(BinaryReader br) {
            // Returns null when at most one byte remains, for example Position 99 of Length 100,
            // since a record needs at least a type byte and a name.
            if (br.BaseStream.Position >= br.BaseStream.Length - 1) return null;
            try {
                LightType lt = (LightType)br.ReadByte();
                String name = br.ReadString();
                LightSource l = null;
                // Both supported types are created with the scene root as parent before their body
                // is read.
                switch (lt) {
                    case LightType.DIRECTIONAL:
                        l = new DirectionalLight(name, SceneManager.Instance.Root);
                        break;
                    case LightType.POINT_LIGHT:
                        l = new PointLight(name, SceneManager.Instance.Root);
                        break;
                    case LightType.SPOT_LIGHT:
                        throw new Exception("spot lights not implemented yet");
                    default:
                        throw new Exception("unknown light source type");
                }
                l.DeSerialise(br);
                return l;

            }
            catch (Exception e) {
                // Every failure, including a spot-light or unknown type, is rethrown with the
                // original as InnerException, so callers see one message.
                throw new Exception("cannot create light source from stream", e);
            }
        }
    }
}
