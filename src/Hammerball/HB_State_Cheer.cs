using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Belvavio.Engine.Core;
using Belvavio.Engine.Gui;
using Belvavio.Engine.Graphics;

namespace Belvavio.Hammerball
{
	public class HB_State_Cheer : HB_State
	{
		#region Global
		private static HB_State_Cheer instance = null;
		public static HB_State_Cheer Instance { get { if (instance == null) instance = new HB_State_Cheer(); return instance; } }
		#endregion

		#region State overrides
		/// <summary>
		/// Activates the given player into the cheer state
		/// </summary>
		public override void Activate(HB_Player player)
		{
			// A player past the opposing goal's X is on the wrong side, so direction is zeroed and
			// the player faces that zero vector before cheering.
			if (player.TeamAssociation == TeamEnum.BLUE && player.WorldPosition.X > HB_GameManager.Instance.RedGoal.WorldPosition.X)
			{
				// BLUE player celebrating against his own goal
				player.Direction = Vector3.Zero;
				player.FaceLocation(player.Direction);
			}
			else if (player.TeamAssociation == TeamEnum.RED && player.WorldPosition.X < HB_GameManager.Instance.BlueGoal.WorldPosition.X)
			{
				// RED player celebrating against his own goal
				player.Direction = Vector3.Zero;
				player.FaceLocation(player.Direction); 
			}
			
			// Next(2) returns only 0 or 1, so only the first two branches can run.
			int action = player.ActionRandomizer.Next(2);
			if (action == 0)
			{
				// HOLD keeps the player on the animation's end, which suits a state whose Update
				// and Deactivate do nothing.
				player.ChangeAnimation("win_01", TrackMode.HOLD);
			}
			else if (action == 1)
			{
				player.ChangeAnimation("win_02", TrackMode.HOLD);
			}
			else
			{
				player.ChangeAnimation("win_03", TrackMode.HOLD);
			}
		}

		/// <summary>
		/// Deactivates the given player from the cheer state
		/// </summary>
		public override void Deactivate(HB_Player player)
		{
		}

		/// <summary>
		/// Updates the given player in the cheer state
		/// </summary>
		public override void Update(float dt, HB_Player player)
		{
		}
		#endregion
	}
}
