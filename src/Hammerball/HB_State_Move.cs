/*
 * Free-movement player state that keeps the player facing its direction and picks the run or
 * run_ball loop depending on whether the player carries the ball. Action animations are left to
 * play out. Only a finished win or lose animation, or an animation outside the listed actions, is
 * replaced by a run loop.
 */
namespace Belvavio.Hammerball
{
    /// <summary>
    /// Movement state where the player is free to move around.
    /// </summary>
    public class HB_State_Move : HB_State
    {
        // Singleton
        private static HB_State_Move instance;

        public static HB_State_Move Instance
        {
            get
            {
                if (instance != null)
                    return instance;

                return instance = new HB_State_Move();
            }
        }

        #region HB_State Overrides
        /// <summary>
        /// Play running animation.
        /// </summary>
        public override void Activate(HB_Player player)
        {
            // Switches to a run loop only from a finished or idle track, so an action already in
            // progress is not cut off on entry.
            if (player.GetTrack(player.MainTrack).Done || player.GetTrack(player.MainTrack).Name == "idle" || player.GetTrack(player.MainTrack).Name == "idle_ball")
            {
                if (HB_GameManager.Instance.Ball.Owner == player && HB_GameManager.Instance.Ball.Carried())
                    player.ChangeAnimation("run_ball", Engine.Graphics.TrackMode.LOOP);

                else
                    player.ChangeAnimation("run", Engine.Graphics.TrackMode.LOOP);
            }
        }


        public override void Deactivate(HB_Player player)
        {
        }


        public override void Update(float dt, HB_Player player)
        {
            player.FaceLocation(player.Direction);

            // Win and lose animations block the switch until they are done, while the listed
            // action animations block it entirely; any other animation qualifies.
            if (((player.GetTrack(player.MainTrack).Name == "win_01" || player.GetTrack(player.MainTrack).Name == "win_02" || player.GetTrack(player.MainTrack).Name == "lose") && player.GetTrack(player.MainTrack).Done) ||

                (player.GetTrack(player.MainTrack).Name != "tackle" &&
                player.GetTrack(player.MainTrack).Name != "run_pass" &&
                player.GetTrack(player.MainTrack).Name != "run_shoot" &&
                player.GetTrack(player.MainTrack).Name != "smashed" &&
                player.GetTrack(player.MainTrack).Name != "smash" &&
                player.GetTrack(player.MainTrack).Name != "smash2" &&
                player.GetTrack(player.MainTrack).Name != "stand_pass" &&
                player.GetTrack(player.MainTrack).Name != "stand_shoot" &&
                player.GetTrack(player.MainTrack).Name != "tackled_heavy" &&
                player.GetTrack(player.MainTrack).Name != "tackled_light"))
            {
                // The name checks avoid restarting a loop that is already playing. An owner whose
                // ball is not carried matches neither branch and keeps its current animation.
                if (HB_GameManager.Instance.Ball.Owner == player && HB_GameManager.Instance.Ball.Carried() && player.GetTrack(player.MainTrack).Name != "run_ball")
                {
                    player.ChangeAnimation("run_ball", Engine.Graphics.TrackMode.LOOP);
                }

                else if (HB_GameManager.Instance.Ball.Owner != player && player.GetTrack(player.MainTrack).Name != "run")
                {
                    player.ChangeAnimation("run", Engine.Graphics.TrackMode.LOOP);
                }
            }
        }
        #endregion
    }
}
