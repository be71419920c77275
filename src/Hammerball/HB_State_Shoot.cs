/*
 * A shoot state shared by all players. On activation, if the smash cooldown has run out, it resets
 * the cooldown, fires the ball, plays a shoot animation and rumbles a human player's pad. Shoot
 * drops the ball, moves it next to the shooter and applies an impulse scaled by the player's
 * charge. It then sets the ball's effect and sound from the charge level and from whether the last
 * effect was a pass.
 */
using System;
using Belvavio.Engine.Graphics;
using Microsoft.Xna.Framework;

namespace Belvavio.Hammerball
{
    public class HB_State_Shoot : HB_State
    {
        private static HB_State_Shoot instance;
        /// <summary>
        /// These scratch values live on the single shared instance and are overwritten by every
        /// Shoot call.
        /// </summary>
        private Vector3 PlayerDirection = Vector3.Zero;
        private Vector3 ShootImpulse = Vector3.Zero;
        private float Disturbance = 0.0f; // (kick movement of the player)
        public static HB_State_Shoot Instance
        {
            get
            {
                if (instance != null) return instance;
                return instance = new HB_State_Shoot();
            }
        }

        public override void Activate(HB_Player player)
        {
            if (player.SmashCooldown <= 0.0f)
            {
                // The cooldown is 0.5 for human-controlled players and 1.5 for AI.
                player.SmashCooldown = 0.5f;
                if (player.controllerType == ControllerType.AI)
                    player.SmashCooldown = 1.5f;
                Shoot(player);
                if (player.GetTrack(player.MainTrack).Name == "run" || player.GetTrack(player.MainTrack).Name == "run_ball" ||
                    player.GetTrack(player.MainTrack).Name == "charge_to_shoot")
                    player.ChangeAnimation("run_shoot", TrackMode.HOLD);
                else
                    player.ChangeAnimation("stand_shoot", TrackMode.HOLD);
                if (player.ChargeSound)
                    player.ChargeSound = false;
                if (player.SceneController is HB_PlayerController)
                    (player.SceneController as HB_PlayerController).ActivateVibration(1f, 1f, 0.85f);
            }
        }

        public override void Deactivate(HB_Player player)
        {
        }

        public override void Update(float dt, HB_Player player)
        {

        }

        public void Shoot(HB_Player shooter)
        {
            Vector3 shootingPosition = shooter.WorldPosition;
            HB_GameManager.Instance.Ball.Drop(false);
            // The ball is placed one unit along the shooter's Backward vector and one unit up.
            HB_GameManager.Instance.Ball.Position = shootingPosition + shooter.WorldTransform.Backward + Vector3.UnitY;
            if (shooter.controllerType == ControllerType.AI)
                PlayerDirection = shooter.LastKnownDirection;
            else
                PlayerDirection = shooter.WorldTransform.Backward;
            Disturbance = 0.0f;
            if (shooter.controllerType == ControllerType.AI)
            {
                // AI aim is nudged on X and Z by a random amount in hundredths. For example, a
                // draw of 15 adds 0.15 to both before normalising.
                Disturbance = shooter.ActionRandomizer.Next(HB_Rules.Instance.MinDisturbance, HB_Rules.Instance.MaxDisturbance);
                Disturbance *= 0.01f;
            }
            PlayerDirection = Vector3.Normalize(new Vector3(PlayerDirection.X + Disturbance, PlayerDirection.Y, PlayerDirection.Z + Disturbance));

            // Strength runs from 70% of ShootStrength at a SmashModifier of 1.0 to 100% at 1.8, so
            // 1.4 gives 85%. Lerp does not clamp, so a modifier above 1.8 exceeds full strength.
            float strength = MathHelper.Lerp(HB_Rules.Instance.ShootStrength * 0.7f, HB_Rules.Instance.ShootStrength, (shooter.SmashModifier - 1.0f) / 0.8f);

            // A fixed Y of 0.1 before renormalising gives a slight lift: (1, 0, 0) becomes about
            // (0.995, 0.0995, 0).
            PlayerDirection.Y = 0.1f;
            ShootImpulse = Vector3.Normalize(PlayerDirection);

            ShootImpulse *= strength;
            
            if (shooter.controllerType == ControllerType.AI)
                ShootImpulse *= 0.75f;

            HB_GameManager.Instance.Ball.ApplyImpulse(ShootImpulse, shooter);

            // A shot within 0.1 of MaxSmashModifier counts as charged. Either kind becomes an
            // alley-oop variant if the ball's last effect was a pass.
            if (shooter.SmashModifier >= HB_Rules.Instance.MaxSmashModifier - 0.1f)
            {
                if (HB_GameManager.Instance.Ball.LastEffect == BallEffectEnum.PASS)
                    HB_GameManager.Instance.Ball.LastEffect = BallEffectEnum.CHARGED_ALLEYOOP;
                else
                    HB_GameManager.Instance.Ball.LastEffect = BallEffectEnum.CHARGED_SHOT;
                HB_AudioManager.Play("charged_shot", shooter);
            }
            else
            {
                if (HB_GameManager.Instance.Ball.LastEffect == BallEffectEnum.PASS)
                    HB_GameManager.Instance.Ball.LastEffect = BallEffectEnum.ALLEYOOP;
                else
                    HB_GameManager.Instance.Ball.LastEffect = BallEffectEnum.SHOOT;
                HB_AudioManager.Play("shot", shooter);
            }

            // Resets the charge so the next shot starts at the lowest strength.
            shooter.SmashModifier = 1.0f;
        }
    }
}
