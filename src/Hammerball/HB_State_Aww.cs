/*
 * Player state that plays the held "lose" animation. On entry, a player who has gone past its own
 * goal along X is stopped and turned to face the origin.
 */
using Microsoft.Xna.Framework;

namespace Belvavio.Hammerball
{
    public class HB_State_Aww : HB_State
    {
        // Singleton
        private static HB_State_Aww instance;

        public static HB_State_Aww Instance
        {
            get
            {
                if (instance != null)
                    return instance;

                return instance = new HB_State_Aww();
            }
        }

        #region HB_State Overrides
        public override void Activate(HB_Player player)
        {
            // A blue player counts as past its goal when its X is below the blue goal's X, a red
            // player when its X is above the red goal's X; other players keep their direction.
            if (player.TeamAssociation == TeamEnum.BLUE && player.WorldPosition.X < HB_GameManager.Instance.BlueGoal.WorldPosition.X)
            {
                player.Direction = Vector3.Zero;
                player.FaceLocation(Vector3.Zero);
            }
            else if (player.TeamAssociation == TeamEnum.RED && player.WorldPosition.X > HB_GameManager.Instance.RedGoal.WorldPosition.X)
            {
                player.Direction = Vector3.Zero;
                // Direction was just set to zero, so this faces the origin, the same as in the
                // blue branch.
                player.FaceLocation(player.Direction);
            }

            player.ChangeAnimation("lose", Engine.Graphics.TrackMode.HOLD);
        }

        public override void Deactivate(HB_Player player)
        {
        }

        public override void Update(float dt, HB_Player player)
        {
        }
        #endregion
    }
}
