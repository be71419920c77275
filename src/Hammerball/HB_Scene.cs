/*
 * Holds one arena level: the arena entity, its props, particle systems, light setting, spawn
 * points, ellipse collision lists, camera spline, music playlist and ambient cue. It reads and
 * writes all of them as one binary level stream. A single active scene lives in a static field
 * that Create or deserialising sets and Destroy clears. Serialise and DeSerialise(BinaryReader)
 * walk the fields in the same fixed order, with each list preceded by its Int32 count, so a change
 * to one must be mirrored in the other. Props and emitters are attached under the arena entity,
 * and particle systems are also registered with ParticleManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Belvavio.Engine.Graphics;
using System.IO;
using Belvavio.Engine.Core;
using Microsoft.Xna.Framework.Graphics;
using Belvavio.Engine.Collision;
using Belvavio.Engine.Util;
using System.Reflection;
using Belvavio.Engine.Resource;
using System.Threading;

namespace Belvavio.Hammerball
{
    public class HB_Scene
    {
        #region Static Members

        /// <summary>
        /// Set by Create and by DeSerialise(BinaryReader), and set to null by Destroy. Instance
        /// returns null until one of the setters has run.
        /// </summary>
        private static HB_Scene activeLevel;

        public static HB_Scene Instance
        {
            get { return activeLevel; }
        }

        /// <summary>
        /// Combined with ContentLoader.ContentPath to locate the camera spline asset.
        /// </summary>
        private static String levelPath = "Content/Data/";
        public static String LevelPath
        {
            get { return HB_Scene.levelPath; }
            set { HB_Scene.levelPath = value; }
        }

        /// <summary>
        /// EnableLightSetting combines this with ContentLoader.ContentPath and the setting name.
        /// </summary>
        private static String lightingPath = "Content/Lighting/";
        public static String LightingPath
        {
            get { return HB_Scene.lightingPath; }
            set { HB_Scene.lightingPath = value; }
        }
        #endregion

        #region Scene members

        /// <summary>
        /// An empty value means no camera spline; DeSerialise loads CameraController only when this
        /// is non-empty.
        /// </summary>
        private String cameraAsset = String.Empty;
        public String CameraAsset
        {
            get { return this.cameraAsset; }
            set { this.cameraAsset = value; }
        }


        private SplineController cameraController;
        public SplineController CameraController
        {
            get { return cameraController; }
        }

        private HB_Arena arena;
        public HB_Arena Arena
        {
            get { return arena; }
        }

        private List<Vector3> spawnPoints = new List<Vector3>();
        public List<Vector3> SpawnPoints
        {
            get { return spawnPoints; }
        }


        /// <summary>
        /// On load, each ellipse is renamed with its list's prefix and its index, for example
        /// "Platform0", "Platform1".
        /// </summary>
        private List<Ellipse> cameraCollidables = new List<Ellipse>();
        public List<Ellipse> CameraCollidables
        {
            get { return this.cameraCollidables; }
        }
        private List<Ellipse> collidables = new List<Ellipse>();
        public List<Ellipse> Collidables
        {
            get { return this.collidables; }
        }
        private List<Ellipse> platforms = new List<Ellipse>();
        public List<Ellipse> Platforms
        {
            get { return this.platforms; }
        }

        /// <summary>
        /// Entities placed in the arena other than the arena itself. The serialisation methods
        /// write and read them in list order.
        /// </summary>
        private List<Entity> props = new List<Entity>();

        private String defaultLightSetting;
        public String Light
        {
            get { return this.defaultLightSetting; }
            set { this.defaultLightSetting = value; }
        }

        /// <summary>
        /// A crowd position string is stored only when the matching count is above zero.
        /// </summary>
        private String staticCrowdPosition;
        private Int32 staticCrowd;
        public Int32 StaticCrowd
        {
            get { return this.staticCrowd; }
        }
        private String animatedCrowdPosition;
        private Int32 animatedCrowd;

        public Int32 AnimatedCrowd
        {
            get { return this.animatedCrowd; }
        }
        private List<ParticleSystem> particleSystems = new List<ParticleSystem>();

        private List<String> musicPlayList = new List<string>();
        public List<String> MusicPlayList
        {
            get { return musicPlayList; }
            set { musicPlayList = value; }
        }

        private String ambientSoundCue = String.Empty;
        public String AmbientSoundCue
        {
            get { return ambientSoundCue; }
            set { this.ambientSoundCue = value; }
        }

        #endregion

        #region Construction and Destruction

        /// <summary>
        /// Instances come only from Create or from deserialisation.
        /// </summary>
        private HB_Scene(HB_Arena arena)
        {
            this.arena = arena;
        }

        public static void Create(HB_Arena arena)
        {
            HB_Scene.activeLevel = new HB_Scene(arena);
        }

        /// <summary>
        /// Reads "&lt;asset&gt;.lvl" through MasterModelFile, attaches the arena under the scene
        /// root and applies the level's default light setting. The scene becomes active because
        /// DeSerialise sets activeLevel.
        /// </summary>
        public static void Load(String asset)
        {
            HB_Scene level = HB_Scene.DeSerialise_NEW(asset + ".lvl");
            SceneManager.Instance.Root.AttachChild(level.arena);
            level.EnableLightSetting(level.defaultLightSetting);
        }

        #endregion

        public void GenerateSpawnPoints()
        {
            // Adds six points 60° apart on an ellipse at 80% of the arena radii, with Z negated.
            // Example: RadiusX 10 and RadiusZ 5 give (8, 0, 0), then (4, 0, -3.46), since cos 60°
            // = 0.5 and sin 60° ≈ 0.866. Existing points are kept, so each call appends six more.
            Single angle = 0;
            Single stepSize = (Single)Math.PI / (Single)3;
            for (Int32 i = 0; i < 6; i++)
            {
                Vector3 location = new Vector3(this.Arena.Bounds.RadiusX * 0.8f * (Single)Math.Cos(angle), 0, -this.Arena.Bounds.RadiusZ * 0.8f * (Single)Math.Sin(angle));
                this.spawnPoints.Add(location);
                angle += stepSize;
            }
        }

        public void AddObject(Entity entity)
        {
            this.props.Add(entity);
            this.arena.AttachChild(entity);
        }

        public void EnableLightSetting(String asset)
        {
            // Lights are cleared before the null check, so passing null leaves the scene with no
            // lights.
            SceneManager.Instance.ClearLights();

            if (asset == null)
            {
                return;
            }

            LightSource.DeSerialiseAll(ContentLoader.ContentPath + lightingPath + asset);
        }

        /// <summary>
        /// Each emitter is attached under the arena, and the whole system is registered with
        /// ParticleManager. RemoveObject and Destroy undo that registration.
        /// </summary>
        public void AddParticleSystem(ParticleSystem ps)
        {
            this.particleSystems.Add(ps);
            foreach (ParticleEmitter p in ps.Emitters)
            {
                this.arena.AttachChild(p);
            }
            ParticleManager.AddSystem(ps);
        }

        /// <summary>
        /// For an emitter, the whole particle system that owns it is removed from ParticleManager
        /// and from this scene. The return right after Remove ends the foreach before it would
        /// continue over the changed list. Any other object is detached, dropped from props and
        /// disposed.
        /// </summary>
        public void RemoveObject(SceneObject obj)
        {
            ParticleEmitter p = obj as ParticleEmitter;
            if (p != null)
            {
                foreach (ParticleSystem ps in this.particleSystems)
                {
                    foreach (ParticleEmitter e in ps.Emitters)
                    {
                        if (e == p)
                        {
                            ParticleManager.RemoveSystem(ps);
                            this.particleSystems.Remove(ps);
                            return;
                        }
                    }
                }
            }
            else
            {
                obj.Detach();
                this.props.Remove(obj as Entity);
                obj.Dispose(true);
            }
        }

        /// <summary>
        /// Unregisters and disposes every particle system, then drops the list, the arena reference
        /// and the active-scene pointer. The instance has no arena or particle list afterwards.
        /// </summary>
        public void Destroy()
        {
            foreach (ParticleSystem p in particleSystems)
            {
                ParticleManager.RemoveSystem(p);
                p.Dispose();
            }
            this.particleSystems.Clear();
            this.particleSystems = null;
            this.arena = null;
            HB_Scene.activeLevel = null;
        }

        /// <summary>
        /// Returns the first registered system whose Emitters contain p, or null if none does.
        /// </summary>
        public ParticleSystem GetPSByEmitter(ParticleEmitter p)
        {
            foreach (ParticleSystem ps in particleSystems)
            {
                if (ps.Emitters.Contains(p))
                {
                    return ps;
                }
            }
            return null;
        }

        #region Serialisation

        /// <summary>
        /// Writes, in order: arena, crowd, props, particle systems, default light setting, spawn
        /// points, camera collidables, platforms, collidables, camera asset, playlist and ambient
        /// cue. FileMode.Create overwrites any existing file.
        /// </summary>
        public void Serialise(String filename)
        {
            FileStream fs = new FileStream(filename, FileMode.Create);
                BinaryWriter bw = new BinaryWriter(fs);
            
            arena.Serialise(bw);

            this.SerialiseCrowd(bw);

            bw.Write(this.props.Count);
            foreach (Entity p in this.props)
            {
                p.Serialise(bw);
            }

            bw.Write(particleSystems.Count);
            foreach (ParticleSystem ps in particleSystems)
            {
                this.SerialiseParticleSystem(ps, bw);
            }

            // BinaryWriter.Write(String) throws on null, so a light setting must be assigned
            // before saving.
            bw.Write(this.defaultLightSetting);


            bw.Write(this.spawnPoints.Count);
            foreach (Vector3 i in this.spawnPoints)
            {
                Vector3 point = i;
                VectorWriter.Write3(bw, ref point);
            }

            bw.Write(this.cameraCollidables.Count);
            foreach (Ellipse c in this.cameraCollidables)
            {
                c.Serilise(bw);
            }

            bw.Write(this.platforms.Count);
            foreach (Ellipse p in this.platforms)
            {
                p.Serilise(bw);
            }
            bw.Write(this.collidables.Count);
            foreach (Ellipse c in this.collidables)
            {
                c.Serilise(bw);
            }

            bw.Write(this.cameraAsset);

            bw.Write(this.musicPlayList.Count);
            foreach (String s in this.musicPlayList)
            {
                bw.Write(s);
            }
            bw.Write(this.ambientSoundCue);

            fs.Close();
        }

        /// <summary>
        /// Saves the system's own definition to its asset file under ParticleManager.ParticlePath.
        /// The level stream gets only the asset name, plus each emitter's position, rotation and
        /// optional controller.
        /// </summary>
        private void SerialiseParticleSystem(ParticleSystem ps, BinaryWriter bw)
        {
            ps.Serialise(ContentLoader.ContentPath + ParticleManager.ParticlePath + ps.AssetName);
            bw.Write(ps.AssetName);
            foreach (ParticleEmitter p in ps.Emitters)
            {
                VectorWriter.Write3(bw, ref p.Position);
                QuaternionWriter.Write(bw, ref p.Rotation);

                // A Boolean flag comes before the optional controller so the reader knows whether
                // to read one.
                if (p.SceneController == null)
                {
                    bw.Write(false);
                }
                else
                {
                    bw.Write(true);
                    p.SceneController.Serialise(bw);
                }
            }
        }

        /// <summary>
        /// Loads the system by name, then reads one position, rotation and flag for each emitter of
        /// the loaded system. The asset must therefore still have the same emitters, in the same
        /// order, as when the level was written.
        /// </summary>
        private static ParticleSystem DeSerialiseParticleSystem(BinaryReader br)
        {
            String asset = br.ReadString();
            ParticleSystem ps = ParticleManager.LoadSystem_NEW(asset, "Volatile");

            foreach (ParticleEmitter p in ps.Emitters)
            {
                VectorReader.Read3(br, ref p.Position);
                QuaternionReader.Read(br, ref p.Rotation);
                Boolean hasSceneController = br.ReadBoolean();
                if (hasSceneController == true)
                {
                    p.SceneController = SceneObjectController.DeSerialise(br);
                }
            }
            return ps;
        }

        private void SerialiseCrowd(BinaryWriter bw)
        {
            bw.Write(this.staticCrowd);
            if (staticCrowd > 0)
            {
                bw.Write(this.staticCrowdPosition);
            }
            bw.Write(this.animatedCrowd);
            if (this.animatedCrowd > 0)
            {
                bw.Write(this.animatedCrowdPosition);
            }
        }

        private void DeSerialiseCrowd(BinaryReader br)
        {

            Int32 numStatic = br.ReadInt32();
            this.staticCrowd = numStatic;
            if (numStatic > 0)
            {
                this.staticCrowdPosition = br.ReadString();
            }

            Int32 numAnimated = br.ReadInt32();
            this.animatedCrowd = numAnimated;
            if (numAnimated > 0)
            {
                this.animatedCrowdPosition = br.ReadString();
            }

        }
        /// <summary>
        /// Reads from a MasterModelFile resource; the using block disposes the reader once parsing
        /// returns.
        /// </summary>
        public static HB_Scene DeSerialise_NEW(String resource)
        {
            using (BinaryReader br = MasterModelFile.GetResource(resource))
            {
                return DeSerialise(br);
            }
        }

        /// <summary>
        /// Copies the whole file into a read-only MemoryStream, so the file is already closed
        /// before any level data is parsed.
        /// </summary>
        public static HB_Scene DeSerialise(String filename)
        {
            FileStream fs = File.OpenRead(filename);
            Byte[] data = new Byte[fs.Length];
            fs.Read(data, 0, data.Length);
            fs.Close();

            MemoryStream ms = new MemoryStream(data, false);
            BinaryReader br = new BinaryReader(ms);
            return DeSerialise(br);
        }

        private static HB_Scene DeSerialise(BinaryReader br)
        {
            // The first entity in the stream must be an HB_Arena, or the cast throws.
            HB_Arena arena = (HB_Arena)DeSerialiseEntity(br);

            HB_Scene scene = new HB_Scene(arena);
            scene.DeSerialiseCrowd(br);
            Int32 numProps = br.ReadInt32();
            for (Int32 i = 0; i < numProps; i++)
            {
                Entity e = DeSerialiseEntity(br);
                // Props go straight into the list and under the arena, as AddObject does.
                scene.props.Add(e);
                arena.AttachChild(e);
            }

            Int32 numParticleSystems = br.ReadInt32();
            for (Int32 i = 0; i < numParticleSystems; i++)
            {
                scene.AddParticleSystem(DeSerialiseParticleSystem(br));
            }

            scene.defaultLightSetting = br.ReadString();

            Int32 numSpawnPoints = br.ReadInt32();
            for (Int32 i = 0; i < numSpawnPoints; i++)
            {
                scene.spawnPoints.Add(VectorReader.Read3(br));
            }

            Int32 numCameraCollidables = br.ReadInt32();
            for (Int32 i = 0; i < numCameraCollidables; i++)
            {
                scene.cameraCollidables.Add(Ellipse.DeSerilise(br));
                // Names use the index within each list, so each prefix restarts at 0.
                scene.cameraCollidables[i].Name = "CameraObject" + i.ToString();
            }

            Int32 numPlatforms = br.ReadInt32();
            for (Int32 i = 0; i < numPlatforms; i++)
            {
                scene.platforms.Add(Ellipse.DeSerilise(br));
                scene.platforms[i].Name = "Platform" + i.ToString();
            }

            Int32 numCollidables = br.ReadInt32();
            for (Int32 i = 0; i < numCollidables; i++)
            {
                scene.collidables.Add(Ellipse.DeSerilise(br));
                scene.collidables[i].Name = "Collideble" + i.ToString();
            }

            scene.cameraAsset = br.ReadString();
            if (scene.cameraAsset != String.Empty)
            {
                scene.cameraController = (SplineController)SceneObjectController.DeSerialise(ContentLoader.ContentPath + levelPath + scene.cameraAsset);
            }

            // The scene becomes the active level here, before the playlist and ambient cue are
            // read.
            activeLevel = scene;

            Int32 playListsize = br.ReadInt32();
            for (Int32 i = 0; i < playListsize; i++)
            {
                scene.musicPlayList.Add(br.ReadString());
            }

            scene.ambientSoundCue = br.ReadString();

            return scene;
        }

        /// <summary>
        /// Reads the type name, model asset and entity name, and loads the model into the
        /// "Volatile" group. It then builds the entity by reflection through a public constructor
        /// taking the model's runtime type and a String. Finally the entity reads its own remaining
        /// fields.
        /// </summary>
        public static Entity DeSerialiseEntity(BinaryReader br)
        {
            String entityType = br.ReadString();
            String modelAsset = br.ReadString();
            ModelInstance m = ModelManager.LoadModel(modelAsset, ContentLoader.Instance, RenderWindow.GraphicsDevice, "Volatile");

            Assembly hbAssembly = Assembly.GetExecutingAssembly();
            // Assembly.GetType needs the full type name and searches only this assembly.
            Type entityTypeHandle = hbAssembly.GetType(entityType);

            String entityName = br.ReadString();
            Type[] constructorParameters =
                {
                    m.GetType(),
                    entityName.GetType()
                };
            Object[] parameterValues =
            {
                m,
                entityName
            };
            Entity entity = (Entity)entityTypeHandle.GetConstructor(constructorParameters).Invoke(parameterValues);
            entity.DeSerialise(br);

            return entity;
        }
        #endregion
    }
}
