/*
 * Draws a stadium crowd as batches of instanced meshes, with one mesh per texture. InitStatic and
 * Init load the meshes and candidate placements, and PopulateStatic and Populate then pick,
 * shuffle and scale the instances for each batch. PleaseCrowd and AngerCrowd raise flags that
 * UpdateLogic, run from Update every frame, turns into state changes between ANGRY, NEUTRAL and
 * HAPPY. Each change crossfades the audio categories named after the states, starts that state's
 * sound cue, and schedules timer callbacks that switch the batch animations. Dispose tears
 * everything down and sets Initialized to false, which turns any timers still pending into no-ops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belvavio.Engine.Graphics;
using Belvavio.Engine;
using Belvavio.Engine.Util;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using System.IO;
using Microsoft.Xna.Framework.Audio;

namespace Belvavio.Hammerball
{
    public class HB_Crowd
    {
        /// <summary>
        /// ToString of these names is used as an audio category name, and the int value of each
        /// name keys both state libraries.
        /// </summary>
        private enum State
        {
            ANGRY,
            NEUTRAL,
            HAPPY
        }

        /// <summary>
        /// Batch counts equal the lengths of the texture arrays; each batch is one mesh with its
        /// own texture.
        /// </summary>
        private static int batchSize = 0;
        private static int staticBatchSize = 0;

        private static int crowdPerBatch = 0;
        private static int staticCrowdPerBatch = 0;

        /// <summary>
        /// These hold every candidate placement read from file; Populate replaces
        /// allCrowdTransforms with the subset it selects.
        /// </summary>
        private static Matrix[] allCrowdTransforms = null;
        private static Matrix[] allStaticCrowdTransforms = null;
        
        private static Renderer renderer = null;

        private static AnimatedInstanceMesh[] meshes = null;
        private static StaticInstanceMesh[] staticMeshes = null;

        /// <summary>
        /// One instance-matrix array per batch, which is handed to that batch mesh's
        /// InstanceTransforms.
        /// </summary>
        private static Matrix[][] transforms = null;
        private static Matrix[][] staticTransforms = null;

        /// <summary>
        /// Animation names from the first mesh, in the dictionary's enumeration order.
        /// </summary>
        private static string[] animations = null;

        public static bool Initialized = false;

        /// <summary>
        /// Starting at 3.0 means the first UpdateLogic call already meets the three-second
        /// threshold, so it moves from ANGRY to NEUTRAL and starts the neutral cue and the
        /// crossfade.
        /// </summary>
        private static float accumulatedTime = 3.0f;
        private static State currentState = State.ANGRY;
        private static State previousState = State.ANGRY;

        /// <summary>
        /// Keyed by (int)State; Init fills these and Dispose empties them.
        /// </summary>
        private static Dictionary<int, List<string>> stateAnimationLibrary = new Dictionary<int, List<string>>(3);
        private static Dictionary<int, Cue> stateSoundLibrary = new Dictionary<int, Cue>(3);

        private static AudioCategory previousCategory;
        private static AudioCategory nextCategory;

        private static bool show = true;
        public static bool Show
        {
            get { return show; }
            // The renderer and the meshes must already exist; the setter registers or unregisters
            // every static and animated batch mesh.
            set
            {
                show = value;
                if (show)
                {
                    for (int i = 0; i < staticBatchSize; i++)
                    {
                        renderer.Register(staticMeshes[i]);
                    }
                    for (int i = 0; i < batchSize; i++)
                    {
                        renderer.Register(meshes[i]);
                    }
                }
                else
                {
                    for (int i = 0; i < staticBatchSize; i++)
                    {
                        renderer.UnRegister(staticMeshes[i]);
                    }
                    for (int i = 0; i < batchSize; i++)
                    {
                        renderer.UnRegister(meshes[i]);
                    }
                }
            }
        }

        /// <summary>
        /// rnd drives placement, scaling and the first animations; random, created at the end of
        /// Init and InitStatic, picks animations on state changes.
        /// </summary>
        private static Random rnd = new Random();
        private static Random random;

        /// <summary>
        /// PleaseCrowd and AngerCrowd set these flags, and the next UpdateLogic call consumes them
        /// once.
        /// </summary>
        private static bool CrowdPleased = false;
        private static bool CrowdAngry = false;

        /// <summary>
        /// Seconds over which volume moves from the old state's category to the new one.
        /// </summary>
        private static float crossFadeTime = 0.5f;

        /// <summary>
        /// batchTextures needs at least one entry: the first mesh is deserialised from file and
        /// each other batch is a clone using its own texture. No instances are placed until
        /// PopulateStatic runs.
        /// </summary>
        public static void InitStatic(string crowdInstance, string transformFile, string[] batchTextures)
        {
            //initialize static crowd members from file
            staticBatchSize = batchTextures.Length;
            staticTransforms = new Matrix[staticBatchSize][];

            //read transforms
            ReadPositionData(transformFile, ref allStaticCrowdTransforms);

            //get shared crowd renderer
            renderer = RendererManager.GetRenderer("DeferredToonRenderer");

            //create meshes
            staticMeshes = new StaticInstanceMesh[staticBatchSize];

            staticMeshes[0] = StaticInstanceMesh.DeSerialise(ModelManager.ModelPath + crowdInstance + ".sim", BufferUsage.WriteOnly);
            staticMeshes[0].SetTexture(batchTextures[0], "Volatile");

            for (int i = 1; i < staticBatchSize; i++)
            {
                staticMeshes[i] = staticMeshes[0].MakeBatchClone(batchTextures[i]);
            }

            for (int i = 0; i < staticBatchSize; i++)
            {
                renderer.Register(staticMeshes[i]);
            }

            //all done initializing crowd
            Initialized = true;
            random = new Random();
        }

        /// <summary>
        /// Works like InitStatic for the animated crowd and also fills both state libraries.
        /// Because those libraries use Add, calling Init again without Dispose throws
        /// ArgumentException for the duplicate keys.
        /// </summary>
        public static void Init(string crowdInstance, string transformFile, string[] batchTextures)
        {
            //initialize crowd members from file
            batchSize = batchTextures.Length;
            transforms = new Matrix[batchSize][];

            //read transforms
            ReadPositionData(transformFile, ref allCrowdTransforms);

            //get shared crowd renderer
            renderer = RendererManager.GetRenderer("DeferredToonRenderer");

            //create meshes
            meshes = new AnimatedInstanceMesh[batchSize];

            meshes[0] = AnimatedInstanceMesh.DeSerialise(ModelManager.ModelPath + crowdInstance + ".aim", BufferUsage.WriteOnly);
            meshes[0].SetTexture(batchTextures[0]);

            Dictionary<string, Animation> anim = meshes[0].GetAnimation();
            animations = new string[anim.Count];

            int index = 0;

            foreach (KeyValuePair<string, Animation> k in anim)
            {
                animations[index++] = k.Key;
            }

            // Batch 0 loops the first animation while each clone holds a random one, until the
            // first state change replaces them all.
            meshes[0].SetAnimation(animations[0], TrackMode.LOOP);

            for (int i = 1; i < batchSize; i++)
            {
                meshes[i] = meshes[0].MakeBatchClone(batchTextures[i]);
                int rndAnim = rnd.Next(0, animations.Length);
                meshes[i].SetAnimation(animations[rndAnim], TrackMode.HOLD);
            }

            for (int i = 0; i < batchSize; i++)
            {
                renderer.Register(meshes[i]);
            }

            //Initialize animation and audio states

            List<string> states = new List<string>(4);
            states.Add("yey1");
            states.Add("yey2");
            states.Add("yey3");
            states.Add("yey4");
            stateAnimationLibrary.Add((int)State.HAPPY, states);

            states = new List<string>(4);
            states.Add("boo1");
            states.Add("boo2");
            states.Add("boo3");
            states.Add("boo4");
            stateAnimationLibrary.Add((int)State.ANGRY, states);

            states = new List<string>(3);
            states.Add("idle1");
            states.Add("idle2");
            states.Add("idle3");
            stateAnimationLibrary.Add((int)State.NEUTRAL, states);

            // Load2DCue returns each cue paused, or null if loading failed; UpdateLogic later
            // resumes or plays it.
            stateSoundLibrary.Add((int)State.ANGRY, HB_AudioManager.Load2DCue("audience_angry"));
            stateSoundLibrary.Add((int)State.NEUTRAL, HB_AudioManager.Load2DCue("audience_neutral"));
            stateSoundLibrary.Add((int)State.HAPPY, HB_AudioManager.Load2DCue("audience_happy"));

            //all done initializing crowd
            Initialized = true;
            random = new Random();
        }

        /// <summary>
        /// The file holds an Int32 count followed by that many matrices read by MatrixReader. The
        /// whole file is read into memory first, and the ref parameter replaces the caller's array.
        /// </summary>
        private static void ReadPositionData(string positionFile, ref Matrix[] transforms)
        {
            FileStream fileStream = File.OpenRead(positionFile);
            byte[] buffer = new byte[fileStream.Length];
            fileStream.Read(buffer, 0, buffer.Length);
            fileStream.Close();

            MemoryStream memoryStream = new MemoryStream(buffer, false);
            BinaryReader binaryReader = new BinaryReader(memoryStream);

            int count = binaryReader.ReadInt32();
            transforms = new Matrix[count];

            for (int i = 0; i < count; ++i)
            {
                MatrixReader.Read(binaryReader, ref transforms[i]);
            }
        }

        /// <summary>
        /// Orders placements by squared distance of their translation from the origin, nearest
        /// first, so no square root is needed.
        /// </summary>
        private static int CompareDistance(Matrix m1, Matrix m2)
        {
            float d1, d2;
            d1 = m1.Translation.LengthSquared();
            d2 = m2.Translation.LengthSquared();
            System.Threading.Thread.Sleep(0);

            if (d1 > d2)
            {
                return 1;
            }
            if (d1 == d2)
            {
                return 0;
            }
            return -1;
        }

        public static void Populate()
        {
            Populate(allCrowdTransforms.Length);
        }

        public static void Populate(int crowdCount)
        {
            // Integer division: 100 instances over 3 batches gives 33 each, which leaves one
            // shuffled index unused.
            crowdPerBatch = crowdCount / batchSize;
            //select a subsection of all crowd transforms

            List<Matrix> selectedTransforms = new List<Matrix>(allCrowdTransforms);
            //sort according to distance
            selectedTransforms.Sort(CompareDistance);

            // i is half the count rounded, j walks the back half from the far end, and j2 mirrors
            // j across the midpoint. With 10 placements, i is 5, so j 9 pairs with 0 and j 5 pairs
            // with 4.
            for (int i = (int)((selectedTransforms.Count) * 0.5f + 0.5f), j = selectedTransforms.Count - 1; j >= i; j--)
            {
                //favour pushing back towards the field center

                Matrix ti = selectedTransforms[j];
                float score = ti.Translation.LengthSquared() * selectedTransforms[j].Translation.LengthSquared();
                // The score is distance to the fourth power, so the swap chance is at most 1.4e6
                // divided by the score. A placement at distance 30 scores 810,000 and always
                // swaps; one at distance 40 scores 2,560,000 and swaps about 55% of the time.
                if ((float)rnd.NextDouble() * score < 1400.0f*1000.0f)
                {
                    //second index
                    int j2 = i - 1 - (j - i);
                    //swap
                    Matrix temp = selectedTransforms[j2];
                    selectedTransforms[j2] = selectedTransforms[j];
                    selectedTransforms[j] = temp;
                }
            }

            // Keeps the first crowdCount placements; a crowdCount above the current count throws
            // ArgumentException. Because allCrowdTransforms is overwritten, later calls see only
            // this subset.
            selectedTransforms.RemoveRange(crowdCount, selectedTransforms.Count - crowdCount);
            selectedTransforms.TrimExcess();

            allCrowdTransforms = new Matrix[crowdCount];
            selectedTransforms.CopyTo(allCrowdTransforms);

            //scramble list
            List<int> remainingIndices = new List<int>(allCrowdTransforms.Length);
            // Taking a random remaining index each time pushes a uniform random permutation onto
            // the stack.
            for (int i = 0; i < selectedTransforms.Count; ++i)
            {
                remainingIndices.Add(i);
            }

            Stack<int> indices = new Stack<int>();
            //fill stack
            while (remainingIndices.Count > 0)
            {
                int i = rnd.Next(0, remainingIndices.Count);
                indices.Push(remainingIndices[i]);
                remainingIndices.RemoveAt(i);
            }

            for (int i = 0; i < batchSize; i++)
            {
                transforms[i] = new Matrix[crowdPerBatch];
                for (int j = 0; j < crowdPerBatch; ++j)
                {
                    int transformIndex = indices.Pop();
                    // Scale falls in [0.6, 1.0), and the instance is lowered along Y by 0.3 times
                    // its scale, so a scale of 0.8 drops it by 0.24. Multiplying before the
                    // placement matrix applies this in the instance's local space.
                    float scale = (float)rnd.NextDouble() * 0.4f + 0.6f;
                    Matrix postCalc = Matrix.CreateScale(scale) * Matrix.CreateTranslation(Vector3.UnitY * -scale * 0.3f);
                    Matrix.Multiply(ref postCalc, ref allCrowdTransforms[transformIndex], out transforms[i][j]);
                }

                meshes[i].InstanceTransforms = transforms[i];
            }
        }

        /// <summary>
        /// Draws from every static placement without sorting. staticCrowdPerBatch times
        /// staticBatchSize must not exceed the file's count, or Pop throws
        /// InvalidOperationException on an empty stack. It uses the same scale and drop as
        /// Populate.
        /// </summary>
        public static void PopulateStatic(int crowdCount)
        {
            staticCrowdPerBatch = crowdCount / staticBatchSize;
            //select a subsection of all crowd transforms

            //scramble list
            List<int> remainingIndices = new List<int>(allStaticCrowdTransforms.Length);
            for (int i = 0; i < allStaticCrowdTransforms.Length; ++i)
            {
                remainingIndices.Add(i);
            }

            Stack<int> indices = new Stack<int>();
            //fill stack
            while (remainingIndices.Count > 0)
            {
                int i = rnd.Next(0, remainingIndices.Count);
                indices.Push(remainingIndices[i]);
                remainingIndices.RemoveAt(i);
            }

            for (int i = 0; i < staticBatchSize; i++)
            {
                staticTransforms[i] = new Matrix[staticCrowdPerBatch];
                for (int j = 0; j < staticCrowdPerBatch; ++j)
                {
                    int transformIndex = indices.Pop();
                    float scale = (float)rnd.NextDouble() * 0.4f + 0.6f;
                    Matrix postCalc = Matrix.CreateScale(scale) * Matrix.CreateTranslation(Vector3.UnitY * -scale * 0.3f);
                    Matrix.Multiply(ref postCalc, ref allStaticCrowdTransforms[transformIndex], out staticTransforms[i][j]);
                }

                staticMeshes[i].InstanceTransforms = staticTransforms[i];
            }
        }

        public static void PleaseCrowd()
        {
            // Ignored until the game has started; the flag is acted on at the next Update.
            if (HB_Rules.Instance.GameStarted)
                CrowdPleased = true;
        }

        public static void AngerCrowd()
        {
            if (HB_Rules.Instance.GameStarted)
                CrowdAngry = true;
        }
        public static void Update(float dt)
        {
            // Only the animated meshes advance here; the static meshes have no animation.
            UpdateLogic(dt);
            for (int i = 0; i < batchSize; i++)
            {
                meshes[i].UpdateAnimation(dt);
            }
        }

        private static void UpdateLogic(float dt)
        {
            bool resetTimerFlag = false;

            // Crowd cues pause while the game is paused, except during the start countdown, when
            // they resume along with normal play.
            if (HB_Rules.Instance.Pause && !HB_Rules.Instance.StartCountDown)
            {
                Cue cue = stateSoundLibrary[(int)currentState];
                if (cue.IsPlaying)
                {
                    cue.Pause();
                }
                cue = stateSoundLibrary[(int)previousState];
                if (cue.IsPlaying)
                {
                    cue.Pause();
                }
            }
            else
            {
                Cue cue = stateSoundLibrary[(int)currentState];
                if (cue.IsPaused)
                {
                    cue.Resume();
                }
                cue = stateSoundLibrary[(int)previousState];
                if (cue.IsPaused)
                {
                    cue.Resume();
                }
            }

            accumulatedTime += dt;

            // HAPPY or ANGRY falls back to NEUTRAL after three seconds with no new event.
            if ((accumulatedTime >= 3.0f) && (currentState != State.NEUTRAL))
            {
                previousState = currentState;
                currentState = State.NEUTRAL;
                resetTimerFlag = true;
                accumulatedTime = 0.0f;
            }

            if (CrowdPleased)
            {
                accumulatedTime = 0.0f;
                CrowdPleased = false;
                previousState = currentState;
                currentState = State.HAPPY;
                resetTimerFlag = true;
            }

            // This is checked after CrowdPleased, so if both flags are set in the same frame,
            // ANGRY wins and previousState becomes HAPPY.
            if (CrowdAngry)
            {
                accumulatedTime = 0.0f;
                CrowdAngry = false;
                previousState = currentState;
                currentState = State.ANGRY;
                resetTimerFlag = true;
            }

            // With 0.2 s elapsed, lerpValue is 0.4, so the previous category plays at 0.6 and the
            // new one at 0.4; if the state did not change, the new category stays at full volume.
            if (accumulatedTime < crossFadeTime)
            {

                previousCategory = HB_AudioManager.GetCategoryByName(previousState.ToString());
                nextCategory = HB_AudioManager.GetCategoryByName(currentState.ToString());

                float lerpValue = Math.Min(accumulatedTime / crossFadeTime, 1.0f);

                previousCategory.SetVolume(1.0f - lerpValue);
                nextCategory.SetVolume(previousState == currentState ? 1.0f : lerpValue);
            }


            if (resetTimerFlag)
            {
                TimerTask1Param<HB_Crowd, State> timer = TimerTaskManager.CreateSingleParameter<HB_Crowd, State>(null, SetAnimation);
                timer.Parameter = currentState;
                // The animation switch is delayed until batch 0's current track finishes: the
                // remaining whole frames divided by the frame rate, plus what is left of the
                // current frame.
                timer.Delay = (meshes[0].Track.KeyFrames - meshes[0].Track.KeyFrame - 1) / meshes[0].Track.FrameRate + (1.0f / meshes[0].Track.FrameRate - meshes[0].Track.KeyTime);

                int keyFrames = meshes[0].GetAnimation()[stateAnimationLibrary[(int)currentState][0]].TotalKeyFrames;

                float length = keyFrames / meshes[0].FrameRate;
                // Counts how many loops of the state's first animation fill at least one second: a
                // length of 0.4 gives (int)(2.5 + 0.99) = 3 loops, or 1.2 s, and a length of one
                // second or more gives one loop.
                float neededIts = (int)(1.0f / length + 0.99f);

                TimerTask reset = TimerTaskManager.CreateParameterLess<HB_Crowd>(null, ResetToNeutral);
                // ResetToNeutral runs once those loops have played after the switch.
                reset.Delay = timer.Delay + length * neededIts;

                previousCategory = HB_AudioManager.GetCategoryByName(previousState.ToString());
                nextCategory = HB_AudioManager.GetCategoryByName(currentState.ToString());

                // On a real change the fade restarts, and the new state's cue resumes if paused or
                // starts if stopped; a cue that is already playing carries on, and the crossfade
                // volumes decide what is heard.
                if (currentState != previousState)
                {
                    accumulatedTime = 0.0f;
                    Cue sound = stateSoundLibrary[(int)currentState];
                    if (sound.IsPaused)
                    {
                        sound.Resume();
                    }
                    else if (!sound.IsPlaying)
                    {
                        sound.Play();
                    }
                }
            }
        }

        /// <summary>
        /// Timer callback. The Initialized check makes a timer that fires after Dispose do nothing,
        /// since Dispose has cleared the meshes and libraries.
        /// </summary>
        private static void SetAnimation(State state)
        {
            if (!Initialized)
                return;

            List<string> stateAnimations = stateAnimationLibrary[(int)state];

            for (int i = 0; i < batchSize; i++)
            {
                // Each batch picks independently, so different batches can show different
                // animations of the same state.
                int tmp = random.Next(stateAnimations.Count);
                meshes[i].SetAnimation(stateAnimations[tmp], TrackMode.LOOP);
            }
        }

        /// <summary>
        /// Forces HAPPY at full category volume and gives every batch a random happy loop, so the
        /// meshes must exist. It then creates a ResetToNeutral timer and pauses all three state
        /// cues.
        /// </summary>
        public static void ResetExpectationLevels()
        {
            previousState = State.HAPPY;
            currentState = State.HAPPY;

            AudioCategory cat = HB_AudioManager.GetCategoryByName(currentState.ToString());
            cat.SetVolume(1.0f);

            float maxSpan = 0;
            for (int i = 0; i < batchSize; i++)
            {
                List<string> stateAnimations = stateAnimationLibrary[(int)currentState];

                int tmp = random.Next(stateAnimations.Count);
                meshes[i].SetAnimation(stateAnimations[tmp], TrackMode.LOOP);

                maxSpan = Math.Max(maxSpan, meshes[i].Track.KeyFrames / meshes[i].FrameRate);
            }

            TimerTask reset = TimerTaskManager.CreateParameterLess<HB_Crowd>(null, ResetToNeutral);

            foreach (Cue cue in stateSoundLibrary.Values)
            {
                if (!cue.IsPaused)
                {
                    cue.Pause();
                }
            }
        }

        public static void PauseAllSounds()
        {
            // Restores full volume to all three state categories so that an unfinished crossfade
            // does not leave a category muted when it resumes, then pauses every playing cue.
            AudioCategory cat = HB_AudioManager.GetCategoryByName(State.ANGRY.ToString());
            cat.SetVolume(1.0f);

            cat = HB_AudioManager.GetCategoryByName(State.HAPPY.ToString());
            cat.SetVolume(1.0f);

            cat = HB_AudioManager.GetCategoryByName(State.NEUTRAL.ToString());
            cat.SetVolume(1.0f);

            foreach (Cue cue in stateSoundLibrary.Values)
            {
                if (cue.IsPlaying)
                {
                    cue.Pause();
                }
            }
        }

        public static void ResumeSounds()
        {
            // Only the current state's cue is resumed; the other cues stay paused until
            // UpdateLogic starts them.
            if (stateSoundLibrary.ContainsKey((int)currentState) && stateSoundLibrary[(int)currentState].IsPaused)
                stateSoundLibrary[(int)currentState].Resume();
        }

        private static void ResetToNeutral()
        {
            if (!Initialized)
                return;

            for (int i = 0; i < batchSize; i++)
            {
                List<string> stateAnimations;
                // Batches 0 and 1 always get HAPPY loops; the rest use the current state.
                if (i < 2)
                {
                    stateAnimations = stateAnimationLibrary[(int)State.HAPPY];
                }
                else
                {
                    stateAnimations = stateAnimationLibrary[(int)currentState];
                }
                int tmp = random.Next(stateAnimations.Count);
                meshes[i].SetAnimation(stateAnimations[tmp], TrackMode.LOOP);
            }
        }

        public static void Dispose()
        {
            // ResetExpectationLevels needs the meshes, so it runs before they are set to null.
            // Cues are stopped immediately, Initialized becomes false so pending timers return
            // early, and both states end as NEUTRAL with the timer at zero.
            ResetExpectationLevels();
            PauseAllSounds();

            foreach (Cue cue in stateSoundLibrary.Values)
            {
                cue.Stop(AudioStopOptions.Immediate);
            }
            for (int i = 0; i < staticBatchSize; i++)
            {
                renderer.UnRegister(staticMeshes[i]);
            }
            for (int i = 0; i < batchSize; i++)
            {
                renderer.UnRegister(meshes[i]);
            }
            meshes = null;
            staticMeshes = null;

            batchSize = 0;
            staticBatchSize = 0;
            crowdPerBatch = 0;
            staticCrowdPerBatch = 0;
            allCrowdTransforms = null;
            allStaticCrowdTransforms = null;
            renderer = null;
            transforms = null;
            staticTransforms = null;
            animations = null;
            Initialized = false;
            accumulatedTime = 0.0f;
            currentState = State.NEUTRAL;
            previousState = State.NEUTRAL;
            stateAnimationLibrary.Clear();
            stateSoundLibrary.Clear();
        }
    }
}
