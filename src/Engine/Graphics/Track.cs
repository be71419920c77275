/*
 * Tracks playback time through a keyframe animation and derives from it the current key, the next
 * key to blend towards, and how far playback has run into the current key. Update scales dt by
 * TimeFactor, adds it to time, and turns time into a key index with FrameRate. It then either
 * holds on the final key and marks the track Done, or wraps around in loop mode. SetKeyFrame and
 * StepForward jump straight to a key and realign time with it. Clear and CopyFrom reset or
 * duplicate every field so an instance can be reused.
 */
using System;
using System.Linq;

namespace Belvavio.Engine.Graphics
{
    public class Track
    {
        public bool Enabled = true;

        public string Name = String.Empty;

        public TrackMode Mode;

        private float time;
        private float keyTime;
        public float TimeFactor = 1.0f;

        public float FrameRate;

        public int KeyFrame;
        public int NextKeyFrame;
        private int lastKeyFrame;
        private int keyFrames;

        public bool Done;

        /// <summary>
        /// KeyFactor is the time spent in the current key multiplied by FrameRate; BlendFactor is
        /// only reset and copied in this class.
        /// </summary>
        public float KeyFactor;
        public float BlendFactor;

        public float Time
        {
            get
            {
                return time;
            }
            set
            {
                time = value;
            }
        }

        public float KeyTime
        {
            get
            {
                return keyTime;
            }
            set
            {
                keyTime = value;
            }
        }

        public int KeyFrames
        {
            get
            {
                return keyFrames;
            }
            set
            {
                keyFrames = value;
            }
        }

        public Track()
        {
        }

        public void SetKeyFrame(int keyFrame)
        {
            KeyFrame = keyFrame;
            // Wraps the next key to 0 after the last one; a keyFrames value of 0 makes this modulo
            // throw DivideByZeroException.
            NextKeyFrame = (keyFrame + 1) % keyFrames;

            // Time plus 'float.Epsilon' in case we are at the last keyframe.
            time = keyFrame / FrameRate + float.Epsilon;
        }

        public void Update(float dt)
        {
            if (Enabled)
            {
                time += dt * TimeFactor;
                // Truncation picks the key: at FrameRate 10 and time 0.25 the current key is 2.
                KeyFrame = (int)(time * FrameRate);

                switch (Mode)
                {
                    case TrackMode.HOLD:
                        if (KeyFrame >= keyFrames - 1)
                        {
                            // If we are at the last keyframe, it will be played every time
                            // subsequent frames are passed in so we must set the time
                            // to this time to prevent the keyframe specified in KeyFrame
                            // from being played more than once
                            KeyFrame = keyFrames - 1;
                            NextKeyFrame = KeyFrame;
                            KeyFactor = 1.0f;
                            Done = true;
                            // Returning here skips the keyTime update, so KeyFactor stays 1 while
                            // the track rests on its last key.
                            return;
                        }
                        else
                            NextKeyFrame = KeyFrame + 1;
                        break;
                    case TrackMode.LOOP:
                        // Example: 4 keys at FrameRate 10 and time 0.45 give key 4, which wraps to
                        // key 0 with key 1 next.
                        KeyFrame %= keyFrames;
                        NextKeyFrame = KeyFrame + 1;
                        break;
                }

                // Catches the loop case where the current key is the last, so its successor wraps
                // to key 0.
                if (NextKeyFrame >= keyFrames)
                    NextKeyFrame = 0;

                // keyTime counts time since the current key was entered, so it restarts whenever
                // the key changes; 0.05 seconds at FrameRate 10 gives a KeyFactor of 0.5.
                if (KeyFrame != lastKeyFrame)
                    keyTime = 0.0f;

                lastKeyFrame = KeyFrame;

                keyTime += dt * TimeFactor;
                KeyFactor = keyTime * FrameRate;
            }
        }

        public void StepForward(int keys, TrackMode mode)
        {
            // Uses the mode argument, not the Mode field, and applies no bound for any mode other
            // than LOOP and HOLD.
            KeyFrame += keys;

            switch (mode)
            {
                case TrackMode.LOOP:
                    KeyFrame %= keyFrames;
                    NextKeyFrame = (KeyFrame + 1) % keyFrames;
                    break;
                case TrackMode.HOLD:
                    if (KeyFrame >= keyFrames - 1)
                    {
                        // In hold mode the step stops at the final key, which is also the next
                        // key.
                        KeyFrame = keyFrames - 1;
                        NextKeyFrame = KeyFrame;
                    }
                    break;
            }

            // Time plus 'float.Epsilon' in case we are at the last keyframe.
            time = KeyFrame / FrameRate + float.Epsilon;
            // The key jumped to is treated as fully reached.
            KeyFactor = 1.0f;
        }

        #region Resource Handling

        internal void Clear()
        {
            BlendFactor = 0;
            Done = false;
            Enabled = true;
            FrameRate = 0;
            KeyFactor = 0;
            KeyFrame = 0;
            keyFrames = 0;
            keyTime = 0;
            lastKeyFrame = 0;
            Mode = TrackMode.LOOP;
            Name = string.Empty;
            NextKeyFrame = 0;
            time = 0;
            TimeFactor = 1;
        }

        internal void CopyFrom(Track track)
        {
            BlendFactor = track.BlendFactor;
            Done = track.Done;
            Enabled = track.Enabled;
            FrameRate = track.FrameRate;
            KeyFactor = track.KeyFactor;
            KeyFrame = track.KeyFrame;
            keyFrames = track.keyFrames;
            keyTime = track.KeyTime;
            lastKeyFrame = track.lastKeyFrame;
            Mode = track.Mode;
            Name = track.Name;
            NextKeyFrame = track.NextKeyFrame;
            time = track.time;
            TimeFactor = track.TimeFactor;
        }
        #endregion
    }
}
