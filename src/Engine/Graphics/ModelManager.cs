/*
 * Caches models and the parts they are built from in static dictionaries, so each mesh set,
 * material, skeleton, animation library and collision set is loaded once per name and shared by
 * every model that names it. LoadModel reads a packed model by asset name. Load reads a small text
 * descriptor listing part names, fetches or loads each part, builds the Model, stores it and
 * returns a new instance. Most accesses lock the dictionary itself and load inside that lock, so a
 * concurrent request for the same part waits rather than loading it twice. The Unload and Clear
 * methods remove entries from the caches.
 */
using System;
using System.Collections.Generic;

using System.IO;

using Belvavio.Engine.Resource;
using Belvavio.Engine.Collision;

using Microsoft.Xna.Framework.Graphics;

namespace Belvavio.Engine.Graphics
{
    public class ModelManager
    {
        public static string ModelPath
        {
            get { return modelPath; }
            set { modelPath = value; }
        }

        /// <summary>
        /// Relative folder that is appended to ContentLoader.ContentPath when building descriptor,
        /// bone and animation paths.
        /// </summary>
        private static string modelPath = @"Content/Models/";

        /// <summary>
        /// Keyed by asset name without extension. LoadModel and Load share it, so each sees the
        /// other's entries.
        /// </summary>
        private static Dictionary<string, Model> models = new Dictionary<string, Model>();

        private static Dictionary<string, Bone[]> skeletons = new Dictionary<string, Bone[]>();
        public static Dictionary<string, Bone[]> Skeletons
        {
            get { return skeletons; }
        }

        private static Dictionary<string, List<CollisionBox>> loadedCollisions = new Dictionary<string, List<CollisionBox>>();
        /// <summary>
        /// Each library is a list whose entry i is the animation dictionary for bone i, as
        /// LoadAnnimations assigns it.
        /// </summary>
        private static Dictionary<string, List<Dictionary<string, Animation>>> loadedAnimations = new Dictionary<string, List<Dictionary<string, Animation>>>();
        private static Dictionary<string, List<Mesh>> loadedMeshes = new Dictionary<string, List<Mesh>>();
        private static Dictionary<string, List<Shader>> loadedShaders = new Dictionary<string, List<Shader>>();

        /// <summary>
        /// Keyed by the bones part name taken from the descriptor.
        /// </summary>
        private static Dictionary<string, Bone[]> loadedBones = new Dictionary<string, Bone[]>();

        /// <summary>
        /// Returns a new outer list, but the inner shader lists are the cached ones, so changing
        /// them affects every model that uses that material.
        /// </summary>
        public static List<List<Shader>> GetAllMaterials()
        {
            List<List<Shader>> materials = new List<List<Shader>>();
            lock (loadedShaders)
            {
                foreach (KeyValuePair<string, List<Shader>> kvp in loadedShaders)
                {
                    materials.Add(kvp.Value);
                }
            }
            return materials;
        }

        /// <summary>
        /// Loads asset + ".bin" on the first request and caches the Model under the bare asset
        /// name. The load runs inside the lock, so a second caller for the same asset waits and
        /// then reuses it. Every call returns a fresh instance, created outside the lock.
        /// </summary>
        public static ModelInstance LoadModel(string asset, ContentLoader content, Microsoft.Xna.Framework.Graphics.GraphicsDevice device, BufferUsage usage, string resourceGroup)
        {
            Model model = null;
            lock (models)
            {
                if (!models.ContainsKey(asset))
                {
                    model = Model.DeSerialise_NEW(asset+".bin", content, device, usage, resourceGroup);
                    models.Add(asset, model);
                }
                model = models[asset];
            }
            ModelInstance instance = model.CreateInstance(content, device);
            return instance;
        }

        /// <summary>
        /// Uses BufferUsage.WriteOnly for the vertex and index buffers.
        /// </summary>
        public static ModelInstance LoadModel(string asset, ContentLoader content, Microsoft.Xna.Framework.Graphics.GraphicsDevice device, string resourceGroup)
        {
            return LoadModel(asset, content, device, BufferUsage.WriteOnly, resourceGroup);
        }

        /// <summary>
        /// Builds the full descriptor path from ContentLoader.ContentPath, ModelPath and asset.
        /// </summary>
        public static ModelInstance Load(string asset, ContentLoader content, Microsoft.Xna.Framework.Graphics.GraphicsDevice device, BufferUsage resourceUsage, string resourceGroup)
        {
            return Load(content, ContentLoader.ContentPath + ModelPath + asset, resourceUsage, resourceGroup);
        }

        private static ModelInstance Load(ContentLoader content, string filename, BufferUsage resourceUsage, string resourceGroup)
        {
            string assetName = Path.GetFileNameWithoutExtension(filename);

            // A model already cached under the file name without extension is returned as a new
            // instance at once, without reading the descriptor.
            lock (models)
            {
                if (models.ContainsKey(assetName))
                {
                    Model mdl = models[assetName];
                    return mdl.CreateInstance(content, RenderWindow.GraphicsDevice);
                }
            }

            FileStream fs = File.OpenRead(filename);
            StreamReader reader = new StreamReader(fs);

            string text = reader.ReadToEnd();

            fs.Close();

            // Splitting on both '\n' and '\r' leaves empty entries between CRLF pairs; the Length
            // check below skips them.
            string[] values = text.Split(new char[] { '\n', '\r' });

            // Defaults: mesh and material fall back to the asset's own name and the renderer to
            // DefaultRenderer. Bones, animation and collision stay empty, which means the model
            // has none.
            string materialRenderer = "DefaultRenderer";
            string meshName = assetName+".mesh";
            string materialName = assetName+".material";
            string boneName = string.Empty;
            string animationName = string.Empty;
            string collisionName = string.Empty;

            foreach (string st in values)
            {
                if (st.Length > 0)
                {
                    // Each line must split into exactly two parts on '.' or '='. Example:
                    // "Renderer=Skinned" sets the renderer and "hero.mesh" gives meshName
                    // "hero.mesh". "hero.v2.mesh" gives three parts and the whole load returns
                    // null, as does any unknown suffix.
                    string[] kvp = st.Split(new char[] { '.', '=' });
                    if (kvp.Length != 2) return null;
                    if (kvp[0] == "Renderer")
                        materialRenderer = kvp[1];
                    else if (kvp[1] == "collision")
                        collisionName = kvp[0] + ".collision";
                    else if (kvp[1] == "mesh")
                        meshName = kvp[0] + ".mesh";
                    else if (kvp[1] == "bones")
                        boneName = kvp[0] + ".bones";
                    else if (kvp[1] == "material")
                        materialName = kvp[0] + ".material";
                    else if (kvp[1] == "anim")
                        animationName = kvp[0] + ".anim";
                    else
                        return null;
                }
            }

            Model model = null;

            bool contained = false;

            List<Mesh> meshes = null;

            lock (loadedMeshes)
            {
                contained = loadedMeshes.ContainsKey(meshName);

                if (contained)
                {
                    meshes = loadedMeshes[meshName];
                    // A cached mesh list is expected to be undisposed; UnloadMesh removes an entry
                    // before disposing its meshes.
                    System.Diagnostics.Trace.Assert(!meshes[0].Disposed);
                }
                else
                {
                    meshes = Mesh.DeSerialise_NEW(meshName, RenderWindow.GraphicsDevice, resourceUsage);
                    loadedMeshes.Add(meshName, meshes);
                }
            }

            List<Shader> shaders = null;
            lock (loadedShaders)
            {
                contained = loadedShaders.ContainsKey(materialName);
                if (contained)
                {
                    shaders = loadedShaders[materialName];
                }
                else
                {
                    shaders = Shader.DeSerialise_NEW(materialName, ContentLoader.Instance, RenderWindow.GraphicsDevice, resourceGroup);
                    loadedShaders.Add(materialName, shaders);
                }
            }
            
            // An animation library is loaded only when bones are present, so an anim line without
            // a bones line is ignored. Bones and animations come from separate caches, so models
            // sharing a skeleton can use different libraries.
            Bone[] bones = null;
            if (boneName != string.Empty)
            {
                if (animationName != string.Empty)
                {
                    List<Dictionary<string, Animation>> animations = null;
                    lock (loadedBones)
                    {
                        contained = loadedBones.ContainsKey(boneName);
                        if (!contained)
                        {
                            // This branch requests the bone resource by its content path, and the
                            // branch below by the bare name; both cache it under boneName.
                            bones = Bone.DeSerialise_NEW(ContentLoader.ContentPath + ModelPath + boneName);
                            loadedBones.Add(boneName, bones);
                        }
                        else
                        {
                            bones = loadedBones[boneName];
                        }
                    }
                    lock (loadedAnimations)
                    {
                        contained = loadedAnimations.ContainsKey(animationName);

                        if (!contained)
                        {
                            animations = Animation.DeSerialise_NEW(ContentLoader.ContentPath + ModelPath + animationName);
                            loadedAnimations.Add(animationName, animations);
                        }
                        else
                        {
                            animations = loadedAnimations[animationName];
                        }
                    }
                    model = new Model(meshes, shaders, bones, animations);                    
                }
                else
                {
                    lock (loadedBones)
                    {
                        contained = loadedBones.ContainsKey(boneName);

                        if (!contained)
                        {
                            bones = Bone.DeSerialise_NEW(boneName);
                            loadedBones.Add(boneName, bones);
                        }
                        else
                        {
                            bones = loadedBones[boneName];
                        }
                    }

                    model = new Model(meshes, shaders, bones);                    
                }
            }
            else
            {
                model = new Model(meshes,shaders);
            }

            // Collision boxes are built against the model's bones, so a collision entry is skipped
            // for a model without bones. The cached box list is shared by every model naming the
            // same collision part.
            if (collisionName != string.Empty && model.Bones != null)
            {
                List<CollisionBox> obbs = null;
                lock (loadedCollisions)
                {
                    if (loadedCollisions.ContainsKey(collisionName))
                    {
                        obbs = loadedCollisions[collisionName];
                    }
                    else
                    {
                        obbs = CollisionBox.DeSerialise_NEW(collisionName, model.Bones);
                        loadedCollisions.Add(collisionName, obbs);
                    }
                }
                model.ObbList = obbs;
            }
            model.AssetName = assetName;
            lock (models)
            {
                // The cache check and the store are in separate lock scopes, so two threads may
                // both build the same asset. The indexer lets the later model replace the earlier
                // one instead of throwing as Add would.
                models[assetName] = model;
            }
            model.Renderer = materialRenderer;
            ModelInstance inst = model.CreateInstance(content, RenderWindow.GraphicsDevice);
            return inst;
        }

        /// <summary>
        /// Caches the library under asset, then, if instance is given, gives bone i the dictionary
        /// at list entry i. The list must have at least as many entries as the instance has bones,
        /// or the indexer throws. A null instance only fills the cache.
        /// </summary>
        public static void LoadAnnimations(string asset, ModelInstance instance)
        {
            List<Dictionary<string, Animation>> animations = null;
            bool contained;

            lock (loadedAnimations)
            {
                contained = loadedAnimations.ContainsKey(asset);

                if (!contained)
                {
                    animations = Animation.DeSerialise_NEW(asset);
                    loadedAnimations.Add(asset, animations);
                }
                else
                {
                    animations = loadedAnimations[asset];
                }
            }

            if (instance != null)
            {
                for (int i = 0; i < instance.Bones.Length; i++)
                {
                    instance.Bones[i].Animations = animations[i];
                }
            }
        }

        public static List<string> GetAllAnimationLibraries() 
        {
            // Count is read before taking the lock and serves only as a capacity hint; the names
            // themselves are copied under the lock.
            List<string> names = new List<string>(loadedAnimations.Count);
            lock (loadedAnimations)
            {
                foreach (string s in loadedAnimations.Keys)
                {
                    names.Add(s);
                }
            }
            return names;
        }

        /// <summary>
        /// Throws KeyNotFoundException if the library is not cached. Otherwise it removes the entry
        /// and disposes every animation in every dictionary of the list.
        /// </summary>
        public static void UnloadAnimation(string animationLibrary)
        {
            List<Dictionary<string, Animation>> animations;
            lock (loadedAnimations)
            {
                animations = loadedAnimations[animationLibrary];
                loadedAnimations.Remove(animationLibrary);
                for (int i = 0; i < animations.Count; i++)
                {
                    foreach (KeyValuePair<string, Animation> kvp in animations[i])
                    {
                        kvp.Value.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Drops the cache entries without disposing the animations, unlike UnloadAnimation.
        /// </summary>
        public static void ClearAnimations()
        {
            lock (loadedAnimations)
            {
                loadedAnimations.Clear();
            }
        }

        /// <summary>
        /// Loads or reuses the shaders for asset + ".material". The instance's material is set
        /// while the shader lock is still held.
        /// </summary>
        public static void LoadMaterial(ContentLoader content, string asset, ModelInstance instance, string resourceGroup)
        {
            string materialName = asset + ".material";

            List<Shader> shaders = null;
            bool contained = false;
            lock (loadedShaders)
            {
                contained = loadedShaders.ContainsKey(materialName);
                if (!contained)
                {
                    shaders = Shader.DeSerialise_NEW(materialName, ContentLoader.Instance, RenderWindow.GraphicsDevice, resourceGroup);
                    loadedShaders.Add(materialName, shaders);
                }
                else
                {
                    shaders = loadedShaders[materialName];
                }
                instance.SetMaterial(content, shaders);
            }
        }

        /// <summary>
        /// ContainsValue scans every entry; a match is then removed by the model's AssetName, which
        /// Load sets.
        /// </summary>
        public static void UnloadModel(Model model)
        {
            lock (models)
            {
                if (models.ContainsValue(model))
                {
                    models.Remove(model.AssetName);
                }
            }
        }

        /// <summary>
        /// Finds the entry by reference identity, so a different list holding the same meshes does
        /// not match. On a match it removes the entry and disposes each mesh; otherwise it raises a
        /// failed Trace.Assert.
        /// </summary>
        public static void UnloadMesh(List<Mesh> meshes)
        {
            string remove = null;
            foreach(KeyValuePair<string, List<Mesh>> kvp in loadedMeshes)
            {
                if(ReferenceEquals(kvp.Value, meshes))
                {
                    remove = kvp.Key;
                    break;
                }
            }
            if(remove != null)
            {
                loadedMeshes.Remove(remove);
                for (int i = 0; i < meshes.Count; i++)
                {
                    meshes[i].Dispose();
                }
            }
            else
            {
                System.Diagnostics.Trace.Assert(false, "Unload Mesh was called without the actual mesh was found in loaded list!");
            }
        }
    }
}
