/*
 * Plays the game's sound through one XACT audio engine, its wave bank and its sound bank, all of
 * which Init creates; every other member needs Init to have run first. Sound volume is set per
 * audio category. Music and ambience each hold a single cue that is loaded in a paused state and
 * then resumed, stopped or replaced. Positional cues are tracked in SoundEmitter wrappers, and
 * Update must be called once per frame: it moves the listener, applies 3D positions to live cues,
 * frees stopped ones and advances the engine. Engine and cue calls that lock on audioEngine run
 * one at a time.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Audio;
using Belvavio.Engine.Util;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Belvavio.Engine;
using Belvavio.Engine.Graphics;

namespace Belvavio.Hammerball
{
    public static class HB_AudioManager
    {
        /// <summary>
        /// Init creates this from the settings path, and later code locks on this object around
        /// engine and cue calls.
        /// </summary>
        private static AudioEngine audioEngine;
        private static WaveBank waveBank;
        private static SoundBank soundBank;

        /// <summary>
        /// Init looks these three up by name once, and the volume setters act on these cached
        /// handles.
        /// </summary>
        private static AudioCategory musicCategory;
        private static AudioCategory defaultCategory;
        private static AudioCategory crowdCategory;

        private static int nextSoundId = 0;
        /// <summary>
        /// A single emitter is reused for every tracked cue: Update overwrites its pose just before
        /// each Apply3D call.
        /// </summary>
        private static AudioEmitter emitter = new AudioEmitter();
        private static SceneObject currentListener = null;
        private static AudioListener listener = new AudioListener();

        /// <summary>
        /// Pairs a cue with the scene object whose world pose places it in 3D; Id is the key under
        /// which it is stored in activeEmittersDic.
        /// </summary>
        private class SoundEmitter
        {
            public Cue Cue;
            public SceneObject Emitter;
            public int Id;
        }

        /// <summary>
        /// The same wrappers are indexed by id for Kill, Pause and Resume, and listed for iteration
        /// in Update; the pool keeps wrappers returned by Update and Reset so they can be reused.
        /// </summary>
        private static Dictionary<int, SoundEmitter> activeEmittersDic = new Dictionary<int, SoundEmitter>();
        private static List<SoundEmitter> activeEmitters = new List<SoundEmitter>();
        private static Stack<SoundEmitter> emitterPool = new Stack<SoundEmitter>();

        private static Cue musicCue;
        private static Cue ambientCue;
        /// <summary>
        /// LoadMusicTrack sets this to the cue name when loading succeeds and to empty when it
        /// fails.
        /// </summary>
        private static String musicCueName = String.Empty;

        public static SceneObject Listener
        {
            get { return currentListener; }
            set { currentListener = value;  }
        }

        public static String MusicCueName
        {
            get 
            {
                // A track that is loaded but not playing or preparing reports no name.
                if (!IsMusicPlaying)
                {
                    return String.Empty;
                }
                return musicCueName; 
            }
        }
        public static bool IsMusicPlaying
        {
            // IsDisposed is tested before the play state so that a disposed cue counts as not
            // playing; a cue that is still preparing counts as playing.
            get { return (musicCue != null && !(musicCue.IsDisposed) && (musicCue.IsPlaying || musicCue.IsPreparing)); }
        }

        /// <summary>
        /// The settings must define the categories "Music", "Default" and "Crowd", because the
        /// volume methods use these handles without checking them.
        /// </summary>
        public static void Init(String settings, String waveBank, String soundBank)
        {
            audioEngine = new AudioEngine(settings);
            HB_AudioManager.waveBank = new WaveBank(audioEngine, waveBank);
            HB_AudioManager.soundBank = new SoundBank(audioEngine, soundBank);

            musicCategory = audioEngine.GetCategory("Music");
            defaultCategory = audioEngine.GetCategory("Default");
            crowdCategory = audioEngine.GetCategory("Crowd");
            
        }

        public static void SetMusicVolume(float v)
        {
            musicCategory.SetVolume(v);
        }

        /// <summary>
        /// This also sets Crowd, so calling SetCrowdVolume afterwards changes only the crowd level,
        /// while calling it before is overwritten here.
        /// </summary>
        public static void SetEffectVolume(float v)
        {
            defaultCategory.SetVolume(v);
            crowdCategory.SetVolume(v);
        }

        public static void SetCrowdVolume(float v)
        {
            crowdCategory.SetVolume(v);
        }

        /// <summary>
        /// The Listener object is used first and the active camera second; with neither, the
        /// listener keeps its last pose. Velocity is zero here and for emitters, so Apply3D applies
        /// no Doppler shift.
        /// </summary>
        private static void UpdateListener()
        {
            if (currentListener != null)
            {
                listener.Position = currentListener.WorldPosition;
                listener.Forward = currentListener.WorldTransform.Forward;
                listener.Up = currentListener.WorldTransform.Up;
            }
            else if (SceneManager.Instance.ActiveCamera != null)
            {
                SceneObject cam = SceneManager.Instance.ActiveCamera;
                listener.Position = cam.WorldPosition;
                listener.Forward = cam.WorldTransform.Forward;
                listener.Up = cam.WorldTransform.Up;
            }
            listener.Velocity = Vector3.Zero;
        }

        public static AudioCategory GetCategoryByName(string audioCategory)
        {
            return audioEngine.GetCategory(audioCategory);
        }

        /// <summary>
        /// An unknown id is ignored. The cue stops at once but stays in the tables until Update
        /// sees IsStopped and disposes it.
        /// </summary>
        public static void Kill(int soundId)
        {
            SoundEmitter soundEmitter = null;
            if (activeEmittersDic.TryGetValue(soundId, out soundEmitter))
            {
                if (soundEmitter.Cue.IsPlaying)
                {
                    soundEmitter.Cue.Stop(AudioStopOptions.Immediate);
                }
            }
        }

        public static void Pause(int soundId)
        {
            // Unlike Kill, an unknown id throws KeyNotFoundException from the dictionary indexer.
            if (activeEmittersDic[soundId].Cue.IsPlaying)
            {
                activeEmittersDic[soundId].Cue.Pause();
            }
        }

        public static void PauseMusic()
        {
            // Expects LoadMusicTrack to have produced a cue; if musicCue is null, this line throws
            // NullReferenceException.
            if (musicCue.IsPlaying)
            {
                musicCue.Pause();
            }
        }

        public static void Resume(int soundId)
        {
            if (activeEmittersDic[soundId].Cue.IsPaused)
            {
                activeEmittersDic[soundId].Cue.Resume();
            }
        }

        /// <returns>New Cue (paused), or null if it could not be loaded</returns>
        public static Cue Load2DCue(String name)
        {
            Cue newCue = null;
            try
            {
                // Playing and then pausing leaves the cue prepared but paused, and PlayMusicTrack
                // and PlayAmbientSound resume only cues in that paused state.
                lock (audioEngine)
                {
                    newCue = soundBank.GetCue(name);
                    newCue.Play();
                    newCue.Pause();
                }
            }
            catch (OutOfMemoryException)
            {
                // Only these three exception types turn into a null result; any other exception
                // propagates.
                return null;
            }
            catch (ArgumentException)
            {
                return null;
            }
            catch (InvalidOperationException)
            {
                return null;
            }
            return newCue;
        }

        public static void Play(String name)
        {
            try
            {
                lock (audioEngine)
                {
                    // The sound bank owns this fire-and-forget cue, and the empty catch below
                    // swallows every exception, so a bad name simply plays nothing.
                    soundBank.PlayCue(name);
                }
            }
            catch
            {
            }
        }

        public static void PauseAll()
        {
            PauseMusic();
            // The names "NEUTRAL", "ANGRY" and "HAPPY" match HB_Crowd's state names, so the crowd
            // reaction categories pause along with the default sounds.
            AudioCategory cat = GetCategoryByName("Default");
            cat.Pause();
            cat = GetCategoryByName("NEUTRAL");
            cat.Pause();
            cat = GetCategoryByName("ANGRY");
            cat.Pause();
            cat = GetCategoryByName("HAPPY");
            cat.Pause();
        }

        public static void PlayAll()
        {
            // Music comes back only when the rules enable it, and then only if the music cue is
            // still paused.
            if (HB_Rules.Instance.Music)
                PlayMusicTrack();

            AudioCategory cat = GetCategoryByName("Default");
            cat.Resume();
            cat = GetCategoryByName("NEUTRAL");
            cat.Resume();
            cat = GetCategoryByName("ANGRY");
            cat.Resume();
            cat = GetCategoryByName("HAPPY");
            cat.Resume();
        }

        public static int Play(String name, SceneObject emitter)
        {
            Play(name);
            return -1;
        }

        public static void Update()
        {
            UpdateListener();
            for (int i = 0; i < activeEmitters.Count; i++)
            {
                Cue sound = activeEmitters[i].Cue;
                SceneObject emitter = activeEmitters[i].Emitter;

                // A stopped cue, whether it ended or was killed, is removed from the id table,
                // disposed under the lock, and its wrapper returned to the pool.
                if (sound.IsStopped)
                {
                    activeEmittersDic.Remove(activeEmitters[i].Id);
                    lock (audioEngine)
                    {
                        sound.Dispose();
                    }
                    emitterPool.Push(activeEmitters[i]);
                    activeEmitters.RemoveAt(i);
                }
                else
                {
                    // The pose is copied from the scene object every frame so the cue follows it,
                    // relative to the listener that UpdateListener set above.
                    HB_AudioManager.emitter.Position = emitter.WorldPosition;
                    HB_AudioManager.emitter.Forward = emitter.WorldTransform.Forward;
                    HB_AudioManager.emitter.Up = emitter.WorldTransform.Up;
                    HB_AudioManager.emitter.Velocity = Vector3.Zero;
                    sound.Apply3D(listener, HB_AudioManager.emitter);
                }
            }

            lock (audioEngine)
            {
                // The engine update advances cue playback and category volume changes, which is
                // why Update must run every frame.
                audioEngine.Update();
            }
        }

        /// <summary>
        /// Disposes every tracked cue and empties both tables; the music and ambient cues are left
        /// alone, and sound ids start again at zero.
        /// </summary>
        public static void Reset()
        {
            for (int i = 0; i < activeEmitters.Count; i++)
            {
                lock (audioEngine)
                {
                    activeEmitters[i].Cue.Dispose();

                }
                emitterPool.Push(activeEmitters[i]);
            }
            activeEmitters.Clear();
            activeEmittersDic.Clear();

            nextSoundId = 0;



        }

        public static void LoadAmbientSound(string sound)
        {
            // The old cue is disposed before it is replaced. If loading fails, ambientCue becomes
            // null and the play and stop methods do nothing.
            if (ambientCue != null)
            {
                lock (audioEngine)
                {
                    ambientCue.Dispose();
                }
            }

            ambientCue = HB_AudioManager.Load2DCue(sound);
        }

        public static void PlayAmbientSound()
        {
            // Only a paused cue is resumed. After StopAmbientSound the cue is stopped rather than
            // paused, so it stays silent until it is loaded again.
            if (ambientCue != null && ambientCue.IsPaused)
            {
                lock (audioEngine)
                {
                    ambientCue.Resume();
                }
            }
        }

        public static void StopAmbientSound()
        {
            if (ambientCue == null)
            {
                return;
            }

            if (ambientCue.IsPlaying)
            {
                lock (audioEngine)
                {
                    // AsAuthored lets the cue end as its sound design specifies instead of cutting
                    // it off immediately.
                    ambientCue.Stop(AudioStopOptions.AsAuthored);
                }
            }
        }

        public static void LoadMusicTrack(string sound)
        {
            // Follows the same dispose-then-reload order as LoadAmbientSound, and also records the
            // name for MusicCueName.
            if (musicCue != null)
            {
                lock (audioEngine)
                {
                    musicCue.Dispose();
                }
            }

            musicCue = HB_AudioManager.Load2DCue(sound);
            if (musicCue != null)
            {
                musicCueName = sound;
            }
            else
            {
                musicCueName = String.Empty;
            }
        }

        public static void PlayMusicTrack()
        {


            // Only a paused cue resumes, so once StopMusicTrack has run, music starts again only
            // after a new LoadMusicTrack.
            if (musicCue != null && musicCue.IsPaused)
            {

                lock (audioEngine)
                {
                    musicCue.Resume();
                }
            }
        }

        public static void StopMusicTrack()
        {
            if (musicCue == null)
            {
                return;
            }

            if (musicCue.IsPlaying)
            {
                lock (audioEngine)
                {
                    musicCue.Stop(AudioStopOptions.AsAuthored);
                }
            }
        }
    }
}
