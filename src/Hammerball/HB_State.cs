/*
 * Base for player states, whose hooks do nothing unless overridden. HB_FSM calls Activate on
 * entry, Deactivate on exit and Update on each unpaused frame.
 */
using Belvavio.Engine.Graphics;
using Belvavio.Engine.Core;
using Microsoft.Xna.Framework;
using Belvavio.Engine.Core;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Belvavio.Hammerball
{
    public abstract class HB_State
    {
        public virtual void Activate(HB_Player player) { }
        public virtual void Deactivate(HB_Player player) { }
        public virtual void Update(float dt, HB_Player player) { }
    }
}
