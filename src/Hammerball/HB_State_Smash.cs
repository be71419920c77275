/*
 * Implements the smash action as a single shared player state. Activate checks the smasher's
 * cooldown and that they are not the ball owner, plays the effects, then calls Smash. Smash first
 * shoots a nearby free ball, tagging it as a shot, charged shot or alley-oop, then hits every
 * living player from GetPlayersInRadius that lies in front of the smasher. A first hit marks a
 * target as smashed and damages it, a second hit kills it, and a charged smash kills at once
 * through PerfectSmash. The smasher's SmashModifier is the charge value these steps read and reset
 * to 1.
 */
using System;
using System.Collections.Generic;
using Belvavio.Engine.Graphics;
using Microsoft.Xna.Framework;

namespace Belvavio.Hammerball
{
    public class HB_State_Smash : HB_State
    {
        /// <summary>
        /// Created lazily on first access and shared by all players, so the fields below hold
        /// per-call scratch values, not per-player state.
        /// </summary>
        private static HB_State_Smash instance;
        public static HB_State_Smash Instance
        {
            get
            {
                if (instance == null)
                {
                    return instance = new HB_State_Smash();
                }
                else
                    return instance;
            }
        }

        private List<HB_Player> TargetsInRadius = null;

        Vector3 SmashImpulse = Vector3.Zero;
        Vector3 PlayerDirection = Vector3.Zero;
        Vector3 NormalizedVector = Vector3.Zero;
        private Vector3 DirectionToTarget = Vector3.Zero;
        private float Angle = 0.0f;

        public override void Activate(HB_Player player)
        {
            // Both checks must pass; otherwise the call does nothing, not even a cooldown reset.
            if (player.SmashCooldown <= 0.0f)
            {
                if (player != HB_GameManager.Instance.Ball.Owner) // Can't smash the ball carrier
                {
                    player.ChangeAnimation("smash", Belvavio.Engine.Graphics.TrackMode.HOLD);
                    HB_AudioManager.Play("smash", player);
                    if (player.ChargeSound)
                        player.ChargeSound = false;
                   
                    Smash(player);

                    // AI smashers get three times the human cooldown.
                    player.SmashCooldown = 0.5f;
                    if (player.controllerType == ControllerType.AI)
                        player.SmashCooldown = 1.5f;

                    if (player.SceneController is HB_PlayerController)
                        (player.SceneController as HB_PlayerController).ActivateVibration(1.0f, 1.0f, 0.9f);
                }
            }
        }
        public override void Deactivate(HB_Player player)
        {
            // Leaving the state discards any built-up charge.
            player.SmashModifier = 1.0f;
        }
        public override void Update(float dt, HB_Player player)
        {
        }

        public void Smash(HB_Player smasher)
        {

            if (Vector3.Distance(HB_GameManager.Instance.Ball.WorldPosition, smasher.WorldPosition) < HB_Rules.Instance.SMASH_BALL_RADIUS)
            {
                
                if (!HB_GameManager.Instance.Ball.Carried())
                {
                    // Base impulse of 400 (1000 × 0.40) along the smasher's Backward vector.
                    SmashImpulse = (1000.0f * 0.40f) * smasher.WorldTransform.Backward;

                    // An alley-oop needs the last effect to be a pass from a teammate; a pass from
                    // the other team leaves LastEffect as it was.
                    if (HB_GameManager.Instance.Ball.LastEffect == BallEffectEnum.PASS)
                    {
                        if (smasher.TeamAssociation == HB_GameManager.Instance.Ball.LastOwner.TeamAssociation)
                        {
                            HB_GameManager.Instance.Ball.LastEffect = BallEffectEnum.ALLEYOOP;
                            HB_GameManager.Instance.Ball.AlleyOopTry = true;

                            // 1.59 is the charge level that every charged check in this file
                            // treats as full.
                            if (smasher.SmashModifier >= 1.59f)
                                HB_GameManager.Instance.Ball.LastEffect = BallEffectEnum.CHARGED_ALLEYOOP;
                        }
                    }
                    else
                    {
                        if (smasher.SmashModifier >= 1.59f)
                            HB_GameManager.Instance.Ball.LastEffect = BallEffectEnum.CHARGED_SHOT;
                        else
                            HB_GameManager.Instance.Ball.LastEffect = BallEffectEnum.SHOOT;
                    }

                    // Charge scales the impulse, clamped to [1, MaxSmashModifier]: a modifier of
                    // 1.3 with a larger maximum gives 400 × 1.3 = 520. In ghost mode the ball
                    // still gets its effect tag but no push.
                    if (!HB_GameManager.Instance.Ball.GhostMode)
                        HB_GameManager.Instance.Ball.ApplyImpulse(SmashImpulse * MathHelper.Clamp(smasher.SmashModifier, 1.0f, HB_Rules.Instance.MaxSmashModifier), smasher);

                    // Reset before the player loop, so a smash that shoots the ball never reaches
                    // the perfect-smash branch below.
                    smasher.SmashModifier = 1.0f;
                }
            }


            // A new list on each call, filled with the players within SMASH_RADIUS.
            TargetsInRadius = new List<HB_Player>();
            smasher.GetPlayersInRadius(HB_Rules.Instance.SMASH_RADIUS, false, ref TargetsInRadius);
            


            foreach (HB_Player p in TargetsInRadius)
            {
                float smashPower = 10.00f;



                PlayerDirection = smasher.LastKnownDirection;
                NormalizedVector = p.WorldPosition - smasher.WorldPosition;
                NormalizedVector.Normalize();

                // Dot product of the unit direction to the target with the smasher's last known
                // direction, compared with SMASH_ANGLE; a larger value means the target lies
                // closer to straight ahead.
                Angle = Vector3.Dot(NormalizedVector, PlayerDirection);

                if (Angle > HB_Rules.Instance.SMASH_ANGLE && !p.Dead)
                {
                    if (smasher.SmashModifier >= 1.59f)
                    {
                        PerfectSmash(smasher, p);


                              // Resetting the charge here means only the first qualifying target
                              // gets a perfect smash; later targets in the same smash take the
                              // normal branch.
                              smasher.SmashModifier = 1.0f;
                    }
                    else
                    {
                        // A target already marked by an earlier smash is killed by this one.
                        if (p.smashed == true)
                        {
                            HB_AudioManager.Play("fatality", p);
                            smasher.ChangeAnimation("smash2", TrackMode.HOLD);
                            // Pushes the smasher toward the victim with a force that grows with
                            // distance: at 3 units apart the added force is 30 along the
                            // direction.
                            smasher.Force += (NormalizedVector) * smashPower * Vector3.Distance(p.WorldPosition, smasher.WorldPosition);                           
                      

                            p.FaceObject(smasher);
                            p.Direction = p.WorldPosition - smasher.WorldPosition;
                            p.FSM.ChangeState(HB_State_Dead.Instance);

                            if (smasher.SceneController is HB_PlayerController)
                                (smasher.SceneController as HB_PlayerController).Kills++;
                            else
                                (smasher.SceneController as HB_AIController).Kills++;

                            if (HB_GameManager.Instance.Ball.Owner == p)
                            {
                                if (HB_GameManager.Instance.Ball.IsCarried)
                                    HB_GameManager.Instance.Ball.Drop(false);
                            }
                            
                            // Reports the hit with 0 damage, since the kill itself is the Dead
                            // state set above; clearing smashed restarts the two-hit count.
                            p.TookDamage(smasher, 0);
                            p.smashed = false;
                        }
                        else
                        {

                            foreach (ParticleEmitter pe in p.SmashedEmitters)
                            {
                                pe.Enable = true;

                            }

                            // First hit: mark the target, deal 2 damage and push it 7 (10 × 0.70)
                            // away from the smasher.
                            p.smashed = true;
                            p.TookDamage(smasher, 2);

                            p.Force += (NormalizedVector) * smashPower * 0.70f;                                   
                            p.ChangeAnimation("tackled_light", TrackMode.HOLD);
                            HB_AudioManager.Play("damage", p);
                        }
                    }
                }
    
                
            }
        }

        /// <summary>
        /// Kills the target outright through the fatality state, whether or not it was marked, with
        /// both players turned to face each other and the action camera on the victim; like the
        /// normal kill, it credits the smasher's controller and drops a carried ball.
        /// </summary>
        private void PerfectSmash(HB_Player smasher, HB_Player p)
        {
            HB_CameraManager.Instance.ActionCamera(p, false);

            smasher.FaceObject(p);
            p.FaceObject(smasher);
            p.FSM.ChangeState(HB_State_Fatality.Instance);
            p.TookDamage(smasher, 0);

            smasher.ChangeAnimation("fatality", TrackMode.HOLD);




            if (smasher.SceneController is HB_PlayerController)
                (smasher.SceneController as HB_PlayerController).Kills++;
            else
                (smasher.SceneController as HB_AIController).Kills++;


            if (HB_GameManager.Instance.Ball.Owner == p)
            {
                if (HB_GameManager.Instance.Ball.IsCarried)
                    HB_GameManager.Instance.Ball.Drop(false);
            }
        }
    }
}
