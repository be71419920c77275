/*
 * Runs one player's behaviour as a state machine over shared singleton HB_State objects. Update
 * forwards each unpaused frame to the current state. ChangeState calls Deactivate on the old state
 * and Activate on the new one, and it refuses most changes while the player is dead or still
 * playing an unfinished "fatality" or "tackled_heavy" main-track animation.
 */
using Microsoft.Xna.Framework;
using Belvavio.Engine.Graphics;

namespace Belvavio.Hammerball
{
    public class HB_FSM
    {
        private HB_Player Owner;
        public HB_State CurrentState;
        public HB_State PreviousState;

        public HB_FSM(HB_Player owner)
        {
            this.Owner = owner;
            this.PreviousState = HB_State_Idle.Instance;
            this.CurrentState = HB_State_Idle.Instance;
        }

        public void Update(float dt)
        {
            if (!HB_Rules.Instance.Pause)
            {
                CurrentState.Update(dt, Owner);
            }
        }

        public void ChangeState(HB_State state)
        {
            Track track = Owner.GetTrack(Owner.MainTrack);
            // Only HB_State_Round_Start and HB_State_Dead bypass these guards. A refused change
            // leaves both CurrentState and PreviousState as they were.
            if (state != HB_State_Round_Start.Instance && state != HB_State_Dead.Instance)
            {
                if (track.Name == "fatality" && !track.Done)
                {
                    return;
                }
                if (track.Name == "tackled_heavy" && !track.Done)
                {
                    return;
                }
                if (Owner.Dead)
                {
                    return;
                }
            }

            this.PreviousState = CurrentState;
            this.PreviousState.Deactivate(Owner);
            this.CurrentState = state;
            this.CurrentState.Activate(Owner);
        }

        public void ChangeToPreviousState()
        {
            // ChangeState overwrites PreviousState, so two calls in a row swap back and forth
            // between the same two states.
            this.ChangeState(this.PreviousState);
        }
    }
}
