/*
 * Holds the AI control shared by both teams: one lazily created instance keeps each team's current
 * and previous AI state and sorts the field regions into blue goal, red goal and middle sets.
 * Initialize must run before Update so both states are set. Update drives each team's state with
 * that team's player list, runs region checks and advances timers. Changing a state deactivates
 * the old one before activating the new one, and the two radius helpers answer distance queries by
 * comparing squared lengths.
 */
using System;
using System.Collections.Generic;

using Belvavio.Engine.Core;

using Microsoft.Xna.Framework;

namespace Belvavio.Hammerball
{
    public class HB_HiveMind
    {
        #region Singleton

        private static HB_HiveMind instance = null;

        /// <summary>
        /// Created on first access; the constructor then needs HB_Regions.Instance to hold at least
        /// twelve regions.
        /// </summary>
        public static HB_HiveMind Instance
        {
            get
            {
                if(instance==null){ instance = new HB_HiveMind();}
                return instance;
            }
        }
        private HB_HiveMind() 
        {
            // Indices 0, 4 and 8 go to blue goal, 3, 7 and 11 to red goal, and the other six to
            // the middle; every flag starts false.
            BlueGoalRegions.Add(HB_Regions.Instance.Regions[0], false);
            BlueGoalRegions.Add(HB_Regions.Instance.Regions[4], false);
            BlueGoalRegions.Add(HB_Regions.Instance.Regions[8], false);

            RedGoalRegions.Add(HB_Regions.Instance.Regions[3], false);
            RedGoalRegions.Add(HB_Regions.Instance.Regions[7], false);
            RedGoalRegions.Add(HB_Regions.Instance.Regions[11], false);

            MiddleRegions.Add(HB_Regions.Instance.Regions[1], false);
            MiddleRegions.Add(HB_Regions.Instance.Regions[2], false);
            MiddleRegions.Add(HB_Regions.Instance.Regions[5], false);
            MiddleRegions.Add(HB_Regions.Instance.Regions[6], false);
            MiddleRegions.Add(HB_Regions.Instance.Regions[9], false);
            MiddleRegions.Add(HB_Regions.Instance.Regions[10], false);
        }
        #endregion

        public float RegionCheckTimer = .5f;
        public List<HB_Player> PlayerBuffer = new List<HB_Player>();
        public List<HB_Player> BufferList = new List<HB_Player>();
        public List<HB_Player> DefBufferList = new List<HB_Player>();
        public Vector3 BallOwnerDirection = Vector3.Zero;
        public Dictionary<HB_Regions.region, bool> BlueGoalRegions = new Dictionary<HB_Regions.region, bool>();
        public Dictionary<HB_Regions.region, bool> RedGoalRegions = new Dictionary<HB_Regions.region, bool>();
        public Dictionary<HB_Regions.region, bool> MiddleRegions = new Dictionary<HB_Regions.region, bool>();
        public System.Random random = new System.Random();


        public int RegionId = -1;
        public float Distance;
        public bool Arrived;
        public HB_AI_State CurrentBlueState;
        public HB_AI_State PreviousBlueState;
        public HB_AI_State CurrentRedState;
        public HB_AI_State PreviousRedState;
        /// <summary>
        /// Scratch values that each radius query overwrites.
        /// </summary>
        private Vector3 DirectionToBall = Vector3.Zero;
        private Vector3 DirectionToTarget = Vector3.Zero;
        private float DistanceToBall;
        private float DistanceToTarget;


        public void Initialize()
        {
            CurrentBlueState = HB_State_3v3_3AI.Instance;
            PreviousBlueState = HB_State_3v3_3AI.Instance;
            CurrentRedState = HB_State_3v3_3AI.Instance;
            PreviousRedState = HB_State_3v3_3AI.Instance;

        }

        public void Update(float dt)
        {
            // Blue updates before red, and both update before either region check.
            CurrentBlueState.Update(dt, HB_GameManager.Instance.BlueList);
            CurrentRedState.Update(dt, HB_GameManager.Instance.RedList);
            CurrentBlueState.RegionCheck();
            CurrentRedState.RegionCheck();
            // Initialize gives both teams the same state object; in that case timers advance once
            // per frame rather than twice.
            if (CurrentRedState == CurrentBlueState)
                CurrentBlueState.UpdateTimers(dt);
            else
            { 
                CurrentBlueState.UpdateTimers(dt);
                CurrentRedState.UpdateTimers(dt);
            }



        }
        public void ChangeRedState(HB_AI_State state)
        {
            // The outgoing state is deactivated before the new one activates, and it is kept as
            // the previous state.
            PreviousRedState = CurrentRedState;
            PreviousRedState.Deactivate();
            CurrentRedState = state;
            CurrentRedState.Activate();
        }
        public void ChangeBlueState(HB_AI_State state)
        {
            PreviousBlueState = CurrentBlueState;
            PreviousBlueState.Deactivate();
            CurrentBlueState = state;
            CurrentBlueState.Activate();

        }

        public bool IsBallInRadius( float radius, HB_Player player)
        {
            // Squaring the radius avoids a square root: radius 3 compares against 9, so a ball
            // exactly 3 units away counts as inside.
            radius *= radius;
            DirectionToBall = player.WorldPosition - HB_GameManager.Instance.Ball.WorldPosition;
            DistanceToBall = DirectionToBall.LengthSquared();
                if (DistanceToBall <= radius )
                    return true;
            return false;
            
         }
        public List<HB_Player> GetPlayersInRadius(float radius, Vector3 RegionCenter)
        {
            // Builds a new list on each call; players exactly on the radius are included, and if
            // none are found the list is empty.
            List<HB_Player> RadiusPlayers = new List<HB_Player>();
            radius *= radius;
            foreach (HB_Player p in HB_GameManager.Instance.PlayerList)
            {
                DirectionToTarget = RegionCenter - p.WorldPosition;
                DistanceToTarget = DirectionToTarget.LengthSquared();
                if (DistanceToTarget <= radius)
                    RadiusPlayers.Add(p);
            }
            return RadiusPlayers;
        }
    }
}
