/*
 * Player state for death and respawn. Activate drops a carried ball, starts the held death
 * animation, sound, rumble and blood emitters, and hides the bandana. Update then waits out
 * DeathCooldown, moves the player to a spawn point with a looping run, and clears Dead once the
 * player's Z passes -14. Deactivate puts the bandana back on the neck bone. The state is one
 * shared instance, so its BloodPuddle flag is shared by every player in this state.
 */
using Microsoft.Xna.Framework;

namespace Belvavio.Hammerball
{
    /// <summary>
    /// State where a player is dead and cannot move for a short period of time.
    /// </summary>
    public class HB_State_Dead : HB_State
    {
        // Singleton
        private static HB_State_Dead instance;

        /// <summary>
        /// Allows only one blood decal per death; it is cleared when the player is sent to spawn.
        /// </summary>
        private bool BloodPuddle;

        public static HB_State_Dead Instance
        {
            get
            {
                if (instance != null)
                    return instance;

                return instance = new HB_State_Dead();
            }
        }

        #region HB_State Overrides

        public override void Activate(HB_Player player)
        {
            // Temporarily drop the ball if we had it.
            if (HB_GameManager.Instance.Ball.Owner == player && HB_GameManager.Instance.Ball.IsCarried)
            {
                HB_GameManager.Instance.Ball.Drop(true);
                // After the drop, ownership passes to the ball itself.
                HB_GameManager.Instance.Ball.Owner = HB_GameManager.Instance.Ball;
            }

            // Play the death animation
            player.ChangeAnimation("death", Engine.Graphics.TrackMode.HOLD);
            HB_AudioManager.Play("death", player);
            player.Dead = true;

            // Update counts this down in seconds.
            player.DeathCooldown = player.DEATH_TIMER;
            
            // Only players with an HB_PlayerController get rumble; any other controller is
            // skipped.
            if (player.SceneController is HB_PlayerController)
            {
                ((HB_PlayerController)player.SceneController).ActivateVibration(1f, 1f, 0.99f);
            }

            // Emitting
            foreach (Engine.Graphics.ParticleEmitter emitter in player.DeathEmitters)
            {
                emitter.Enable = true;
            }

            foreach (Engine.Graphics.ParticleEmitter emitter in player.BloodEmitters)
            {
                emitter.Enable = true;
            }

            foreach (Engine.Graphics.ParticleEmitter emitter in player.BloodEmitters2)
            {
                emitter.Enable = true;
            }

            // Death - Hide the Bandana
            player.Bandana.Hide();

            // Reset HeavyShake effects
            player.SmashModifier = 1f;
        }

        public override void Deactivate(HB_Player player)
        {
            //Add Bandana back
            player.Bandana.Show();
            // The bandana hidden at death is attached again, 0.1 units along negative Z from the
            // neck bone.
            player.AttachObjectToBone(player.Bandana, "neck", Vector3.UnitZ * -0.1f, Quaternion.Identity);
            player.RevivalBlink = 0;               
        }

        public override void Update(float dt, HB_Player player)
        {
            // Three phases are checked in priority order: the cooldown, then the move to spawn if
            // the player is not yet running, then the walk until Z passes -14.
            if (player.DeathCooldown > 0)
            {
                Blink(dt, player);
                player.DeathCooldown -= dt;
            }
                //Else if the player is not running yet, move him to the spawn point
            else if(!(player.GetTrack(player.MainTrack).Name == "run" || player.GetTrack(player.MainTrack).Name == "run_ball"))
            {
                BloodPuddle = false;
                // MoveToSpawn starts the run animation, so on the next frame control falls through
                // to the later branches.
                this.MoveToSpawn(player);
            }
            else if (player.Position.Z > -14)
            {
                // Starting from spawn Z -22, the player stays Dead until crossing Z -14, an 8 unit
                // walk.
                player.Dead = false;
            }
            else
            {
                player.FaceLocation(player.Direction);
            }
        }
        
        private void Blink(float dt, HB_Player player)
        {
            // Waits until the death animation has finished on track 0 or track 1, or sits on track
            // 1 while track 0 is fully blended.
            if ((player.GetTrack(0).Name == "death" && player.GetTrack(0).Done) ||
                (player.GetTrack(1).Name == "death" && player.GetTrack(1).Done) ||
                (player.GetTrack(1).Name == "death" && player.GetTrack(0).BlendFactor == 1f))
            {
                if (!BloodPuddle)
                {
                    float scale = 1f;
                    player.bloodHitEffect.CreateDecal(player.WorldPosition + Vector3.UnitY * 0.2f, Quaternion.Identity, scale);
                    BloodPuddle = true;
                }

                player.RevivalBlink += dt;
                // Blink time beyond the threshold sinks the player 0.5 units per second, so 1 s
                // past it lowers Y by 0.5. In 2v2 the threshold is 2 s instead of 3.
                float threshold = 3f;
                if (HB_Rules.Instance.TeamSize == 0) threshold = 2f;
                if (player.RevivalBlink > threshold)
                {
                    player.Position.Y -= dt * 0.5f;
                }
            }
        }

        private void MoveToSpawn(HB_Player player)
        {
            //Start him just outside his side of the arena
            player.Position = new Vector3(-7.5f, 0, -22);
            // The run loop plays and the player faces along negative X.
            player.Direction = new Vector3(-3.5f, 0, 0);
            player.FaceLocation(player.Direction);
            player.ChangeAnimation("run", Engine.Graphics.TrackMode.LOOP);
        }
        #endregion
    }
}
