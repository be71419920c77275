// Tackle (A without the ball): knocks down opponents in front of the tackler and strips the ball
// from a tackled carrier.
using System.Collections.Generic;
using Belvavio.Engine.Graphics;
using Microsoft.Xna.Framework;

namespace Belvavio.Hammerball
{
    /// <summary>
    /// Shared by all players like HB_State_Smash; the scratch fields hold no per-player data
    /// between calls.
    /// </summary>
    public class HB_State_Tackle : HB_State
    {
        private static HB_State_Tackle instance;
        public static HB_State_Tackle Instance
        {
            get
            {
                if (instance == null)
                {
                    return instance = new HB_State_Tackle();
                }
                else
                    return instance;
            }
        }

        private List<HB_Player> TargetsInRadius = null;

        Vector3 NormalizedVector = Vector3.Zero;
        private float Angle = 0.0f;

        /// <summary>
        /// A held A re-enters this state every frame, so everything happens only when the cooldown
        /// has run out, and the cooldown is set at once. A carrier never tackles.
        /// </summary>
        public override void Activate(HB_Player player)
        {
            if (player.TackleCooldown <= 0.0f)
            {
                if (!(HB_GameManager.Instance.Ball.Owner == player && HB_GameManager.Instance.Ball.IsCarried))
                {
                    player.TackleCooldown = player.TACKLE_TIMER;

                    player.ChangeAnimation("tackle", TrackMode.HOLD);

                    // One-shot effect: the emitters stop themselves, as the smashed and death
                    // emitters do.
                    foreach (ParticleEmitter emitter in player.TackleEmitters)
                    {
                        emitter.Enable = true;
                    }

                    Tackle(player);
                }
            }
        }
        public override void Deactivate(HB_Player player)
        {
        }
        public override void Update(float dt, HB_Player player)
        {
        }

        public void Tackle(HB_Player tackler)
        {
            TargetsInRadius = new List<HB_Player>();
            tackler.GetPlayersInRadius(HB_Rules.Instance.TACKLE_RADIUS, false, ref TargetsInRadius);

            foreach (HB_Player p in TargetsInRadius)
            {
                // Unlike a smash, a tackle never hits a team-mate.
                if (p.Dead || p.TeamAssociation == tackler.TeamAssociation)
                    continue;

                NormalizedVector = p.WorldPosition - tackler.WorldPosition;
                float distance = NormalizedVector.Length();
                NormalizedVector.Normalize();

                // Same cone test as the smash, with the narrower TACKLE_ANGLE (0.75 is about 41
                // degrees either side of the facing).
                Angle = Vector3.Dot(NormalizedVector, tackler.LastKnownDirection);

                if (Angle > HB_Rules.Instance.TACKLE_ANGLE)
                {
                    // A tackled carrier loses the ball, with the forced-drop sound and sparks.
                    if (HB_GameManager.Instance.Ball.Owner == p && HB_GameManager.Instance.Ball.IsCarried)
                        HB_GameManager.Instance.Ball.Drop(true);

                    p.FaceObject(tackler);
                    p.Force += NormalizedVector * 10.0f;
                    p.FSM.ChangeState(HB_State_Tackled.Instance);
                }
                else if (distance < HB_Rules.Instance.BAD_TACKLE_RADIUS)
                {
                    // A bad tackle: an opponent touched outside the cone is only knocked, like a
                    // first smash hit, and keeps the ball.
                    p.Force += NormalizedVector * 7.0f;
                    p.ChangeAnimation("tackled_light", TrackMode.HOLD);
                    HB_AudioManager.Play("damage", p);
                }
            }
        }
    }
}
