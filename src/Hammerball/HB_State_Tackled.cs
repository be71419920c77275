/*
 * Handles a player being tackled. On activation it holds the heavy-tackled animation, hides the
 * bandana, plays the damage sound, sets SmashModifier to 1 and PassModifier to (0, 0.1), and
 * vibrates the controller when it is an HB_PlayerController. It does nothing per frame or on exit.
 */
namespace Belvavio.Hammerball
{
	public class HB_State_Tackled : HB_State
	{
		private static HB_State_Tackled instance;  
		
		public static HB_State_Tackled Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new HB_State_Tackled();
				}
				return instance;
			}
		}
		public override void Activate(HB_Player player)
		{
			player.ChangeAnimation("tackled_heavy", Engine.Graphics.TrackMode.HOLD);
			player.Bandana.Hide();
			
			HB_AudioManager.Play("damage", player);
			player.SmashModifier = 1f;
			player.PassModifier = new Microsoft.Xna.Framework.Vector2();
			player.PassModifier.Y = 0.1f;
			
			if (player.SceneController is HB_PlayerController)
			{
				((HB_PlayerController)player.SceneController).ActivateVibration(1f, 1f, 0.6f);
			}
		}
		public override void Deactivate(HB_Player player)
		{
		}
		public override void Update(float dt, HB_Player player)
		{
		}
	}
}
