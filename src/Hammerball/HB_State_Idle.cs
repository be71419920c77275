/*
 * An idle state shared by all players. It switches the main animation to a looping idle when the
 * player stops running, and when a one-shot win, lose or light-tackle animation ends.
 */
using Belvavio.Engine.Graphics;
using Microsoft.Xna.Framework;

namespace Belvavio.Hammerball
{
    public class HB_State_Idle : HB_State
    {
        private static HB_State_Idle instance;
        public static HB_State_Idle Instance
        {
            get
            {
                if (instance != null) return instance;
                return instance = new HB_State_Idle();
            }
        }

        public override void Activate(HB_Player player)
        {
            player.Bandana.Show();
            // Only a finished track or a run animation is replaced. The ball owner gets idle_ball
            // and everyone else gets idle. If the matching animation is already playing it is left
            // alone, so it does not restart.
            if (player.GetTrack(player.MainTrack).Done || player.GetTrack(player.MainTrack).Name == "run" || player.GetTrack(player.MainTrack).Name == "run_ball")
            {
                if (HB_GameManager.Instance.Ball.Owner == player)
                {
                    if (player.GetTrack(player.MainTrack).Name != "idle_ball")
                        player.ChangeAnimation("idle_ball", TrackMode.LOOP);
                }
                else
                    if (player.GetTrack(player.MainTrack).Name != "idle")
                        player.ChangeAnimation("idle", TrackMode.LOOP);
            }

        }

        public override void Deactivate(HB_Player player)
        {

        }

        public override void Update(float dt, HB_Player player)
        {
            // Returns to looping idle only after one of these one-shot animations has finished.
            if (player.GetTrack(player.MainTrack).Name == "win_01" || player.GetTrack(player.MainTrack).Name == "win_02" || 
                player.GetTrack(player.MainTrack).Name == "lose" ||
                player.GetTrack(player.MainTrack).Name == "tackled_light")
                if (player.GetTrack(player.MainTrack).Done)
                    player.ChangeAnimation("idle", TrackMode.LOOP);
        }
    }
}
