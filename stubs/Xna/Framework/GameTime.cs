// Stands in for XNA 3.1's GameTime: the game and real time of one step.
using System;

namespace Microsoft.Xna.Framework
{
    public class GameTime
    {
        private readonly TimeSpan totalRealTime;
        private readonly TimeSpan elapsedRealTime;
        private readonly TimeSpan totalGameTime;
        private readonly TimeSpan elapsedGameTime;

        public GameTime()
        {
        }

        public GameTime(TimeSpan totalRealTime, TimeSpan elapsedRealTime, TimeSpan totalGameTime, TimeSpan elapsedGameTime)
        {
            this.totalRealTime = totalRealTime;
            this.elapsedRealTime = elapsedRealTime;
            this.totalGameTime = totalGameTime;
            this.elapsedGameTime = elapsedGameTime;
        }

        public TimeSpan TotalRealTime
        {
            get { return this.totalRealTime; }
        }

        public TimeSpan ElapsedRealTime
        {
            get { return this.elapsedRealTime; }
        }

        public TimeSpan TotalGameTime
        {
            get { return this.totalGameTime; }
        }

        public TimeSpan ElapsedGameTime
        {
            get { return this.elapsedGameTime; }
        }
    }
}
