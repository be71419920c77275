/*
 * Measures elapsed wall time with the Windows high-resolution performance counter. The static Init
 * reads the counter frequency once and stores its reciprocal, which every instance shares. Each
 * timer records a start tick when it is constructed or when Start is called. Elapsed converts the
 * difference between the current tick and that start tick into seconds.
 */
using System.Runtime.InteropServices; 
namespace Belvavio.Engine.Core
{
    public class PerformanceTimer
    {
        [DllImport("Kernel32.dll")]
        private static extern bool QueryPerformanceCounter(out long ticks);
        [DllImport("Kernel32.dll")]
        private static extern bool QueryPerformanceFrequency(out long frequency);

        private long start;
        private static float invFrequency;

        public static void Init()
        {
            long Frequency = 0;
            QueryPerformanceFrequency(out Frequency);
            // The reciprocal turns tick counts into seconds with a multiply. Until Init runs it
            // stays 0, so Elapsed and ElapsedMs return 0. For example, at a frequency of
            // 10,000,000, a difference of 5,000,000 ticks gives 0.5 s.
            invFrequency = 1.0f / Frequency;
        }

        public PerformanceTimer()
        {
            QueryPerformanceCounter(out this.start);
        }

        public void Start()
        {
            QueryPerformanceCounter(out this.start);
        }

        public float Elapsed()
        {
            long current;
            QueryPerformanceCounter(out current);
            return (current - start) * invFrequency; //perform conversion to seconds
        }

        public float ElapsedMs()
        {
            return (this.Elapsed() * 1000f);
        }
    }
}
