// Pull (X): draws the ball and nearby opponents toward the puller, tearing the ball from an
// opponent who carries it.
using System;
using System.Collections.Generic;
using Belvavio.Engine.Graphics;
using Microsoft.Xna.Framework;

namespace Belvavio.Hammerball
{
    /// <summary>
    /// Shared by all players like HB_State_Smash; the mirror of HB_State_Push, with the same reach.
    /// </summary>
    public class HB_State_Pull : HB_State
    {
        private static HB_State_Pull instance;
        public static HB_State_Pull Instance
        {
            get
            {
                if (instance == null)
                {
                    return instance = new HB_State_Pull();
                }
                else
                    return instance;
            }
        }

        private List<HB_Player> TargetsInRadius = null;

        Vector3 NormalizedVector = Vector3.Zero;

        /// <summary>
        /// Does nothing while the cooldown (PULL_TIMER, 3 s) runs.
        /// </summary>
        public override void Activate(HB_Player player)
        {
            if (player.PullCooldown <= 0.0f)
            {
                player.PullCooldown = player.PULL_TIMER;

                // One-shot effect: the emitters stop themselves.
                foreach (ParticleEmitter emitter in player.PullEmitters)
                {
                    emitter.Enable = true;
                }

                Pull(player);
            }
        }
        public override void Deactivate(HB_Player player)
        {
        }
        public override void Update(float dt, HB_Player player)
        {
        }

        public void Pull(HB_Player puller)
        {
            HB_Ball ball = HB_GameManager.Instance.Ball;

            if (Vector3.Distance(ball.WorldPosition, puller.WorldPosition) < HB_Rules.Instance.SMASH_BALL_RADIUS)
            {
                // An opponent's ball is torn loose; a team-mate keeps theirs.
                if (ball.IsCarried && ((HB_Player)ball.Owner).TeamAssociation != puller.TeamAssociation)
                    ball.Drop(true);

                NormalizedVector = puller.WorldPosition - ball.WorldPosition;
                NormalizedVector.Y = 0;
                float distance = NormalizedVector.Length();

                // A ball straight above the puller has no direction to be pulled in.
                if (!ball.IsCarried && distance > 0)
                {
                    NormalizedVector /= distance;

                    // A lob that lands at the puller's feet: with the ball's gravity of 12 and a
                    // vertical speed half the horizontal speed v, the flight covers v * v / 12.
                    float speed = (float)Math.Sqrt(12.0f * distance);
                    ball.Velocity = Vector3.Zero;
                    if (!ball.GhostMode)
                        ball.ApplyImpulse((NormalizedVector + Vector3.UnitY * 0.5f) * speed * ball.Mass, puller);
                    ball.LastEffect = BallEffectEnum.PULL;
                }
            }

            TargetsInRadius = new List<HB_Player>();
            puller.GetPlayersInRadius(HB_Rules.Instance.SMASH_RADIUS, false, ref TargetsInRadius);

            foreach (HB_Player p in TargetsInRadius)
            {
                if (p.Dead || p.TeamAssociation == puller.TeamAssociation)
                    continue;

                NormalizedVector = puller.WorldPosition - p.WorldPosition;
                NormalizedVector.Y = 0;
                float distance = NormalizedVector.Length();

                // Players already within BAD_SMASH_RADIUS are close enough and stay put.
                if (distance <= HB_Rules.Instance.BAD_SMASH_RADIUS)
                    continue;
                NormalizedVector /= distance;

                // SceneObject keeps 90% of Force a frame, so at 60 fps a force F carries a player
                // about F / 6 units: this brings them in to about BAD_SMASH_RADIUS.
                p.Force += NormalizedVector * 6.0f * (distance - HB_Rules.Instance.BAD_SMASH_RADIUS);
            }
        }
    }
}
