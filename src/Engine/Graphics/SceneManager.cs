/*
 * Singleton registry that maps names to scene objects and keeps lists of lights and cameras. The
 * first registered object becomes root. Update advances the static time on SceneObject and then
 * updates the tree from a root. Destroy disposes root's children and resets the registries so that
 * only root remains.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;


namespace Belvavio.Engine.Graphics{
    public class SceneManager{
        public static SceneManager Instance = new SceneManager();

        SceneCombiner sceneCombiner;
        Dictionary<string, SceneObject> sceneObjects;
        public SceneObject root;
        public Camera ActiveCamera;
        List<Camera> sceneCameras;
        List<LightSource> lights;

        public SceneCombiner SceneCombiner { get { return sceneCombiner; } set{ sceneCombiner = value; } }
        [Obsolete("Using this property may crash the game due to syncronization issues", false)]
        public Dictionary<string, SceneObject> Objects { get { return sceneObjects; } }
        public SceneObject Root { get { return root; } }
        public List<Camera> CameraList { get { return sceneCameras; } }
        public int NumberOfLights { get { return lights.Count; } }

        private SceneManager(){
            lights = new List<LightSource>();
            sceneObjects = new Dictionary<string, SceneObject>();
            sceneCameras = new List<Camera>();
            ActiveCamera = null;
        }

        /// <summary>
        /// Names must be unique. The object registered while the map is empty becomes root. Lights
        /// are also added to the lights list.
        /// </summary>
        public void RegisterSceneObject(SceneObject sceneObject){
            if(sceneObject is LightSource)
                lock(lights){
                    lights.Add((LightSource)sceneObject);
                }
            lock(sceneObjects){
                if(sceneObjects.ContainsKey(sceneObject.Name))
                    throw new Exception("b ajs");
            if(sceneObjects.Count == 0)
                root = sceneObject;
                sceneObjects[sceneObject.Name] = sceneObject;
            }
        }

        /// <summary>
        /// The index never advances, so the loop ends only when each Dispose(true) call removes its
        /// light from the list.
        /// </summary>
        public void ClearLights(){
            int i = 0;
            while(i < lights.Count)
                lights[i].Dispose(true);
        }

        /// <summary>
        /// The first registered camera becomes active.
        /// </summary>
        public void RegisterCamera(Camera camera){
            sceneCameras.Add(camera);
            if(ActiveCamera == null)
                ActiveCamera = camera;
        }
        /// <summary>
        /// index must be in 0..NumberOfLights-1.
        /// </summary>
        public LightSource GetLight(int index){
            LightSource light;
            lock(lights){
                light = lights[index];
            }
            return light;
        }
        public SceneObject GetSceneObject(string objectName){
            SceneObject obj;
            lock(sceneObjects){
                if(sceneObjects.ContainsKey(objectName))
                    obj = sceneObjects[objectName];
                else
                    obj = null;
            }
            return obj;
        }

        /// <summary>
        /// The parameter shadows the field, so the given tree is updated rather than the registered
        /// root.
        /// </summary>
        public void Update(SceneObject root, float dt){
            SceneObject.DeltaTimeSeconds = dt;
            SceneObject.TotalTimeSeconds += dt;
            root.Update();
        }
        /// <summary>
        /// Uses the registered root, so an object must have been registered first.
        /// </summary>
        public void Update(float dt){
            SceneObject.DeltaTimeSeconds = dt;
            SceneObject.TotalTimeSeconds += dt;
            root.Update();
        }
        /// <summary>
        /// Advances time without updating any object.
        /// </summary>
        public void UpdateDeltaTime(float dt){
            SceneObject.DeltaTimeSeconds = dt;
            SceneObject.TotalTimeSeconds += dt;
        }
        /// <summary>
        /// dt is not used.
        /// </summary>
        public void Render(SceneObject root, float dt){
            root.Render();
        }

        public void UnRegisterSceneObject(SceneObject sceneObject){
            lock(sceneObjects){
                // Removes by name only when this exact instance is registered, so another object
                // with the same name is not removed.
                if(sceneObjects.ContainsValue(sceneObject))
                    sceneObjects.Remove(sceneObject.Name);
            }
            if(sceneObject is LightSource)
                lock(lights){
                    lights.Remove(sceneObject as LightSource);
                }
        }

        /// <summary>
        /// Root itself survives and is re-added as the only entry. ActiveCamera becomes null, so
        /// the next RegisterCamera makes its camera active.
        /// </summary>
        public void Destroy(){
            if(root != null)
                root.DisposeChildren();
            lock(sceneObjects){
                sceneObjects.Clear();
                if(root != null)
                    sceneObjects.Add(root.Name, root);
            }
            lock(lights){
                lights.Clear();
            }
            lock(sceneCameras){
                sceneCameras.Clear();
            }
            ActiveCamera = null;
        }
    }
}
