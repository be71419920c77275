// TimerTask base and the parameterless timed tasks TimerTaskManager creates.
using Microsoft.Xna.Framework;

namespace Belvavio.Engine.Util
{
    /// <summary>
    /// Base of the timed tasks that TimerTaskManager updates once per frame. A task calls its
    /// callback once when AccumulatedTime has passed Delay, then sets Done.
    /// </summary>
    public abstract class TimerTask
    {
        private float delay;
        /// <summary>
        /// Seconds to wait before the callback is called.
        /// </summary>
        public float Delay
        {
            set { delay = value; }
            get { return delay; }
        }

        private float accumulatedTime;
        /// <summary>
        /// Seconds added up by Update since the task was made.
        /// </summary>
        public float AccumulatedTime
        {
            set { accumulatedTime = value; }
            get { return accumulatedTime; }
        }

        private bool done;
        /// <summary>
        /// Set once the callback has run; TimerTaskManager then removes the task.
        /// </summary>
        public bool Done
        {
            set { done = value; }
            get { return done; }
        }

        /// <summary>
        /// Update this timer, and the callback function if needed.
        /// </summary>
        public abstract void Update(GameTime gameTime);
    }

    /// <summary>
    /// Optional timed task that calls a function without parameters.
    /// Function does not return any value.
    /// </summary>
    public class TimerTask<Class> : TimerTask
    {
        /// <summary>
        /// Callback function without a return type.
        /// </summary>
        public delegate void Callback();

        private Class instance;
        private Callback callbackFunction;

        /// <summary>
        /// The instance is stored but never used by Update; the callback must be bound to its
        /// target already.
        /// </summary>
        public TimerTask(Class instance, TimerTask<Class>.Callback callback)
        {
            this.instance = instance;
            this.callbackFunction = callback;
        }

        /// <summary>
        /// Update this timer, and the callback function if needed.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // Same timing rules as TimerTask1Param: strictly greater, and only Done stops a
            // second call.
            AccumulatedTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (AccumulatedTime > Delay && !Done)
            {
                callbackFunction();
                Done = true;
            }
        }
    }

    /// <summary>
    /// Optional timed task that calls a function without parameters.
    /// </summary>
    public class TimerTask<ReturnValue, Class> : TimerTask
    {
        /// <summary>
        /// Callback function with a return type.
        /// </summary>
        public delegate ReturnValue Callback();

        private Class instance;
        private Callback callbackFunction;

        public TimerTask(Class instance, TimerTask<ReturnValue, Class>.Callback callback)
        {
            this.instance = instance;
            this.callbackFunction = callback;
        }

        /// <summary>
        /// Update this timer, and the callback function if needed.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // The return value is thrown away.
            AccumulatedTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (AccumulatedTime > Delay && !Done)
            {
                callbackFunction();
                Done = true;
            }
        }
    }
}
