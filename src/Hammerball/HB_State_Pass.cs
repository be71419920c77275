/*
 * Handles a player's pass. Activate acts only when the player carries the ball: it launches the
 * ball through Pass, picks a running or standing pass animation and plays the pass sound. Pass
 * places the ball near the passer, aims along the facing or, for AI, the last known direction, and
 * snaps the aim to a suitable teammate. It adds random error for AI and applies an impulse whose
 * power and lift come from PassModifier.Y. Update does nothing, and Deactivate resets
 * PassModifier.
 */
#region Using directives

using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Belvavio.Engine.Physics;
using Belvavio.Engine.Core;
using Belvavio.Engine.Graphics;

#endregion

//Class used to make pass

namespace Belvavio.Hammerball
{
	public class HB_State_Pass : HB_State
	{
		private static HB_State_Pass instance;
		public static HB_State_Pass Instance
		{
			get
			{
				if (instance != null)
				{
					return instance;
				}

				return instance = new HB_State_Pass();
			}
		}

		// Happens when the player enters the Pass state
		public override void Activate(HB_Player player)
		{
			if (HB_GameManager.Instance.Ball.Owner == player && HB_GameManager.Instance.Ball.IsCarried)
			{
				Pass(player);
				// Running tracks, including charge_to_shoot, get the running pass; any other track
				// gets the standing pass.
				if (player.GetTrack(player.MainTrack).Name == "run" || player.GetTrack(player.MainTrack).Name == "run_ball" ||
					player.GetTrack(player.MainTrack).Name == "charge_to_shoot")
				{
					player.ChangeAnimation("run_pass", TrackMode.HOLD);
				}
				else
				{
					player.ChangeAnimation("stand_pass", TrackMode.HOLD);
				}

				if (player.ChargeSound == true)
				{
					player.ChargeSound = false;
				}

				HB_AudioManager.Play("pass", player);
			}
		}

		// Happens when the player leaves the Pass state
		public override void Deactivate(HB_Player player)
		{
			// Resets the modifier to a lift of 0.1, the same value Pass leaves behind.
			player.PassModifier = Vector2.Zero;
			player.PassModifier.Y = 0.1f;
		}

		// Happens each frame that the player remains in Pass state
		public override void Update(float dt, HB_Player player)
		{
		}

		#region Methods

		/// <summary>
		/// These working values are fields of the one shared instance and are rewritten on each
		/// call to Pass.
		/// </summary>
		Vector3 PlayerDirection = Vector3.Zero;

		Vector3 NormalizedTeammateDirection = Vector3.Zero;

		float Angle = 0;

		float Distance = 0;

		Vector3 Impulse = Vector3.Zero;

		float Disturbance = 0;

		public void Pass(HB_Player passer)
		{
			Vector3 passerPos = passer.WorldPosition;

			HB_GameManager.Instance.Ball.Drop(false);

			// The ball starts at the passer's position plus its Backward vector and one unit up.
			HB_GameManager.Instance.Ball.Position = passerPos + passer.WorldTransform.Backward + Vector3.UnitY * 1;

			if (passer.controllerType == ControllerType.AI)
			{
				PlayerDirection = passer.LastKnownDirection;
			}
			else
			{
				PlayerDirection = passer.WorldTransform.Backward;
			}

			PlayerDirection = Vector3.Normalize(PlayerDirection);

			Disturbance = 0;

			// AI error is a random integer between MinDisturbance and MaxDisturbance scaled by
			// 0.01; a draw of 15 adds 0.15 to both X and Z of the aim before it is renormalised.
			if (passer.controllerType == ControllerType.AI)
			{
				Disturbance = passer.ActionRandomizer.Next(HB_Rules.Instance.MinDisturbance, HB_Rules.Instance.MaxDisturbance);
				Disturbance *= 0.01f;
			}

			foreach (HB_Player teammate in passer.TeamMates)
			{
				NormalizedTeammateDirection = teammate.WorldPosition - passer.WorldPosition;
				NormalizedTeammateDirection.Normalize();

				// Angle is a cosine, so a larger value means the teammate is more directly ahead.
				// The first teammate in list order within PASS_DISTANCE_MAX and above
				// PASS_ANGLE_MAX takes the aim, not necessarily the nearest one.
				Angle = Vector3.Dot(NormalizedTeammateDirection, Vector3.Normalize(PlayerDirection));
				Distance = Vector3.Distance(passer.WorldPosition, teammate.WorldPosition);

				if (Distance < passer.PASS_DISTANCE_MAX && Angle > passer.PASS_ANGLE_MAX)
				{
					PlayerDirection = NormalizedTeammateDirection;
					break;
				}
			}

			PlayerDirection = Vector3.Normalize(new Vector3(PlayerDirection.X + Disturbance, PlayerDirection.Y, PlayerDirection.Z + Disturbance));

			// Lerp is not clamped: a Y of 0.2 gives t = 1 and full PassStrength, 0.7 gives t = 0
			// and 70 percent, and the reset value 0.1 gives t = 1.2 and 1.06 times PassStrength.
			float powerBonus = MathHelper.Lerp(HB_Rules.Instance.PassStrength * 0.7f, HB_Rules.Instance.PassStrength,
				1 - (passer.PassModifier.Y - 0.2f) / 0.5f);

			// A higher PassModifier.Y lifts the pass more steeply while lowering its power; AI
			// passes are further cut to 75 percent.
			Impulse = PlayerDirection + (Vector3.UnitY * passer.PassModifier.Y);
			Impulse.Normalize();
			Impulse *= powerBonus;

			if (passer.controllerType == ControllerType.AI)
			{
				Impulse *= 0.75f;
			}

			HB_GameManager.Instance.Ball.PassTime = 0;
			HB_GameManager.Instance.Ball.ApplyImpulse(Impulse, passer);
			HB_GameManager.Instance.Ball.LastEffect = BallEffectEnum.PASS;
			passer.PassModifier.Y = 0.1f;
		}

		#endregion
	}
}
