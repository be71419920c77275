/*
 * Player state for the start of a round. Activate resets the player to a looping idle animation,
 * zero force, alive and facing the origin, and shows a hidden player and its children again,
 * except the ball. Update switches back to idle once a win, lose or tackled animation has
 * finished.
 */
using Microsoft.Xna.Framework;
using Belvavio.Engine.Graphics;

namespace Belvavio.Hammerball {
	public class HB_State_Round_Start : HB_State {
        private static HB_State_Round_Start instance;
	
	    /// <summary>
	    /// Created on first access.
	    /// </summary>
	    public static HB_State_Round_Start Instance {
		    get {
                if (instance == null)
                    instance = new HB_State_Round_Start();
                return instance;
		    }
	    }
		
		public override void Activate(HB_Player player){
            player.ChangeAnimation("idle", TrackMode.LOOP);
            player.Update();
            player.Force = Vector3.Zero;
            player.Dead = false;
            player.FaceLocation(Vector3.Zero);
            if (player.Hidden) {
                player.Show();
                player.Hidden = false;
                foreach (SceneObject c in player.GetChildren()) {
                    // Reference comparison through object casts, so the ball child is skipped.
                    if ((object)c != (object)HB_GameManager.Instance.Ball) {
                        if (c is HB_Bandana) {
                            c.Hide();
                        }
                        c.Show();
                    }
                }
            }
        }
		
		public override void Deactivate(HB_Player player){
		}
		
		public override void Update(float dt, HB_Player player){
            // Only these four named tracks return to idle, and only once they are done; any other
            // track is left playing.
            if(player.GetTrack(player.MainTrack).Name == "win_01" || player.GetTrack(player.MainTrack).Name == "win_02" || player.GetTrack(player.MainTrack).Name == "lose" || player.GetTrack(player.MainTrack).Name == "tackled_light")
                if (player.GetTrack(player.MainTrack).Done) {
                    player.ChangeAnimation("idle", TrackMode.LOOP);
                }
		}
	}
}
