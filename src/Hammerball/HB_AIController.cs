#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Belvavio.Engine.Collision;
using Belvavio.Engine.Graphics;
using Belvavio.Engine.Core;
#endregion

namespace Belvavio.Hammerball
{
    /// <summary>
    /// AI controller for a player, which hands the ball carrier
    /// over to a human teammate when the AI holds the ball.
    /// </summary>
    public class HB_AIController : SceneObjectController
    {
        //Kill Counter Variables
        public int Kills = 0;
        public int Goals = 0;
        public ControllerType controllerType = ControllerType.AI;

        public bool smashed = false;

        /// <summary>
        /// Holds the carrier's controller while two players swap controllers.
        /// </summary>
        private SceneObjectController TempController;

        public float DecisionTimer = 0;
        public float DecisionLimit = 1.5f;
        
        /// <summary>
        /// Not read by any of the code shown here.
        /// </summary>
        public int DecisionRandAdd = 20;
        
        //NOTE: added to keep track for which player to switch to
        HB_Player PlayerToSwitchTo = null;

        /// <summary>
        /// Updates the current SceneObject.
        /// </summary>
        /// <param name="player">The SceneObject being controlled
        /// </param><param name="dt">Time in seconds since the last update
        /// </param>
        public override void Update(SceneObject player, float dt)
        {                        
            (player as HB_Player).LastKnownDirection = (player as HB_Player).Direction;

            //NOTE: For AI!!!
            if (HB_GameManager.Instance.Ball.Owner == player && HB_Rules.Instance.GameStarted)
            {
                //NOTE: set to 0 otherwise returns null exception if playesr isnt im scene
                int numberOfPlayerOnTeamInScene = 0;

                #region For Checking How Many Players Are On The Team
                //for blue team
                if ((player as HB_Player).TeamAssociation == TeamEnum.BLUE)
                {
                    //if haven't switch players
                    if (HB_Rules.Instance.BluePlayers == 1)
                    {
                        //make it as if the player has teamates in the scene so that can switch
                        numberOfPlayerOnTeamInScene = 1;

                    }
                    else if (HB_Rules.Instance.BluePlayers == 2)
                    {
                        //then there is a teamate in the scene
                        numberOfPlayerOnTeamInScene = 2;
                    }
                }
                //for red team
                else if ((player as HB_Player).TeamAssociation == TeamEnum.RED)
                {
                    //if haven't switch players
                    if (HB_Rules.Instance.RedPlayers == 1)
                    {
                        //make it as if the player has teamates in the scene so that can switch
                        numberOfPlayerOnTeamInScene = 1;

                    }
                    else if (HB_Rules.Instance.RedPlayers == 2)
                    {
                        //then there is a teamate in the scene
                        numberOfPlayerOnTeamInScene = 2;
                    }
                }
                #endregion

                #region For Switching Players
                // Check If There Are Teammates Available AND If There Is More Than One Player On Team
                if (HB_Rules.Instance.TeamSize == 1 && numberOfPlayerOnTeamInScene == 2)
                {
                    // Loop Thru The Teammates
                    foreach (HB_Player i in (player as HB_Player).TeamMates)
                    {
                        // Then Check If Teammate Is Human
                        if (i.controllerType == ControllerType.HUMAN)
                        {
                            // If There Is No Closest Player Yet
                            if (PlayerToSwitchTo == null)
                            {
                                // The first human found becomes the starting choice; later humans
                                // replace it only when they are nearer the ball.
                                PlayerToSwitchTo = i;
                            }
                            // Otherwise Check If Current Loop Is Closer Than Previous Closest
                            else if (Vector3.Distance(i.WorldPosition, HB_GameManager.Instance.Ball.WorldPosition) < Vector3.Distance(PlayerToSwitchTo.WorldPosition, HB_GameManager.Instance.Ball.WorldPosition))
                            {
                                PlayerToSwitchTo = i;
                            }
                        }
                    }
                }
                // Otherwise There Is Only One Human On The Team - SO SWITCH TO THEM!
                else
                {
                    // Loop Thru The Teammates
                    foreach (HB_Player i in (player as HB_Player).TeamMates)
                    {
                        // Then Check If Teammate Is Human
                        if (i.controllerType == ControllerType.HUMAN)
                        {
                            // The first human teammate found is used, with no distance check.
                            PlayerToSwitchTo = i;
                            break;
                        }
                    }
                }
                #endregion

                #region For Actual Switching
                //NOTE: for switching players! & Dutys & States
                if (PlayerToSwitchTo != null)
                {
                    #region For Putting Player2 In A Appropriate State
                    //For taking away states
                    if (PlayerToSwitchTo.FSM.CurrentState == HB_State_Charge_Up.Instance)
                    {
                        // A teammate in the middle of a charge finishes it with the matching
                        // action before it loses human control.
                        PlayerToSwitchTo.FSM.ChangeState(HB_State_Smash.Instance);
                    }
                    if (PlayerToSwitchTo.FSM.CurrentState == HB_State_Charge_Pass.Instance)
                    {
                        PlayerToSwitchTo.FSM.ChangeState(HB_State_Pass.Instance);
                    }
                    #endregion

                    //Do the act of switching controllers
                    TempController = (player as HB_Player).SceneController;
                    (player as HB_Player).SceneController = PlayerToSwitchTo.SceneController;
                    // The carrier and the human teammate swap controller objects, so the human now
                    // controls the player holding the ball.
                    PlayerToSwitchTo.SceneController = TempController;

                    (player as HB_Player).controllerType = ControllerType.HUMAN;
                    PlayerToSwitchTo.controllerType = ControllerType.AI;

                    //NOTE: for the players to it doesnt stay in their state fsms
                    (player as HB_Player).FSM.ChangeState(HB_State_Idle.Instance);
                    // Both players go back to Idle so neither keeps running the state it had under
                    // its old controller.
                    PlayerToSwitchTo.FSM.ChangeState(HB_State_Idle.Instance);

                    (player as HB_Player).InitializeLabel();

                    // Cleared so the next handoff searches for a teammate again instead of reusing
                    // this one.
                    PlayerToSwitchTo = null; // AfterSwitching Back Set To Null
                }
                #endregion
            }
        }
    }
}
