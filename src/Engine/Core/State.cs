namespace Belvavio.Engine.Core
{
    /// <summary>
    /// A State is a termination state; It has no children, and can only be the current State.
    /// A State has one parent, that is always a StateGroup.
    /// </summary>
    public abstract class State : AbstractState
    {
        protected State(string id)
            : base(id)
        {
        }

        /// <summary>
        /// Returns the parent State as a StateGroup.
        /// </summary>
        public new StateGroup Parent
        {
            get
            {
                // Throws InvalidCastException if the parent is not a StateGroup. A null parent
                // comes back as null.
                return ((StateGroup)base.Parent);
            }
        }
    }
}
