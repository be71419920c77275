// Timed tasks with two parameters, by the rule of TimerTask1Param.
using Microsoft.Xna.Framework;

namespace Belvavio.Engine.Util
{
    /// <summary>
    /// Optional timed task that calls a function with two parameters.
    /// </summary>
    public class TimerTask2Param<ReturnType, Class, Param1, Param2> : TimerTask
    {
        /// <summary>
        /// Callback function with a return type.
        /// </summary>
        public delegate ReturnType Callback(Param1 parameter1, Param2 parameter2);

        private Class instance;
        private Callback callbackFunction;

        private Param1 parameter1;
        /// <summary>
        /// First parameter used as an input to the callback function.
        /// </summary>
        public Param1 Parameter1
        {
            set { parameter1 = value; }
            get { return parameter1; }
        }

        private Param2 parameter2;
        /// <summary>
        /// Second parameter used as an input to the callback function.
        /// </summary>
        public Param2 Parameter2
        {
            set { parameter2 = value; }
            get { return parameter2; }
        }

        /// <summary>
        /// The instance is stored but never used by Update; the callback must be bound to its
        /// target already.
        /// </summary>
        public TimerTask2Param(Class instance, TimerTask2Param<ReturnType, Class, Param1, Param2>.Callback callback)
        {
            this.instance = instance;
            this.callbackFunction = callback;
        }

        /// <summary>
        /// Update this timer, and the callback function if needed.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // Same timing rules as TimerTask1Param; any return value is thrown away.
            AccumulatedTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (AccumulatedTime > Delay && !Done)
            {
                callbackFunction(parameter1, parameter2);
                Done = true;
            }
        }
    }

    /// <summary>
    /// Optional timed task that calls a function with two parameters.
    /// Function does not return any value.
    /// </summary>
    public class TimerTask2Param<Class, Param1, Param2> : TimerTask
    {
        /// <summary>
        /// Callback function without a return type.
        /// </summary>
        public delegate void Callback(Param1 parameter1, Param2 parameter2);

        private Class instance;
        private Callback callbackFunction;

        private Param1 parameter1;
        /// <summary>
        /// First parameter used as an input to the callback function.
        /// </summary>
        public Param1 Parameter1
        {
            set { parameter1 = value; }
            get { return parameter1; }
        }

        private Param2 parameter2;
        /// <summary>
        /// Second parameter used as an input to the callback function.
        /// </summary>
        public Param2 Parameter2
        {
            set { parameter2 = value; }
            get { return parameter2; }
        }

        public TimerTask2Param(Class instance, TimerTask2Param<Class, Param1, Param2>.Callback callback)
        {
            this.instance = instance;
            this.callbackFunction = callback;
        }

        /// <summary>
        /// Update this timer, and the callback function if needed.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            AccumulatedTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (AccumulatedTime > Delay && !Done)
            {
                callbackFunction(parameter1, parameter2);
                Done = true;
            }
        }
    }
}
