/*
 * A shared state for charging a shot or smash while the charge button is held. Activate picks a
 * charge animation from ball ownership and the current animation, plays the charge sound once and
 * turns on the charge particles. Update keeps the animation in step with the left stick and grows
 * SmashModifier up to a cap. Deactivate turns the particles off.
 */
using Belvavio.Engine.Graphics;

using Belvavio.Engine.Audio;
using Belvavio.Engine.Core;

namespace Belvavio.Hammerball
{
    public class HB_State_Charge_Up : HB_State
    {
        private static HB_State_Charge_Up instance;
        public static HB_State_Charge_Up Instance
        {
            //This is a singleton
            get
            {
                if (instance != null)
                {
                    return instance;
                }
                // Created on first access and shared by every player, so per-player data lives on
                // HB_Player, not here.
                return instance = new HB_State_Charge_Up();
            }
        }

        #region Initial Constructor
        public override void Activate(HB_Player player)
        {
            // The animation and sound start only when the smash cooldown is over and the state
            // machine's previous state is not this one.
            if (player.SmashCooldown <= 0 && player.FSM.PreviousState != HB_State_Charge_Up.Instance)
            {
                if (HB_GameManager.Instance.Ball.Owner == player)
                {
                    // Running tracks map to the moving charge loops and idle tracks to the
                    // standing ones. Any other track keeps its current animation.
                    if (player.GetTrack(player.MainTrack).Name == "run_ball")
                    {
                        player.ChangeAnimation("charge_to_shoot", TrackMode.LOOP);
                    }
                    else if (player.GetTrack(player.MainTrack).Name == "idle_ball")
                    {
                        player.ChangeAnimation("stand_charge_to_shoot", TrackMode.LOOP);
                    }
                }
                else
                {
                    if (player.GetTrack(player.MainTrack).Name == "run")
                    {
                        player.ChangeAnimation("charge_to_smash", TrackMode.LOOP);
                    }
                    else if (player.GetTrack(player.MainTrack).Name == "idle")
                    {
                        player.ChangeAnimation("stand_charge_to_smash", TrackMode.LOOP);
                    }
                }
                // This state never clears ChargeSound, so the sound does not play again while the
                // flag stays true.
                if (!player.ChargeSound)
                {
                    HB_AudioManager.Play("charge", player);

                    player.ChargeSound = true;
                }
            }

            //Reset all charging states here
            foreach (ParticleEmitter emitter in player.ChargeEmitters)
            {
                // Runs whatever the cooldown, so the particles show on every entry. Deactivate
                // only disables the emitters and leaves them attached.
                player.AttachChild(emitter);
                emitter.Enable = true;
            }
        }
        #endregion
        #region Destructor
        public override void Deactivate(HB_Player player)
        {
            foreach (ParticleEmitter emitter in player.ChargeEmitters)
                emitter.Enable = false;
        }
        #endregion
        public override void Update(float dt, HB_Player player)
        {
            // Only pad-driven players adjust the animation here. Other players just build up
            // SmashModifier.
            if (player.SceneController is HB_PlayerController)
            {
                Microsoft.Xna.Framework.Input.GamePadThumbSticks thumbSticks = (player.SceneController as HB_PlayerController).Gps.ThumbSticks;
                Microsoft.Xna.Framework.Vector2 leftStick = thumbSticks.Left;
                // Uses the same 0.25 threshold as the controller's movement test. A squared length
                // of exactly 0.25 matches neither branch and leaves the animation as it is.
                if (leftStick.LengthSquared() < 0.25f)
                {
                    // Checking the track name first avoids restarting the looping animation every
                    // frame.
                    if (HB_GameManager.Instance.Ball.Owner == player && player.GetTrack(player.MainTrack).Name != "stand_charge_to_shoot")
                    {
                        player.ChangeAnimation("stand_charge_to_shoot", TrackMode.LOOP);
                    }
                    else if (HB_GameManager.Instance.Ball.Owner != player && player.GetTrack(player.MainTrack).Name != "stand_charge_to_smash")
                    {
                        player.ChangeAnimation("stand_charge_to_smash", TrackMode.LOOP);
                    }
                }
                else if ((player.SceneController as HB_PlayerController).Gps.ThumbSticks.Left.LengthSquared() > 0.25f)
                {

                    if (HB_GameManager.Instance.Ball.Owner == player && player.GetTrack(player.MainTrack).Name != "charge_to_shoot")
                    {
                        player.ChangeAnimation("charge_to_shoot", TrackMode.LOOP);
                    }
                    else if (HB_GameManager.Instance.Ball.Owner != player && player.GetTrack(player.MainTrack).Name != "charge_to_smash")
                    {
                        player.ChangeAnimation("charge_to_smash", TrackMode.LOOP);
                    }
                    // Turns toward player.Direction, the target point the controller sets from the
                    // stick.
                    player.FaceLocation(player.Direction);
                }
            }
            // Grows by frame time, so starting from zero it reaches the 1.60 cap after 1.6 seconds
            // of charging.
            player.SmashModifier += dt;
            if (player.SmashModifier > 1.60f)
            {
                player.SmashModifier = 1.60f;
            }
        }
    }
}
