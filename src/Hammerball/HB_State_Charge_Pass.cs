/*
 * Handles a player charging a pass. On entry it picks a charging animation, plays the charge sound
 * when its flag is unset and enables the player's charge emitters; on exit it disables them. Each
 * frame it switches between standing and moving charge animations from the left thumbstick, and
 * builds PassModifier.Y up to at most 0.7. One shared instance serves every player, so per-player
 * state lives on HB_Player.
 */
using Belvavio.Engine.Graphics;
using Belvavio.Engine.Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Belvavio.Hammerball
{
    public class HB_State_Charge_Pass : HB_State
    {
        private static HB_State_Charge_Pass instance;

        public static HB_State_Charge_Pass Instance
        {
            get
            {
                if (instance == null)
                {
                    return instance = new HB_State_Charge_Pass();
                }
                else
                {
                    return instance;
                }
            }
        }
        public override void Activate(HB_Player player)
        {
            // Only the ball owner gets the animation, sound and emitters. The animation changes
            // only from "run_ball" or "idle_ball"; otherwise the current one keeps playing.
            if (HB_GameManager.Instance.Ball.Owner == player)
            {
                if (player.GetTrack(player.MainTrack).Name == "run_ball")
                {
                    player.ChangeAnimation("charge_to_shoot", TrackMode.LOOP);
                }
                else if (player.GetTrack(player.MainTrack).Name == "idle_ball")
                {
                    player.ChangeAnimation("stand_charge_to_shoot", TrackMode.LOOP);
                }

                // The cue plays only while ChargeSound is false, and setting the flag stops it
                // from restarting when the state is entered again.
                if (!player.ChargeSound)
                {
                    HB_AudioManager.Play("charge", player);
                    player.ChargeSound = true;
                }

                foreach (ParticleEmitter p in player.ChargeEmitters)
                {
                    player.AttachChild(p);
                    p.Enable = true;
                }
            }
        }

        public override void Deactivate(HB_Player player)
        {
            // The emitters are disabled but stay attached to the player.
            foreach (ParticleEmitter p in player.ChargeEmitters)
            {
                p.Enable = false;
            }
        }

        public override void Update(float dt, HB_Player player)
        {
            if (player.SceneController is HB_PlayerController) //Here is a case where it is useful to cast as the derived class
            {
                GamePadThumbSticks thumbSticks = (player.SceneController as HB_PlayerController).Gps.ThumbSticks;
                Vector2 leftThumbStick = thumbSticks.Left;

                // A squared length below 0.25 means a stick deflection below 0.5. Exactly 0.25
                // matches neither branch, so nothing changes that frame.
                if (leftThumbStick.LengthSquared() < 0.25f)
                {
                    if (HB_GameManager.Instance.Ball.Owner == player && player.GetTrack(player.MainTrack).Name != "stand_charge_to_shoot")
                    {
                        player.ChangeAnimation("stand_charge_to_shoot", TrackMode.LOOP);
                    }
                }
                else
                {
                    if ((player.SceneController as HB_PlayerController).Gps.ThumbSticks.Left.LengthSquared() > 0.25f)
                    {
                        if (HB_GameManager.Instance.Ball.Owner == player && player.GetTrack(player.MainTrack).Name != "charge_to_shoot")
                        {
                            player.ChangeAnimation("charge_to_shoot", TrackMode.LOOP);
                        }
                        player.FaceLocation(player.Direction);
                    }
                }
            }

            // Runs for every player in this state, with or without the ball or a pad. Starting
            // from 0, the cap is reached after 0.7 s.
            player.PassModifier.Y += dt;
            if (player.PassModifier.Y > 0.7f)
            {
                player.PassModifier.Y = 0.7f;
            }
        }
    }
}
