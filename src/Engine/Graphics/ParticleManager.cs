/*
 * Spreads live particle systems across three lists so their updates can run as three separate
 * queued tasks, and caches loaded emitters, affectors and systems by asset name so that callers
 * receive clones. AddSystem places each new system into a list in round-robin order and records
 * that list's index in the system's Bucket. IsSystemActive, RemoveSystem and RemoveActiveSystem
 * use Bucket to find the same list again. Work queues three prebuilt ThreadTasks wrapping Update,
 * Update2 and Update3, and each of those locks its own list while stepping its systems. Render
 * walks all three lists on the calling thread, filtered by the pass's render flag and the static
 * switches. All state is static and shared by every caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Belvavio.Engine.Core;

namespace Belvavio.Engine.Graphics
{
    public class ParticleManager
    {
        /// <summary>
        /// Built once at type initialisation with the single-delegate constructor, so each task has
        /// no finish callback and a task id of -1. Work queues these same three values on every
        /// call.
        /// </summary>
        private static ThreadTask particleUpdate1 = new ThreadTask(Update);
        private static ThreadTask particleUpdate2 = new ThreadTask(Update2);
        private static ThreadTask particleUpdate3 = new ThreadTask(Update3);

        /// <summary>
        /// The three buckets. A system's Bucket value (0, 1 or 2) names the list that holds it, and
        /// each list object also serves as the lock for that list.
        /// </summary>
        private static List<ParticleSystem> activeSystems = new List<ParticleSystem>();
        private static List<ParticleSystem> activeSystems2 = new List<ParticleSystem>();
        private static List<ParticleSystem> activeSystems3 = new List<ParticleSystem>();
        /// <summary>
        /// Round-robin cursor for AddSystem: 0 selects the first list, 1 the second and 2 the
        /// third, after which it wraps back to 0.
        /// </summary>
        private static int nextBucket = 0;

        /// <summary>
        /// Folder inserted between ContentLoader.ContentPath and the asset name plus extension by
        /// LoadEmitter, LoadAffector and LoadSystem. LoadSystem_NEW does not use it.
        /// </summary>
        private static string particlePath = "Content/Particles/";

        /// <summary>
        /// Caches of loaded prototypes keyed by asset name. The loaders return Clone() of an entry
        /// rather than the entry itself.
        /// </summary>
        private static Dictionary<string, ParticleSystem> particleSystems = new Dictionary<string, ParticleSystem>();
        private static Dictionary<string, ParticleEmitter> particleEmitters = new Dictionary<string, ParticleEmitter>();
        private static Dictionary<string, ParticleAffector> particleAffectors = new Dictionary<string, ParticleAffector>();

        /// <summary>
        /// Per-bucket switches checked at the start of Update, Update2 and Update3. When one is
        /// false, that bucket's update returns immediately and its systems keep their state.
        /// </summary>
        public static bool update1 = true;
        public static bool update2 = true;
        public static bool update3 = true;

        /// <summary>
        /// Per-bucket switches for Render. When one is false, that whole list is skipped for every
        /// pass.
        /// </summary>
        public static bool render1 = true;
        public static bool render2 = true;
        public static bool render3 = true;

        /// <summary>
        /// When renderGlow is false, a Render call whose flag includes GLOW draws nothing.
        /// renderDistort does the same for DISTORT.
        /// </summary>
        public static bool renderGlow = true;
        public static bool renderDistort = true;

        public static bool draw = true;

        public static string ParticlePath
        {
            get { return ParticleManager.particlePath; }
            set { ParticleManager.particlePath = value; }
        }

        /// <summary>
        /// Searches only the list that Bucket names. Any Bucket value other than 0 or 1 is looked
        /// up in the third list, so the answer is correct only while Bucket still matches where
        /// AddSystem placed the system.
        /// </summary>
        public static bool IsSystemActive(ParticleSystem ps)
        {
            if (ps.Bucket == 0)
            {
                return activeSystems.Contains(ps);
            }
            else if (ps.Bucket == 1)
            {
                return activeSystems2.Contains(ps);
            }
            else
            {
                return activeSystems3.Contains(ps);
            }
        }

        public static Dictionary<string, ParticleSystem> ParticleSystems
        {
            get { return ParticleManager.particleSystems; }
        }

        public static Dictionary<string, ParticleEmitter> ParticleEmitters
        {
            get { return ParticleManager.particleEmitters; }
        }

        public static Dictionary<string, ParticleAffector> ParticleAffectors
        {
            get { return ParticleManager.particleAffectors; }
        }

        /// <summary>
        /// Loads a ParticleEmitter from either cache or disk and returns a new copy of it
        /// </summary>
        public static ParticleEmitter LoadEmitter(string asset)
        {
            ParticleEmitter pe;
            // On a cache miss, the file at ContentPath + particlePath + asset + ".pem" is
            // deserialised and stored. Example: asset "spark" reads ".../spark.pem" once, and
            // later calls for "spark" skip the disk.
            if (!ParticleManager.particleEmitters.ContainsKey(asset))
            {
                pe = ParticleEmitter.DeSerialise(ContentLoader.ContentPath + particlePath + asset + ".pem");
                ParticleManager.particleEmitters.Add(asset, pe);
            }
            ParticleEmitter pe2 = ParticleManager.particleEmitters[asset];
            // Every call, whether it hit or missed the cache, returns Clone() of the cached entry.
            return pe2.Clone();
        }

        /// <summary>
        /// Loads a ParticleAffector from either cache or disk and returns a new copy of it
        /// </summary>
        public static ParticleAffector LoadAffector(string asset)
        {
            ParticleAffector pa;
            // Follows the same cache-then-clone steps as LoadEmitter, using the affector cache and
            // the ".paf" extension.
            if (!ParticleManager.particleAffectors.ContainsKey(asset))
            {
                pa = ParticleAffector.DeSerialise(ContentLoader.ContentPath + particlePath + asset + ".paf");
                ParticleManager.particleAffectors.Add(asset, pa);
            }
            ParticleAffector pa2 = ParticleManager.particleAffectors[asset];
            return pa2.Clone();
        }


        /// <summary>
        /// Unlike LoadSystem, this passes resource and resourceGroup straight to DeSerialise_NEW
        /// with no path or extension added. It also performs the check-and-add inside a lock on the
        /// system cache.
        /// </summary>
        public static ParticleSystem LoadSystem_NEW(string resource, string resourceGroup)
        {
            ParticleSystem ps = null;
            lock (ParticleManager.particleSystems)
            {
                if (!ParticleManager.particleSystems.ContainsKey(resource))
                {
                    ps = ParticleSystem.DeSerialise_NEW(resource, resourceGroup);
                    ps.AssetName = resource;
                    ParticleManager.particleSystems.Add(resource, ps);
                    // Each emitter of the newly loaded prototype is unregistered from
                    // SceneManager.Instance before the prototype is added to the cache.
                    foreach(ParticleEmitter emitter in ps.Emitters)
                        SceneManager.Instance.UnRegisterSceneObject(emitter);
                }

                // The cache entry is read under the lock, but the Clone below runs after the lock
                // is released.
                ps = ParticleManager.particleSystems[resource];
            }
            return ps.Clone();
        }

        /// <summary>
        /// Unloads cache
        /// </summary>
        public static void UnloadCache()
        {
            // Takes the same lock as LoadSystem_NEW, disposes every cached system and then empties
            // the cache. The emitter and affector caches are left untouched.
            lock (particleSystems)
            {
                foreach (System.Collections.Generic.KeyValuePair<string, ParticleSystem> psKeyVals in particleSystems)
                {
                    psKeyVals.Value.Dispose();
                }
                particleSystems.Clear();
            }
        }

        /// <summary>
        /// Loads a ParticleSystem from either cache or disk and returns a new copy of it
        /// </summary>
        public static ParticleSystem LoadSystem(string asset, string resourceGroup)
        {
            // Reads from ContentPath + particlePath + asset + ".ps". The cache key is the bare
            // asset name, which LoadSystem_NEW also uses, so a system cached by either method is
            // returned by the other for the same key.
            if (!ParticleManager.particleSystems.ContainsKey(asset))
            {
                ParticleSystem ps = ParticleSystem.DeSerialise(ContentLoader.ContentPath + particlePath + asset + ".ps", resourceGroup);
                ps.AssetName = asset;
                ParticleManager.particleSystems.Add(asset, ps);
                foreach(ParticleEmitter emitter in ps.Emitters)
                    SceneManager.Instance.UnRegisterSceneObject(emitter);
            }
            ParticleSystem ps2 = ParticleManager.particleSystems[asset];
            return ps2.Clone();
        }
        
        /// <summary>
        /// Adds a ParticleSystem to the bucket for spread out updates/rendering.
        /// </summary>
        public static void AddSystem(ParticleSystem particleSystem)
        {
            // Throws if the system is already in any of the three lists, so each system sits in at
            // most one bucket at a time.
            if (activeSystems.Contains(particleSystem))
            {
                throw new Exception("ParticleSystem detected as already added! SEVERE BUG!");
            }
            else if (activeSystems2.Contains(particleSystem))
            {
                throw new Exception("ParticleSystem detected as already added! SEVERE BUG!");
            }
            else if (activeSystems3.Contains(particleSystem))
            {
                throw new Exception("ParticleSystem detected as already added! SEVERE BUG!");
            }

            // The cursor advances before the add. Example: starting from nextBucket 0, three calls
            // place systems in lists 0, 1 and 2 and leave nextBucket at 0, so a fourth call goes
            // to list 0 again. Bucket is assigned inside the lock together with the Add.
            if (nextBucket == 0)
            {
                nextBucket = 1;
                lock (activeSystems)
                {
                    activeSystems.Add(particleSystem);
                    particleSystem.Bucket = 0;
                }
            }
            else if (nextBucket == 1)
            {
                nextBucket = 2;
                lock (activeSystems2)
                {
                    activeSystems2.Add(particleSystem);
                    particleSystem.Bucket = 1;
                }
            }
            else
            {
                nextBucket = 0;
                lock (activeSystems3)
                {
                    activeSystems3.Add(particleSystem);
                    particleSystem.Bucket = 2;
                }
            }
        }

        /// <summary>
        /// Removes a ParticleSystem from it's corresponding bucket.
        /// </summary>
        public static void RemoveSystem(ParticleSystem particleSystem)
        {
            // Removes the system from the list its Bucket names and calls Dispose(true) on each of
            // its emitters, all under that list's lock. RemoveActiveSystem performs only the
            // removal.
            if (particleSystem.Bucket == 0)
            {
                lock (activeSystems)
                {
                    activeSystems.Remove(particleSystem);
                    foreach(ParticleEmitter emitter in particleSystem.Emitters)
                        emitter.Dispose(true);
                }
            }
            else if (particleSystem.Bucket == 1)
            {
                lock (activeSystems2)
                {
                    activeSystems2.Remove(particleSystem);
                    foreach (ParticleEmitter emitter in particleSystem.Emitters)
                        emitter.Dispose(true);
                }
            }
            else
            {
                lock (activeSystems3)
                {
                    activeSystems3.Remove(particleSystem);
                    foreach (ParticleEmitter emitter in particleSystem.Emitters)
                        emitter.Dispose(true);
                }
            }
        }


        /// <summary>
        /// Uses the same Bucket lookup as RemoveSystem but leaves the emitters undisposed. A system
        /// that is not in the list is simply not removed.
        /// </summary>
        public static void RemoveActiveSystem(ParticleSystem particleSystem)
        {
            if (particleSystem.Bucket == 0)
            {
                lock (activeSystems)
                {
                    activeSystems.Remove(particleSystem);
                }
            }
            else if (particleSystem.Bucket == 1)
            {
                lock (activeSystems2)
                {
                    activeSystems2.Remove(particleSystem);
                }
            }
            else
            {
                lock (activeSystems3)
                {
                    activeSystems3.Remove(particleSystem);
                }
            }
        }

        /// <summary>
        /// Updates the first bucket.
        /// </summary>
        public static void Update()
        {
            // Each bucket update reads SceneObject.DeltaTimeSeconds at the moment it runs and uses
            // that value as the frame time for every system in its list.
            if (!ParticleManager.update1) return;
            float frameTime = SceneObject.DeltaTimeSeconds;

            // The lock is held for the whole loop, so AddSystem, RemoveSystem, RemoveActiveSystem,
            // Clear and KillAllParticles on this bucket wait until the pass finishes.
            lock (activeSystems)
            {
                foreach (ParticleSystem ps in activeSystems)
                {
                    ps.Update(frameTime);
                }
            }
        }

        /// <summary>
        /// Updates the second bucket.
        /// </summary>
        public static void Update2()
        {
            if (!ParticleManager.update2) return;
            float frameTime = SceneObject.DeltaTimeSeconds;

            // Same pattern as Update, applied to the second list under its own lock.
            lock (activeSystems2)
            {
                foreach (ParticleSystem ps in activeSystems2)
                {
                    ps.Update(frameTime);
                }
            }
        }

        /// <summary>
        /// Updates the third bucket.
        /// </summary>
        public static void Update3()
        {
            if (!ParticleManager.update3) return;
            float frameTime = SceneObject.DeltaTimeSeconds;

            // Same pattern as Update, applied to the third list under its own lock.
            lock (activeSystems3)
            {
                foreach (ParticleSystem ps in activeSystems3)
                {
                    ps.Update(frameTime);
                }
            }
        }

        /// <summary>
        /// Renders all buckets.
        /// </summary>
        public static void Render(ParticleRenderFlag renderFlag, int technique, Texture2D distort)
        {
            // Every system drawn in this call receives this same delta time.
            float frameTime = SceneObject.DeltaTimeSeconds;

            if (render1) //Render bucket 1
            {
                foreach (ParticleSystem ps in activeSystems)
                {
                    // A system is drawn only if its RenderFlag contains every bit set in
                    // renderFlag, so a combined renderFlag requires a system to carry all of those
                    // bits.
                    if ((ps.RenderFlag & renderFlag) == renderFlag)
                    {
                        if (renderGlow || (renderFlag & ParticleRenderFlag.GLOW) != ParticleRenderFlag.GLOW)
                        {
                            if (renderDistort || (renderFlag & ParticleRenderFlag.DISTORT) != ParticleRenderFlag.DISTORT)
                            {
                                // Only a pass whose flag is exactly DISTORT binds the distort
                                // texture to the shader's "SceneTexture" parameter, and it does so
                                // before each system's Render.
                                if (renderFlag == ParticleRenderFlag.DISTORT) ps.ParticleShader.Effect.Parameters["SceneTexture"].SetValue(distort);
                                ps.Render(frameTime, technique);
                            }
                        }
                    }
                }
            }
            if (render2) //Render bucket 2
            {
                foreach (ParticleSystem ps in activeSystems2)
                {
                    if ((ps.RenderFlag & renderFlag) == renderFlag)
                    {
                        if (renderGlow || (renderFlag & ParticleRenderFlag.GLOW) != ParticleRenderFlag.GLOW)
                        {
                            if (renderDistort || (renderFlag & ParticleRenderFlag.DISTORT) != ParticleRenderFlag.DISTORT)
                            {
                                if (renderFlag == ParticleRenderFlag.DISTORT) ps.ParticleShader.Effect.Parameters["SceneTexture"].SetValue(distort);
                                ps.Render(frameTime, technique);
                            }
                        }
                    }
                }
            }
            if (render3) //Render bucket 3
            {
                foreach (ParticleSystem ps in activeSystems3)
                {
                    if ((ps.RenderFlag & renderFlag) == renderFlag)
                    {
                        if (renderGlow || (renderFlag & ParticleRenderFlag.GLOW) != ParticleRenderFlag.GLOW)
                        {
                            if (renderDistort || (renderFlag & ParticleRenderFlag.DISTORT) != ParticleRenderFlag.DISTORT)
                            {
                                if (renderFlag == ParticleRenderFlag.DISTORT) ps.ParticleShader.Effect.Parameters["SceneTexture"].SetValue(distort);
                                ps.Render(frameTime, technique);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears all bukets.
        /// </summary>
        public static void Clear()
        {
            // Each list is cleared under its own lock, one after another. Systems are dropped
            // without disposing their emitters, and their Bucket values stay as they were.
            lock (activeSystems)
            {
                activeSystems.Clear();
            }
            lock (activeSystems2)
            {
                activeSystems2.Clear();
            }
            lock (activeSystems3)
            {
                activeSystems3.Clear();
            }
        }

        /// <summary>
        /// Adds the current bucket state to the task queue.
        /// Must be done only after every frame.
        /// </summary>
        public static void Work()
        {
            // Queues all three bucket updates on Belvavio.Hammerball.Hammerball.ParticleThread,
            // one task per list. The summary asks for this to be done once per frame.
            Belvavio.Hammerball.Hammerball.ParticleThread.AddTask(particleUpdate1);
            Belvavio.Hammerball.Hammerball.ParticleThread.AddTask(particleUpdate2);
            Belvavio.Hammerball.Hammerball.ParticleThread.AddTask(particleUpdate3);
        }

        /// <summary>
        /// Sets KillParticles on every system in every bucket, taking each list's lock in turn. The
        /// systems stay in their lists.
        /// </summary>
        internal static void KillAllParticles()
        {
            lock (activeSystems)
            {
                foreach (ParticleSystem ps in activeSystems)
                {
                    ps.KillParticles = true;
                }
            }
            lock (activeSystems2)
            {
                foreach (ParticleSystem ps in activeSystems2)
                {
                    ps.KillParticles = true;
                }
            }
            lock (activeSystems3)
            {
                foreach (ParticleSystem ps in activeSystems3)
                {
                    ps.KillParticles = true;
                }
            }
        }
    }
}
