/*
 * Keeps a stack of states for one group. Only the top state is updated, rendered and returned by
 * CurrentState. ChangeState replaces the whole stack with a single state. PushState puts a state
 * on top and PopState removes the top one. A state id that this group's stateDictionary does not
 * hold is passed to Parent, so the lookup climbs the group hierarchy.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics; //Use XNA NameSpace for GraphicsDevice
using Microsoft.Xna.Framework.Content; //Use for ContentManager
using Belvavio.Engine.Util;

namespace Belvavio.Engine.Core
{
    public class SingleStateGroup : StateGroup
    {
        /// <summary>
        /// The top of the stack is the active state. Entries below it stay on the stack but get no
        /// Update or Render calls.
        /// </summary>
        private Stack<AbstractState> stateStack = new Stack<AbstractState>();

        public virtual AbstractState CurrentState
        {
            get
            {
                // Returns null when the stack is empty, and Dispose relies on that.
                if (stateStack.Count <= 0) 
                    return null;
                return stateStack.Peek();
            }
        }

        public SingleStateGroup(string id)
            : base(id)
        {
        }

        public override void ChangeState(string stateId)
        {
            if (stateDictionary.ContainsKey(stateId))
            {
                if (stateStack.Count > 0) 
                {
                    // Only the top state gets Deactivate. States lower in a pushed stack are
                    // dropped by Clear without it.
                    stateStack.Peek().Deactivate();
                    stateStack.Clear();
                }
                stateStack.Push(stateDictionary[stateId]);
                
                stateStack.Peek().Activate();
            }
            else if (Parent != null) //Try to find if it resides on the parent
            {
                Parent.ChangeState(stateId);
            }
        }

        public void ChangeState(AbstractState state)
        {
            if (stateStack.Count > 0)
            {
                stateStack.Peek().Deactivate();
                stateStack.Clear();
            }
            stateStack.Push(state);
            stateStack.Peek().Activate();
        }
        /// <summary>
        /// Unlike ChangeState, the previous top is thrown away without Deactivate, so its cleanup
        /// does not run. The new state is still activated.
        /// </summary>
        public void ChangeStateNoDeactivate(AbstractState state)
        {
            stateStack.Clear();
            stateStack.Push(state);
            stateStack.Peek().Activate();
        }

        public override void PushState(string stateId)
        {
            if (stateDictionary.ContainsKey(stateId))
            {
                // Deactivate is not called on the state underneath. It stops being updated until
                // the pushed state is popped.
                stateStack.Push(stateDictionary[stateId]);
                stateStack.Peek().Activate();
            }
            else if (Parent != null) //Try to find if it resides on the parent
            {
                Parent.PushState(stateId);
            }
        }

        public override void PopState()
        {
            // The stack must not be empty, because Stack.Pop throws InvalidOperationException when
            // it is. The state uncovered by the pop is not activated again.
            stateStack.Pop().Deactivate();
        }

        public override void Update(float frameTime)
        {
            if (stateStack.Count > 0) 
            {
                stateStack.Peek().Update(frameTime);
            }
        }

        public override void Render()
        {
            if (stateStack.Count > 0)
            {
                stateStack.Peek().Render();
            }
        }

        public override void Dispose()
        {
            if (this.CurrentState != null) 
            {
                this.CurrentState.Deactivate();
            }
            
            stateStack.Clear();
            // After this the group cannot be reused, because any later call that touches the stack
            // fails.
            stateStack = null;

            base.Dispose();
        }
    }
}
