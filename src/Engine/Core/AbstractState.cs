namespace Belvavio.Engine.Core
{
    /// <summary>
    /// Base of the state tree. Parent is set by StateGroup.AddState and is null until then. Name can
    /// still be changed after construction.
    /// </summary>
    public abstract class AbstractState
    {
        private string name;
        private AbstractState parent;

        /// <summary>
        /// Returns the name of the current State
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
            set{
                name = value;
            }
        }

        /// <summary>
        /// Returns the parent State of this State
        /// </summary>
        public AbstractState Parent
        {
            get { return parent; }
            internal set { parent = value; }
        }

        protected AbstractState(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Gets called when this State, or any parent gets activated.
        /// </summary>
        public virtual void Activate()
        {
        }

        /// <summary>
        /// Gets called when this, or any parent, gets deactivated.
        /// </summary>
        public virtual void Deactivate()
        {
        }

        /// <summary>
        /// Gets called after the Update method of the current State ran.
        /// </summary>
        /// <param name="frameTime">Time elapsed since last update was called.</param>
        public virtual void Update(float frameTime)
        {
        }

        /// <summary>
        /// Gets called to update the draw method(s) of the current State;
        /// </summary>
        public virtual void Render()
        {
        }
    }
}
