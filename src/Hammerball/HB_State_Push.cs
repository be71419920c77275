// Push (Y): shoves a loose ball and nearby opponents straight away from the pusher.
using System.Collections.Generic;
using Belvavio.Engine.Graphics;
using Microsoft.Xna.Framework;

namespace Belvavio.Hammerball
{
    /// <summary>
    /// Shared by all players like HB_State_Smash; reaches as far as a smash (SMASH_BALL_RADIUS for
    /// the ball, SMASH_RADIUS for players) but in every direction.
    /// </summary>
    public class HB_State_Push : HB_State
    {
        private static HB_State_Push instance;
        public static HB_State_Push Instance
        {
            get
            {
                if (instance == null)
                {
                    return instance = new HB_State_Push();
                }
                else
                    return instance;
            }
        }

        private List<HB_Player> TargetsInRadius = null;

        Vector3 NormalizedVector = Vector3.Zero;

        /// <summary>
        /// Does nothing while the cooldown (PUSH_TIMER, 3 s) runs.
        /// </summary>
        public override void Activate(HB_Player player)
        {
            if (player.PushCooldown <= 0.0f)
            {
                player.PushCooldown = player.PUSH_TIMER;

                // One-shot effect: the emitters stop themselves.
                foreach (ParticleEmitter emitter in player.PushEmitters)
                {
                    emitter.Enable = true;
                }

                Push(player);
            }
        }
        public override void Deactivate(HB_Player player)
        {
        }
        public override void Update(float dt, HB_Player player)
        {
        }

        public void Push(HB_Player pusher)
        {
            HB_Ball ball = HB_GameManager.Instance.Ball;

            // Only a loose ball is pushed; a carried one stays with its carrier.
            if (!ball.IsCarried && Vector3.Distance(ball.WorldPosition, pusher.WorldPosition) < HB_Rules.Instance.SMASH_BALL_RADIUS)
            {
                NormalizedVector = ball.WorldPosition - pusher.WorldPosition;
                NormalizedVector.Y = 0;
                NormalizedVector.Normalize();

                // Launched like a pass (slight lob, PassStrength) so it is airborne for a moment;
                // HB_Ball clears the effect once the ball is grounded.
                if (!ball.GhostMode)
                    ball.ApplyImpulse(Vector3.Normalize(NormalizedVector + Vector3.UnitY * 0.1f) * HB_Rules.Instance.PassStrength, pusher);
                ball.LastEffect = BallEffectEnum.PUSH;
            }

            TargetsInRadius = new List<HB_Player>();
            pusher.GetPlayersInRadius(HB_Rules.Instance.SMASH_RADIUS, false, ref TargetsInRadius);

            foreach (HB_Player p in TargetsInRadius)
            {
                if (p.Dead || p.TeamAssociation == pusher.TeamAssociation)
                    continue;

                NormalizedVector = p.WorldPosition - pusher.WorldPosition;
                NormalizedVector.Y = 0;
                float distance = NormalizedVector.Length();
                NormalizedVector /= distance;

                // SceneObject keeps 90% of Force a frame, so at 60 fps a force F carries a player
                // about F / 6 units: this moves them out to about SMASH_RADIUS from the pusher.
                p.Force += NormalizedVector * 6.0f * (HB_Rules.Instance.SMASH_RADIUS - distance);
            }
        }
    }
}
