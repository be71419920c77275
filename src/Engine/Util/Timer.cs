/*
 * Measures elapsed seconds since Start from the wall-clock time of day.
 */
using System;
using Microsoft.Xna.Framework;

namespace Belvavio.Engine.Util {
    public class Timer {
        float start;

        public Timer() {
            Start();
        }

        public void Start() {
            start = (float)DateTime.Now.TimeOfDay.TotalSeconds;
        }

        public float Elapsed() {
            float curTime = (float)DateTime.Now.TimeOfDay.TotalSeconds;

            return curTime - start;
        }

        public int ElapsedMs() {
            // Example: 1.2345 seconds truncates to 1234 ms.
            return (int)(this.Elapsed() * 1000);
        }

        public static double CurrentMs() {
            return DateTime.Now.TimeOfDay.TotalMilliseconds;
        }
    }
}
