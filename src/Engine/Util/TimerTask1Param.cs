using Microsoft.Xna.Framework;

namespace Belvavio.Engine.Util
{
    /// <summary>
    /// Optional timed task that calls a function with only one parameter. 
    /// </summary>
    public class TimerTask1Param<ReturnType, Class, Param> : TimerTask
    {
        /// <summary>
        /// Callback function with a return type.
        /// </summary>
        public delegate ReturnType Callback(Param parameter);

        private Class instance;
        private Callback callbackFunction;
        /// <summary>
        /// Callback function to call this after delay has occured.
        /// </summary>
        public Callback CallbackFunction
        {
            set { callbackFunction = value; }
            get { return callbackFunction; }
        }

        private Param parameter;
        /// <summary>
        /// Parameter used as an input to the callback function.
        /// </summary>
        public Param Parameter
        {
            set { parameter = value; }
            get { return parameter; }
        }

        /// <summary>
        /// The instance is stored but never used by Update; the callback must be bound to its
        /// target already.
        /// </summary>
        public TimerTask1Param(Class instance, TimerTask1Param<ReturnType,Class,Param>.Callback callback)
        {
            this.instance = instance;
            this.callbackFunction = callback;
        }

        /// <summary>
        /// Update this timer, and the callback function if needed.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // Time keeps adding after the callback has run; only Done stops a second call.
            AccumulatedTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
            // The test is strictly greater, so a Delay of zero still waits for one frame with
            // elapsed time.
            if (AccumulatedTime > Delay && !Done)
            {
                // Done is set only after the callback returns, so if the callback throws it runs
                // again on the next Update.
                callbackFunction(parameter);
                Done = true;
            }
        }
    }

    /// <summary>
    /// Optional timed task that calls a function with only one parameter. 
    /// Function does not return any value.
    /// </summary>
    public class TimerTask1Param<Class, Param> : TimerTask
    {
        /// <summary>
        /// Callback function without a return type.
        /// </summary>
        public delegate void Callback(Param parameter);

        private Class instance;
        private Callback callbackFunction;
        /// <summary>
        /// Callback function to call this after delay has occured.
        /// </summary>
        public Callback CallbackFunction
        {
            set { callbackFunction = value; }
            get { return callbackFunction; }
        }

        private Param parameter;
        /// <summary>
        /// Parameter used as an input to the callback function.
        /// </summary>
        public Param Parameter
        {
            set { parameter = value; }
            get { return parameter; }
        }

        public TimerTask1Param(Class instance, TimerTask1Param<Class, Param>.Callback callback)
        {
            this.instance = instance;
            this.callbackFunction = callback;
        }

        /// <summary>
        /// Update this timer, and the callback function if needed.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // Same timing rules as the version with a return value; any return value is thrown
            // away.
            AccumulatedTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (AccumulatedTime > Delay && !Done)
            {
                callbackFunction(parameter);
                Done = true;
            }
        }
    }
}
