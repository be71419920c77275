/*
 * Runs a player's death sequence. Activate drops any carried ball, starts the held death animation
 * and marks the player dead with a cooldown. Update counts the cooldown down while leaving a blood
 * decal and sinking the body, then moves the player to a fixed spawn point running and clears Dead
 * once they pass a Z threshold. Deactivate restores the bandana that was hidden on death. One
 * instance serves every player, so SplatSound and BloodPuddle are shared among them.
 */
#region Using directives

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Belvavio.Engine.Core;
using Belvavio.Engine.Graphics;
using Belvavio.Engine.Physics;

#endregion

// Class for executing fatality 

namespace Belvavio.Hammerball
{
	public class HB_State_Fatality : HB_State
	{
		private bool SplatSound;
		private static HB_State_Fatality instance;

		public static HB_State_Fatality Instance
		{
			get
			{
				if (instance != null)
				{
					return instance;
				}

				return instance = new HB_State_Fatality();
			}
		}

		public override void Activate(HB_Player player)
		{
			// Logic for if player is carrying the ball when getting killed
			if (HB_GameManager.Instance.Ball.Owner == player && HB_GameManager.Instance.Ball.IsCarried)
			{
				HB_GameManager.Instance.Ball.Drop(true);
				// The ball becomes its own owner, so no player owns it after the drop.
				HB_GameManager.Instance.Ball.Owner = HB_GameManager.Instance.Ball;
			}

			player.ChangeAnimation("fatality_death", TrackMode.HOLD);

			HB_AudioManager.Play("death", player);

			// Make player play death animation and set the player as dead
			player.Dead = true;
			player.DeathCooldown = player.DEATH_TIMER;

			if (player.SceneController is HB_PlayerController)
			{
				(player.SceneController as HB_PlayerController).ActivateVibration(1, 1, 0.95f);
			}

			player.Bandana.Hide();
			player.SmashModifier = 1;
		}

		public override void Deactivate(HB_Player player)
		{
			player.Bandana.Show();
			// Reattaches the bandana 0.1 units along negative Z from the neck bone.
			player.AttachObjectToBone(player.Bandana, "neck", Vector3.UnitZ * -0.1f, Quaternion.Identity);
			player.RevivalBlink = 0;
		}

		private void Blink(float dt, HB_Player player)
		{
			// Acts only once the death animation has finished. The decal is made once per death,
			// guarded by BloodPuddle. After reviveTime (3 seconds, or 2 when TeamSize is 0) the
			// body sinks at 0.5 units per second.
			if (player.GetTrack(player.MainTrack).Name == "fatality_death" && player.GetTrack(player.MainTrack).Done == true)
			{
				if (BloodPuddle == false)
				{
					float bloodSize = 1.0f;

					player.bloodHitEffect.CreateDecal(player.WorldPosition + Vector3.UnitY * 0.2f, Quaternion.Identity, bloodSize);
					BloodPuddle = true;
				}

				player.RevivalBlink += dt;

				float reviveTime = 3.0f;

				if (HB_Rules.Instance.TeamSize == 0)
				{
					reviveTime = 2.0f;
				}

				if (player.RevivalBlink > reviveTime)
				{
					player.Position.Y -= dt * 0.5f;
				}
			}
		}

		bool BloodPuddle = false;

		private void MoveToSpawn(HB_Player player)
		{
			player.Position = new Vector3(-7.5f, 0, -22);
			player.Direction = new Vector3(-3.5f, 0, 0);
			player.FaceLocation(player.Direction);
			player.ChangeAnimation("run", TrackMode.LOOP);
		}

		// Happens each frame that the player remains in Fatality state
		public override void Update(float dt, HB_Player player)
		{
			// While the cooldown runs, the body lies and blinks. On the first frame after it ends,
			// the player is moved to spawn and the run track starts, so later frames take the last
			// branch until Z passes -14, which is 8 units beyond the spawn Z of -22.
			if (player.DeathCooldown > 0)
			{
				Blink(dt, player);
				player.DeathCooldown -= dt;
			}
			else if (player.GetTrack(player.MainTrack).Name != "run" &&
				player.GetTrack(player.MainTrack).Name != "run_ball")
			{
				BloodPuddle = false;
				MoveToSpawn(player);
				SplatSound = false;
			}
			else
			{
				if (player.Position.Z > -14)
				{
					player.Dead = false;
				}
				else
				{
					player.FaceLocation(player.Direction);
				}
			}

			// Fires once per death at keyframe 20 of the current track, playing the splat sound
			// and enabling the second set of blood emitters; SplatSound is cleared only in the
			// respawn branch.
			if (player.GetTrack(player.MainTrack).KeyFrame == 20 && SplatSound == false)
			{
				HB_AudioManager.Play("fatality", player);

				SplatSound = true;

				foreach (ParticleEmitter particle in player.BloodEmitters2)
				{
					particle.Enable = true;
				}
			}
		}
	}
}
