/*
 * Wraps an XACT audio engine, wave bank and sound bank in static state, and plays 2D cues (music,
 * ambient, one-shot) and 3D cues tied to scene objects. Play(name, emitter) takes a pooled record,
 * starts a cue positioned relative to the listener and registers it under a rising id in both a
 * list and a dictionary. Update, called each frame, moves the listener, reapplies 3D positions for
 * running cues, disposes stopped ones, returns their records to the pool and then ticks the
 * engine. Init must run before any other member, because every path uses the engine, banks or
 * categories it creates. Engine calls are serialized by locking on the engine object.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;
using Belvavio.Engine.Graphics;


namespace Belvavio.Engine.Audio {
    public static class AudioManager {
        /// <summary>
        /// Bookkeeping for one 3D cue: the cue, the scene object whose transform positions it on
        /// each Update, and the id given back to callers. Records are reused through emitterPool
        /// rather than reallocated.
        /// </summary>
        private class SoundEmitter {
            public Cue Cue;
            public SceneObject Emitter;
            public int Id;
        }

        /// <summary>
        /// Increases by one on each successful 3D Play and returns to zero in Reset, so ids can
        /// repeat after a reset.
        /// </summary>
        private static int nextSoundId = 0;
        /// <summary>
        /// One AudioEmitter is shared by every Apply3D call; its fields are overwritten just before
        /// each use, so it carries no per-sound state.
        /// </summary>
        private static AudioEmitter emitter = new AudioEmitter();
        /// <summary>
        /// When null, UpdateListener falls back to the active camera.
        /// </summary>
        private static SceneObject currentListener = null;
        private static AudioListener listener = new AudioListener();
        /// <summary>
        /// The dictionary and the list hold the same records, one for lookup by id and one for
        /// in-order iteration; Play, Update and Reset change both together.
        /// </summary>
        private static Dictionary<int, SoundEmitter> activeEmittersDic = new Dictionary<int, SoundEmitter>();
        private static List<SoundEmitter> activeEmitters = new List<SoundEmitter>();
        private static Stack<SoundEmitter> emitterPool = new Stack<SoundEmitter>();

        private static AudioEngine audioEngine;
        private static WaveBank waveBank;
        private static SoundBank soundBank;
        private static AudioCategory menuSoundCategory;
        private static AudioCategory musicCategory;
        private static AudioCategory defaultCategory;
        private static AudioCategory crowdCategory;
        private static Cue musicCue;
        private static Cue ambientCue;
        private static string musicCueName = string.Empty;

        public static SceneObject Listener { get { return currentListener; } set { currentListener = value; } }
        public static string MusicCueName { get { return IsMusicPlaying ? musicCueName : string.Empty; } }
        /// <summary>
        /// A preparing cue counts as playing; a null or disposed cue never does.
        /// </summary>
        public static bool IsMusicPlaying { get { return musicCue != null && !musicCue.IsDisposed && (musicCue.IsPlaying || musicCue.IsPreparing); } }

        /// <summary>
        /// Must be called before any other member. The four category names looked up here have to
        /// exist in the settings project.
        /// </summary>
        public static void Init(string settings, string waveBank, string soundBank) {
            audioEngine = new AudioEngine(settings);
            AudioManager.waveBank = new WaveBank(audioEngine, waveBank);
            AudioManager.soundBank = new SoundBank(audioEngine, soundBank);
            musicCategory = audioEngine.GetCategory("Music");
            defaultCategory = audioEngine.GetCategory("Default");
            crowdCategory = audioEngine.GetCategory("Crowd");
            menuSoundCategory = audioEngine.GetCategory("Menu");
        }

        public static void SetMusicVolume(float v) {
            musicCategory.SetVolume(v);
        }

        /// <summary>
        /// One value drives all three non-music categories, so they always share a volume.
        /// </summary>
        public static void SetEffectVolume(float v) {
            defaultCategory.SetVolume(v);
            crowdCategory.SetVolume(v);
            menuSoundCategory.SetVolume(v);
        }

        /// <summary>
        /// Velocity is forced to zero every time. If there is no listener object and no active
        /// camera, the previous position and orientation are kept.
        /// </summary>
        private static void UpdateListener() {

            if (currentListener != null) {
                listener.Position = currentListener.WorldPosition;
                listener.Forward = currentListener.WorldTransform.Forward;
                listener.Up = currentListener.WorldTransform.Up;
            } else if (SceneManager.Instance.ActiveCamera != null) {
                SceneObject cameraObject = (SceneObject)SceneManager.Instance.ActiveCamera;
                listener.Position = cameraObject.WorldPosition;
                listener.Forward = cameraObject.WorldTransform.Forward;
                listener.Up = cameraObject.WorldTransform.Up;
            }
            listener.Velocity = Vector3.Zero;
        }
        public static AudioCategory GetCategoryByName(string audioCategory) {
            AudioCategory wantedCategory = audioEngine.GetCategory(audioCategory);
            return wantedCategory;
        }
        /// <summary>
        /// Stops the cue at once but leaves its record registered; the next Update sees the cue as
        /// stopped and recycles it.
        /// </summary>
        public static void Kill(int soundId) {
            SoundEmitter emitter = null;
            if (activeEmittersDic.TryGetValue(soundId, out emitter)) {
                if(emitter.Cue.IsPlaying)
                    emitter.Cue.Stop(AudioStopOptions.Immediate);

            }
        }

        /// <summary>
        /// Uses the indexer, so the id must still be registered; an id already recycled by Update
        /// or cleared by Reset throws KeyNotFoundException.
        /// </summary>
        public static void Paus(int soundId) {
            if (activeEmittersDic[soundId].Cue.IsPlaying)
                activeEmittersDic[soundId].Cue.Pause();
        }

        public static void Resume(int soundId) {
            if (activeEmittersDic[soundId].Cue.IsPaused)
                activeEmittersDic[soundId].Cue.Resume();
        }
        /// <summary>
        /// Play followed by Pause leaves the cue prepared and held at its start, so a later Resume
        /// starts it. PlayAmbientSound and PlayMusicTrack rely on this because they only resume
        /// paused cues. Returns null on OutOfMemoryException.
        /// </summary>
        public static Cue Load2DCue(string name){
            Cue cue = null;
            try{
            lock(audioEngine){
             cue = soundBank.GetCue(name);
                    cue.Play();
                    cue.Pause();
            }
            return cue;
            } catch(OutOfMemoryException){
                return null;

            }
        }

        /// <summary>
        /// The sound bank owns this cue: no id is returned, and any exception, for example an
        /// unknown cue name, is swallowed.
        /// </summary>
        public static void Play(string name) {
            try {
                lock(audioEngine) {
                    soundBank.PlayCue(name);
                }
            } catch {
            }
        }

        /// <summary>
        /// Only tracked 3D cues are paused; music, ambient and one-shot cues keep playing.
        /// </summary>
        public static void PauseAll() {
            foreach (SoundEmitter emitter in activeEmitters) {
                if (emitter.Cue.IsPlaying) {
                    emitter.Cue.Pause();
                }
            }
        }

        /// <summary>
        /// Returns the id used by Kill, Paus and Resume, or -1 on ArgumentNullException. The
        /// emitter's current transform is applied before Play so the cue starts at the right
        /// position.
        /// </summary>
        public static int Play(string name, SceneObject emitter) {

            try {
                SoundEmitter soundEmitter;
                if (emitterPool.Count > 0)
                    soundEmitter = emitterPool.Pop();
                else
                    soundEmitter = new SoundEmitter();


                lock (audioEngine) {
                    soundEmitter.Cue = soundBank.GetCue(name);
                    soundEmitter.Emitter = emitter;
                    AudioManager.emitter.Position = emitter.WorldPosition;
                    AudioManager.emitter.Forward = emitter.WorldTransform.Forward;
                    AudioManager.emitter.Up = emitter.WorldTransform.Up;
                    AudioManager.emitter.Velocity = Vector3.Zero;
                    // Uses the listener as last set by UpdateListener, so the position is only as
                    // current as the previous Update.
                    soundEmitter.Cue.Apply3D(listener, AudioManager.emitter);
                    soundEmitter.Cue.Play();
                }
                soundEmitter.Id = nextSoundId;
                activeEmitters.Add(soundEmitter);
                activeEmittersDic.Add(nextSoundId, soundEmitter);
                // Post-increment returns the id just assigned: the first sound after Reset gets 0
                // and the next gets 1.
                return nextSoundId++;
            } catch (ArgumentNullException) {
                return -1;
            }
        }

        public static void Update() {
            UpdateListener();
            for (int i = 0; i < activeEmitters.Count; i++) {
                Cue cue = activeEmitters[i].Cue;
                SceneObject obj = activeEmitters[i].Emitter;
                // Stopped cues, whether finished or killed, are disposed and their record is
                // pushed back to the pool. The record keeps a reference to the disposed cue until
                // a later Play overwrites it.
                if (cue.IsStopped) {
                    activeEmittersDic.Remove(activeEmitters[i].Id);
                    lock (audioEngine) {
                        cue.Dispose();
                    }
                    emitterPool.Push(activeEmitters[i]);
                    activeEmitters.RemoveAt(i);
                } else {
                    // Running or paused cues follow their scene object's current world transform.
                    emitter.Position = obj.WorldPosition;
                    emitter.Forward = obj.WorldTransform.Forward;
                    emitter.Up = obj.WorldTransform.Up;
                    emitter.Velocity = Vector3.Zero;
                    cue.Apply3D(listener, emitter);
                }
            }
            // The engine has to be updated each frame so XACT processes cue state and the 3D
            // settings applied above.
            lock (audioEngine) {
                audioEngine.Update();
            }
        }

        /// <summary>
        /// Disposes every tracked 3D cue, empties both indexes and restarts ids at 0; music and
        /// ambient cues are untouched.
        /// </summary>
        public static void Reset() {
            for (int i = 0; i < activeEmitters.Count; i++) {
                lock (audioEngine) {
                    activeEmitters[i].Cue.Dispose();
                }
                emitterPool.Push(activeEmitters[i]);
            }
            activeEmitters.Clear();
            activeEmittersDic.Clear();
            nextSoundId = 0;
        }

        /// <summary>
        /// The previous ambient cue is disposed first, so only one exists. The new one stays paused
        /// until PlayAmbientSound.
        /// </summary>
        public static void LoadAmbientSound(string sound){
            if(ambientCue != null){
                lock(audioEngine){
                    ambientCue.Dispose(); 
                } 
            }
            ambientCue = Load2DCue(sound);
        }

        /// <summary>
        /// Only a paused cue is resumed. After StopAmbientSound the cue is stopped, not paused, so
        /// this does nothing until LoadAmbientSound prepares a new cue.
        /// </summary>
        public static void PlayAmbientSound() {
            if(ambientCue != null)
            if (ambientCue.IsPaused) {
                lock (audioEngine) {
                    ambientCue.Resume();
                }
            }
        }

        public static void StopAmbientSound() {
            if(ambientCue != null)
            if (ambientCue.IsPlaying) {
                lock(audioEngine) {
                    // AsAuthored lets the cue end the way it was authored rather than cutting it
                    // off.
                    ambientCue.Stop(AudioStopOptions.AsAuthored);
                }
            }
        }

        public static void LoadMusicTrack(string sound){
            if(musicCue != null){
                lock(audioEngine){
                    musicCue.Dispose(); 
                } 
            }
            // The name is recorded only if the cue loaded, so MusicCueName stays empty after a
            // failed load.
            musicCue = Load2DCue(sound);
            if (musicCue != null)
            {
                musicCueName = sound;
            }
            else
            {
                musicCueName = string.Empty;
            }
        }

        public static void PlayMusicTrack() {
            if(musicCue != null)
                if (musicCue.IsPaused) {
                    lock(audioEngine) {
                    musicCue.Resume();
                }
            }
        }

        public static void StopMusicTrack() {
            if(musicCue != null)
            if (musicCue.IsPlaying) {
                lock(audioEngine) {
                    musicCue.Stop(AudioStopOptions.AsAuthored);
                }
            }
        }
    }
}
