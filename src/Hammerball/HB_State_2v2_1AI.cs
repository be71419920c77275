/*
 * Steers each living AI-controlled player in the given team list once per Update call, setting
 * player.Direction as a target point and switching its state machine to Idle, Move or an action
 * state. Every player falls into one case: the ball sits in either goal, the ball has no owner, or
 * someone owns it; the owned case then adds random attack rolls against nearby enemies. New home
 * regions are drawn only while RegionCheckLimiter exceeds RegionCheckTime; UpdateTimers grows the
 * limiter and RegionCheck zeroes it. The one shared instance keeps a single set of timers and one
 * guard point for every player it updates.
 */
using System.Collections.Generic;

namespace Belvavio.Hammerball
{
    public class HB_State_2v2_1AI : HB_AI_State
    {
        /// <summary>
        /// Both fields are read from the hive mind once, when the instance is built, so later
        /// changes to RegionCheckTimer are not seen here.
        /// </summary>
        private float RegionCheckTime = HB_HiveMind.Instance.RegionCheckTimer;
        /// <summary>
        /// Starts equal to RegionCheckTime, so the strict "greater than" tests in Update stay false
        /// until UpdateTimers has added some positive dt.
        /// </summary>
        private float RegionCheckLimiter = HB_HiveMind.Instance.RegionCheckTimer;
        private static HB_State_2v2_1AI instance;

        /// <summary>
        /// Guard point shared by all players this instance updates; it is recomputed at most once
        /// per GuardTimer period, not per player.
        /// </summary>
        Microsoft.Xna.Framework.Vector3 GoalieDirection = Microsoft.Xna.Framework.Vector3.Zero;
        /// <summary>
        /// Seconds since the guard point was last recomputed; advanced by UpdateTimers and reset to
        /// zero inside Update.
        /// </summary>
        float GuardTimer;

        public static HB_State_2v2_1AI Instance
        {
            get
            {
                // Built on first access and the same object is returned afterwards.
                if (instance != null)
                    return instance;
                else
                    return instance = new HB_State_2v2_1AI();
            }
        }

        public override void Activate()
        {
            // Only the Z component is set here; the rest of the guard point keeps whatever value
            // it already had.
            this.GoalieDirection.Z = 0.01f;
        }
        public override void Deactivate()
        {

        }

        /// <summary>
        /// Any state change made later in a pass can replace an earlier one for the same player,
        /// for example the possession rolls at the end run after the owner cases have picked Idle
        /// or Move.
        /// </summary>
        public override void Update(float dt, List<HB_Player> TeamList)
        {
            foreach (HB_Player player in TeamList)
            {
                // Human-controlled and dead players are skipped entirely.
                if (player.controllerType == ControllerType.AI && !player.Dead)
                {
                    #region Goal Update
                    // Ball in either goal: players head back to their home region instead of
                    // chasing.
                    if (HB_GameManager.Instance.GoalList[0].BallPresent || HB_GameManager.Instance.GoalList[1].BallPresent)
                    {
                        // Players already in the Aww or Cheer state keep it; only their region can
                        // still be re-drawn below.
                        if (player.FSM.CurrentState != HB_State_Aww.Instance && player.FSM.CurrentState != HB_State_Cheer.Instance)
                        {
                            // Direction uses the region as it was before the re-draw below, so a
                            // newly drawn region takes effect on the next pass.
                            player.Direction = player.HomeRegion.Center;
                            HB_HiveMind.Instance.Distance = Microsoft.Xna.Framework.Vector3.Distance(player.WorldPosition, player.HomeRegion.Center);
                            // The 0.5 threshold here is tighter than the 1.0 used by the other
                            // home-region checks.
                            if (HB_HiveMind.Instance.Distance < 0.5f)
                                player.FSM.ChangeState(HB_State_Idle.Instance);
                            else
                                player.FSM.ChangeState(HB_State_Move.Instance);
                        }

                        if (RegionCheckLimiter > RegionCheckTime)
                        {
                            player.RegionNumber = player.ActionRandomizer.Next(4);
                            player.HomeRegion = HB_Regions.Instance.Regions[player.DefenceRegions[player.RegionNumber]];
                        }
                    }
                    #endregion

                    #region Unowned Ball Update
                    else if (HB_GameManager.Instance.Ball.Owner == HB_GameManager.Instance.Ball && !HB_GameManager.Instance.Ball.GhostMode)
                    {
                        // Only a low ball is chased; above 10 the player idles, and a height of
                        // exactly 10 matches neither branch, leaving the state unchanged.
                        if (HB_GameManager.Instance.Ball.WorldPosition.Y < 10)
                        {
                            foreach (HB_Player teammate in player.TeamMates)
                            {
                                // TeamMates may list the player itself, which is skipped; with
                                // more than one other teammate the chase test below runs once per
                                // teammate and can pick different outcomes in turn.
                                if (teammate != player)
                                {
                                    // The player chases when it is no farther from the ball than
                                    // this teammate; on a tie both chase.
                                    if (Microsoft.Xna.Framework.Vector3.Distance(player.WorldPosition, HB_GameManager.Instance.Ball.WorldPosition) <= Microsoft.Xna.Framework.Vector3.Distance(teammate.WorldPosition, HB_GameManager.Instance.Ball.WorldPosition))
                                    {
                                        player.Direction = HB_GameManager.Instance.Ball.WorldPosition;

                                        // Y is zeroed on both points, so the 1.0 test measures
                                        // ground distance only and ignores ball height.
                                        HB_HiveMind.Instance.Distance = Microsoft.Xna.Framework.Vector3.Distance(new Microsoft.Xna.Framework.Vector3(player.WorldPosition.X, 0, player.WorldPosition.Z), 
                                            new Microsoft.Xna.Framework.Vector3(HB_GameManager.Instance.Ball.WorldPosition.X, 0, HB_GameManager.Instance.Ball.WorldPosition.Z));
                                        if (HB_HiveMind.Instance.Distance < 1f)
                                        {
                                            // Idle is set first and an enemy hit below may replace
                                            // it with Smash or Tackle.
                                            player.FSM.ChangeState(HB_State_Idle.Instance);

                                            #region Tackle Routine
                                            foreach (HB_Player enemies in HB_GameManager.Instance.PlayerList)
                                            {
                                                // Each enemy within 2 units gets its own roll, and
                                                // the roll is skipped while the teammate stands
                                                // within 0.5 units. If Next(10) is uniform over
                                                // 0..9, values 0 and 1 pass, a 20% chance per enemy
                                                // per pass.
                                                if (enemies.TeamAssociation != player.TeamAssociation && 
                                                    Microsoft.Xna.Framework.Vector3.Distance(player.WorldPosition, enemies.WorldPosition) < 2f && 
                                                    player.ActionRandomizer.Next(10) < 2 && 
                                                    Microsoft.Xna.Framework.Vector3.Distance(player.WorldPosition, teammate.WorldPosition) > 0.5f)
                                                {
                                                    // Values 1 through 4 of Next(5) choose Smash and
                                                    // only 0 chooses Tackle, so under a uniform draw
                                                    // Smash is four times as likely.
                                                    if (player.ActionRandomizer.Next(5) > 0)
                                                        player.FSM.ChangeState(HB_State_Smash.Instance);

                                                    else
                                                        player.FSM.ChangeState(HB_State_Tackle.Instance);
                                                }
                                            }
                                            #endregion
                                        }

                                        else
                                            player.FSM.ChangeState(HB_State_Move.Instance);
                                    }

                                    else if(RegionCheckLimiter > RegionCheckTime)
                                    {
                                        // The sign of the ball's X decides the side: for X > 0 a
                                        // BLUE player draws from its nine attack regions and a RED
                                        // player from its four defence regions, and the roles swap
                                        // when X <= 0.
                                        if (HB_GameManager.Instance.Ball.WorldPosition.X > 0)
                                        {
                                            if (player.TeamAssociation == TeamEnum.BLUE)
                                                player.HomeRegion = HB_Regions.Instance.Regions[player.AttackRegions[player.ActionRandomizer.Next(9)]];

                                            else
                                                player.HomeRegion = HB_Regions.Instance.Regions[player.DefenceRegions[player.ActionRandomizer.Next(4)]];

                                            player.Direction = player.HomeRegion.Center;
                                        }

                                        else
                                        {
                                            if (player.TeamAssociation == TeamEnum.BLUE)
                                                player.HomeRegion = HB_Regions.Instance.Regions[player.DefenceRegions[player.ActionRandomizer.Next(4)]];

                                            else
                                                player.HomeRegion = HB_Regions.Instance.Regions[player.AttackRegions[player.ActionRandomizer.Next(9)]];

                                            player.Direction = player.HomeRegion.Center;
                                        }
                                    }

                                    else
                                    {
                                        // No region re-draw is due, so the player moves toward its
                                        // current home region.
                                        HB_HiveMind.Instance.Distance = Microsoft.Xna.Framework.Vector3.Distance(player.WorldPosition, player.HomeRegion.Center);
                                        if (HB_HiveMind.Instance.Distance < 1f)
                                            player.FSM.ChangeState(HB_State_Idle.Instance);

                                        else
                                            player.FSM.ChangeState(HB_State_Move.Instance);
                                    }
                                }
                            }

                            #region Plough Routine + Smash in Ball Close to Goal
                            // Only checked when the player is within 2 units of a loose, uncarried
                            // ball and within 5 units of its own HomeGoal.
                            if (Microsoft.Xna.Framework.Vector3.Distance(HB_GameManager.Instance.Ball.WorldPosition, player.WorldPosition) < 2 && Microsoft.Xna.Framework.Vector3.Distance(player.HomeGoal.WorldPosition, player.WorldPosition) < 5 && !HB_GameManager.Instance.Ball.IsCarried)
                            {
                                // One draw per pass; values below 0.25 pass, and the ball must
                                // also carry an effect last applied by the other team.
                                double ploughChance = player.ActionRandomizer.NextDouble();
                                if (ploughChance < 0.25 && HB_GameManager.Instance.Ball.LastEffect != BallEffectEnum.NONE && HB_GameManager.Instance.Ball.LastOwner.TeamAssociation != player.TeamAssociation)
                                {
                                    // A BLUE player pushes only when its X is less than the
                                    // ball's; a RED player only when its X is equal or greater.
                                    if (player.WorldPosition.X < HB_GameManager.Instance.Ball.WorldPosition.X)
                                    {
                                        if (player.TeamAssociation == TeamEnum.BLUE)
                                            player.FSM.ChangeState(HB_State_Push.Instance);
                                    }

                                    else
                                    {
                                        if (player.TeamAssociation == TeamEnum.RED)
                                            player.FSM.ChangeState(HB_State_Push.Instance);
                                    }
                                }
                            }
                            #endregion
                        }


                        else if (HB_GameManager.Instance.Ball.WorldPosition.Y > 10)
                        {
                            // A ball above height 10 is left alone.
                            player.FSM.ChangeState(HB_State_Idle.Instance);
                        }
                    }
                    #endregion

                    #region Owned Ball Update
                    else
                    {
                        #region Owner is on Teammate
                        // Ball owned by a teammate: move toward an attack region.
                        if (HB_GameManager.Instance.Ball.Owner is HB_Player && (HB_GameManager.Instance.Ball.Owner as HB_Player).TeamAssociation == player.TeamAssociation)
                        {
                            #region Setting Region - Ball in Front / Behind
                            if (RegionCheckLimiter > RegionCheckTime)
                            {
                                // The owner's Z sign selects the up or down attack list; at Z
                                // exactly 0 the current home region is kept.
                                if (HB_GameManager.Instance.Ball.Owner.WorldPosition.Z > 0)
                                {
                                    player.RegionNumber = player.ActionRandomizer.Next(4);
                                    player.HomeRegion = HB_Regions.Instance.Regions[player.AttackRegionsUp[player.RegionNumber]];
                                }

                                else if (HB_GameManager.Instance.Ball.Owner.WorldPosition.Z < 0)
                                {
                                    player.RegionNumber = player.ActionRandomizer.Next(4);
                                    player.HomeRegion = HB_Regions.Instance.Regions[player.AttackRegionsDown[player.RegionNumber]];
                                }
                            }
                            #endregion

                            // Runs every pass, whether or not a new region was drawn above.
                            player.Direction = player.HomeRegion.Center;
                            HB_HiveMind.Instance.Distance = Microsoft.Xna.Framework.Vector3.Distance(player.WorldPosition, player.HomeRegion.Center);
                            if (HB_HiveMind.Instance.Distance < 1f)
                                player.FSM.ChangeState(HB_State_Idle.Instance);

                            else
                                player.FSM.ChangeState(HB_State_Move.Instance);
                        }
                        #endregion
                        #region Owner is on Enemy
                        else if (HB_GameManager.Instance.Ball.Owner is HB_Player && (HB_GameManager.Instance.Ball.Owner as HB_Player).TeamAssociation != player.TeamAssociation)
                        {
                            // With the enemy owner more than 12 units from the player's own goal,
                            // the player falls back to a defence region.
                            if (Microsoft.Xna.Framework.Vector3.Distance(player.HomeGoal.WorldPosition, HB_GameManager.Instance.Ball.Owner.WorldPosition) > 12)
                            {
                                if (RegionCheckLimiter > RegionCheckTime)
                                {
                                    player.RegionNumber = player.ActionRandomizer.Next(4);
                                    player.HomeRegion = HB_Regions.Instance.Regions[player.DefenceRegions[player.RegionNumber]];
                                }

                                player.Direction = player.HomeRegion.Center;
                                HB_HiveMind.Instance.Distance = Microsoft.Xna.Framework.Vector3.Distance(player.WorldPosition, player.HomeRegion.Center);
                                if (HB_HiveMind.Instance.Distance < 1f)
                                    player.FSM.ChangeState(HB_State_Idle.Instance);

                                else
                                    player.FSM.ChangeState(HB_State_Move.Instance);
                            }

                            else if (Microsoft.Xna.Framework.Vector3.Distance(HB_GameManager.Instance.Ball.LastOwner.WorldPosition, player.HomeGoal.WorldPosition) < 10)
                            {
                                player.Direction = HB_GameManager.Instance.Ball.Owner.WorldPosition;
                                HB_HiveMind.Instance.Distance = Microsoft.Xna.Framework.Vector3.Distance(player.WorldPosition, HB_GameManager.Instance.Ball.Owner.WorldPosition);

                                // Within 2 units of the owner the player stops and waits for the
                                // possession rolls below to act.
                                if (HB_HiveMind.Instance.Distance < 2f)
                                    player.FSM.ChangeState(HB_State_Idle.Instance);

                                else
                                {
                                    // Outside the region window a far player keeps its current
                                    // state instead of being switched to Move.
                                    if (RegionCheckLimiter > RegionCheckTime)
                                        player.FSM.ChangeState(HB_State_Move.Instance);
                                }
                            }

                            else
                            {
                                // The guard point is frozen between recomputes, so the owner can
                                // move up to half a second before the target catches up.
                                if (GuardTimer > 0.5f)
                                {
                                    // Point 70% of the way from the owner to the player's goal.
                                    // With the owner at X = 0 and the goal at X = 10, the point is
                                    // at X = 7.
                                    GoalieDirection = HB_GameManager.Instance.Ball.Owner.WorldPosition + (player.HomeGoal.WorldPosition - HB_GameManager.Instance.Ball.Owner.WorldPosition) * 0.7f;
                                    GuardTimer = 0;
                                }

                                // Because GoalieDirection is shared, every player reaching this
                                // case in the same period is sent to the same point.
                                player.Direction = GoalieDirection;
                                HB_HiveMind.Instance.Distance = Microsoft.Xna.Framework.Vector3.Distance(player.WorldPosition, GoalieDirection);
                                if (HB_HiveMind.Instance.Distance > 2f)
                                    player.FSM.ChangeState(HB_State_Move.Instance);
                                else
                                    player.FSM.ChangeState(HB_State_Idle.Instance);
                            }
                        }
                        #endregion

                        #region Enemy Possesses
                        // Chosen by the team of LastOwner, not Owner, so it runs for any owned
                        // ball, including one held by something that is not an HB_Player.
                        if (HB_GameManager.Instance.Ball.LastOwner.TeamAssociation != player.TeamAssociation)
                        {
                            // The radius query may include teammates, so each entry is checked for
                            // team again below.
                            List<HB_Player> enemies = HB_HiveMind.Instance.GetPlayersInRadius(2.5f, player.WorldPosition);
                            foreach (HB_Player enemy in enemies)
                            {
                                // Per enemy per pass, a 0.75% roll, skipped when the enemy is
                                // within 0.5 units, leads to Smash or Tackle.
                                if (enemy.TeamAssociation != player.TeamAssociation && player.ActionRandomizer.NextDouble() < 0.0075 && Microsoft.Xna.Framework.Vector3.Distance(player.WorldPosition, enemy.WorldPosition) > 0.5f)
                                {
                                    if (player.ActionRandomizer.Next(5) > 0)
                                        player.FSM.ChangeState(HB_State_Smash.Instance);

                                    else
                                        player.FSM.ChangeState(HB_State_Tackle.Instance);
                                }

                                // Two independent draws: the first passes about 99.25% of the time
                                // and the second 1.25%, so Pull is chosen about 1.24% of the time
                                // per enemy and can override the Smash or Tackle picked just
                                // above.
                                if (enemy.TeamAssociation != player.TeamAssociation && player.ActionRandomizer.NextDouble() > 0.0075 && player.ActionRandomizer.NextDouble() < 0.0125)
                                    player.FSM.ChangeState(HB_State_Pull.Instance);
                            }
                        }
                        #endregion

                        #region Player Possesses
                        else
                        {
                            // Same rolls as the enemy-possession case, but the second outcome is
                            // Push instead of Pull.
                            List<HB_Player> enemies = HB_HiveMind.Instance.GetPlayersInRadius(2.5f, player.WorldPosition);
                            foreach (HB_Player enemy in enemies)
                            {
                                if (enemy.TeamAssociation != player.TeamAssociation && player.ActionRandomizer.NextDouble() < 0.0075 && Microsoft.Xna.Framework.Vector3.Distance(player.WorldPosition, enemy.WorldPosition) > 0.5f)
                                {
                                    if (player.ActionRandomizer.Next(5) > 0)
                                        player.FSM.ChangeState(HB_State_Smash.Instance);

                                    else
                                        player.FSM.ChangeState(HB_State_Tackle.Instance);
                                }

                                if (enemy.TeamAssociation != player.TeamAssociation && player.ActionRandomizer.NextDouble() > 0.0075 && player.ActionRandomizer.NextDouble() < 0.0125)
                                    player.FSM.ChangeState(HB_State_Push.Instance);
                            }
                        }
                        #endregion
                    }
                    #endregion
                }
            }
        }

        public override void RegionCheck()
        {
            // Resets only after the limit is passed, so Update sees the limiter above the limit
            // for every pass until this is called.
            if (RegionCheckLimiter > RegionCheckTime)
                RegionCheckLimiter = 0;
        }

        /// <summary>
        /// Both timers grow by dt here and are read, but not advanced, in Update.
        /// </summary>
        public override void UpdateTimers(float dt)
        {
            RegionCheckLimiter += dt;
            GuardTimer += dt;
        }
    }
}
