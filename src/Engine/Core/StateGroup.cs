// StateGroup: base of SingleStateGroup, parent of the states added to it.
using System.Collections.Generic;

namespace Belvavio.Engine.Core
{
    /// <summary>
    /// A state that holds child states by name; subclasses decide which children are current.
    /// Adding a state makes this group its parent.
    /// </summary>
    public abstract class StateGroup : AbstractState
    {
        protected Dictionary<string, AbstractState> stateDictionary = new Dictionary<string, AbstractState>();

        protected StateGroup(string id)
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
                return ((StateGroup)base.Parent);
            }
        }

        /// <summary>
        /// Adds a child under its name and sets its parent to this group. A name already in the
        /// group throws.
        /// </summary>
        public void AddState(AbstractState state)
        {
            stateDictionary.Add(state.Name, state);
            state.Parent = this;
        }

        public abstract void ChangeState(string stateId);

        public abstract void PushState(string stateId);

        public abstract void PopState();

        /// <summary>
        /// Forgets the child states.
        /// </summary>
        public virtual void Dispose()
        {
            stateDictionary.Clear();
        }
    }
}
