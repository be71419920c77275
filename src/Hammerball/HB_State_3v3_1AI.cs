/*
 * Drives every living AI player in a team list on each call: it picks a target point in Direction
 * and switches the player's state machine among idle, move and attack states. Update checks cases
 * in priority order: ball sitting in a goal, Ball.Owner being the ball itself, an opponent holding
 * it, then a teammate holding it. It ends with random attack rolls against nearby enemies. A
 * single instance is shared through Instance, so its timers and GoalieDirection are common to
 * every player it updates. UpdateTimers advances both timers and RegionCheck rewinds the region
 * timer. The distance each branch tests is written to and read from the shared
 * HB_HiveMind.Distance field.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Belvavio.Engine.Graphics;
using Belvavio.Engine.Core;
using Belvavio.Engine.Audio;
using Belvavio.Engine.Physics;


namespace Belvavio.Hammerball
{
    public class HB_State_3v3_1AI : HB_AI_State
    {
        /// <summary>
        /// Threshold that RegionCheckLimiter must exceed, in the same units as dt, before players
        /// re-pick their home regions; both values are read from HB_HiveMind when the instance is
        /// built.
        /// </summary>
        private float RegionCheckTime = HB_HiveMind.Instance.RegionCheckTimer;
        /// <summary>
        /// Starts equal to the threshold, so the strict &gt; test fails until UpdateTimers adds
        /// some positive dt; after that first step, regions are re-picked at once.
        /// </summary>
        private float RegionCheckLimiter = HB_HiveMind.Instance.RegionCheckTimer;
        /// <summary>
        /// Guard point for the 10–15 unit zone. It is shared by every player this state updates, so
        /// players guarding in the same pass head for the last point written.
        /// </summary>
        private Vector3 GoalieDirection = Vector3.Zero;
        /// <summary>
        /// Time since GoalieDirection was last recomputed; it starts at zero, so the first guard
        /// point is computed only after more than 0.5 has built up.
        /// </summary>
        private float GuardTimer;

        /// <summary>
        /// Built on the first read of Instance and returned on every read after that.
        /// </summary>
        private static HB_State_3v3_1AI instance;
        public static HB_State_3v3_1AI Instance
        {
            get
            {
                if (instance != null) return instance;
                else return instance = new HB_State_3v3_1AI();
            }
        }

        public override void Activate()
        {
            // Gives the guard point a small nonzero Z; X and Y keep their earlier values until a
            // guard point is computed.
            GoalieDirection.Z = 0.01f;
        }
        public override void Deactivate() { }



        public override void Update(float dt, List<HB_Player> TeamList)
        {
            foreach (HB_Player curPlayer in TeamList)
            {
                // Only AI-controlled players that are not dead are handled. Each handled player
                // goes through at most one of the first four cases, because the goal and
                // self-owned-ball cases end with continue and the two owner tests exclude each
                // other.
                if (curPlayer.controllerType == ControllerType.AI && !curPlayer.Dead)
                {
                    // A ball present in either goal overrides everything else: players walk back
                    // to their home region, and no attack rolls are made.
                    if (HB_GameManager.Instance.GoalList[0].BallPresent || HB_GameManager.Instance.GoalList[1].BallPresent)
                    {

                        // Players in the Aww or Cheer state are left in it; only their region may
                        // be re-picked below.
                        if (curPlayer.FSM.CurrentState != HB_State_Aww.Instance && curPlayer.FSM.CurrentState != HB_State_Cheer.Instance)
                        {

                            curPlayer.Direction = curPlayer.HomeRegion.Center;
                            HB_HiveMind.Instance.Distance =
                                Vector3.Distance(curPlayer.WorldPosition, curPlayer.HomeRegion.Center);
                            // Within 1 unit of the region centre the player idles, otherwise it
                            // moves; Distance is written to the shared HB_HiveMind field and read
                            // straight back.
                            if (HB_HiveMind.Instance.Distance < 1)
                                curPlayer.FSM.ChangeState(HB_State_Idle.Instance);
                            else
                                curPlayer.FSM.ChangeState(HB_State_Move.Instance);
                        }

                        if (RegionCheckLimiter > RegionCheckTime)
                        {

                            // Next(4) returns 0–3, picking one of the first four DefenceRegions
                            // entries and storing both the index and the region. Direction was
                            // already set above, so the new region is aimed at only on a later
                            // pass.
                            curPlayer.RegionNumber = curPlayer.ActionRandomizer.Next(4);
                            curPlayer.HomeRegion =
                                HB_Regions.Instance.Regions[curPlayer.DefenceRegions[curPlayer.RegionNumber]];
                        }
                        continue;
                    }

                    // Taken when Ball.Owner is the ball itself and GhostMode is off; with
                    // GhostMode on, control falls through to the owner checks below.
                    if (HB_GameManager.Instance.Ball.Owner == HB_GameManager.Instance.Ball && !HB_GameManager.Instance.Ball.GhostMode)
                    {
                        // Only a ball below height 10 is chased. Above 10 players idle, and at
                        // exactly 10 neither branch runs, so the state is left as it was.
                        if (HB_GameManager.Instance.Ball.WorldPosition.Y < 10)
                        {
                            //If this player is the closest of the team to the ball
                            bool isClosest = true;

                            // Each teammate's distance to the ball is compared with this player's;
                            // TeamMates may contain the player itself, which the inequality check
                            // skips.
                            foreach (HB_Player TeamMate in curPlayer.TeamMates)
                            {
                                // Ties keep isClosest true, so two equally close teammates can
                                // both chase.
                                if (TeamMate != curPlayer &&
                                    Vector3.Distance(TeamMate.WorldPosition, HB_GameManager.Instance.Ball.WorldPosition) <
                                    Vector3.Distance(curPlayer.WorldPosition, HB_GameManager.Instance.Ball.WorldPosition))
                                {
                                    isClosest = false;
                                }
                            }
                            if (isClosest)
                            {
                                // The closest player aims straight at the ball, with distance
                                // measured on the XZ plane, so the ball's height does not count
                                // toward the 1-unit idle test below.
                                curPlayer.Direction = HB_GameManager.Instance.Ball.WorldPosition;
                                HB_HiveMind.Instance.Distance =
                                    Vector3.Distance(new Vector3(curPlayer.WorldPosition.X, 0, curPlayer.WorldPosition.Z),
                                    new Vector3(HB_GameManager.Instance.Ball.WorldPosition.X, 0,
                                        HB_GameManager.Instance.Ball.WorldPosition.Z));
                            }
                            else if (RegionCheckLimiter > RegionCheckTime)
                            {
                                // Non-chasers re-pick a region only when the region timer has run
                                // out, choosing by the side of X = 0 the ball is on. With X > 0,
                                // BLUE draws from nine AttackRegions (Next(9) gives 0–8) and RED
                                // from four DefenceRegions; with X <= 0 the two roles swap.
                                if (HB_GameManager.Instance.Ball.WorldPosition.X > 0)
                                {
                                    if (curPlayer.TeamAssociation == TeamEnum.BLUE)
                                    {
                                        curPlayer.HomeRegion =
                                            HB_Regions.Instance.Regions[
                                                curPlayer.AttackRegions[curPlayer.ActionRandomizer.Next(9)]];
                                    }
                                    else
                                    {
                                        curPlayer.HomeRegion =
                                            HB_Regions.Instance.Regions[
                                                curPlayer.DefenceRegions[curPlayer.ActionRandomizer.Next(4)]];
                                    }
                                    curPlayer.Direction = curPlayer.HomeRegion.Center;


                                }
                                else
                                {
                                    if (curPlayer.TeamAssociation == TeamEnum.BLUE)
                                    {
                                        curPlayer.HomeRegion =
                                            HB_Regions.Instance.Regions[
                                                curPlayer.DefenceRegions[curPlayer.ActionRandomizer.Next(4)]];
                                    }
                                    else
                                    {
                                        curPlayer.HomeRegion =
                                            HB_Regions.Instance.Regions[
                                                curPlayer.AttackRegions[curPlayer.ActionRandomizer.Next(9)]];
                                    }
                                    curPlayer.Direction = curPlayer.HomeRegion.Center;
                                }
                                // This distance is full 3D, unlike the chaser's ground-plane
                                // distance above.
                                HB_HiveMind.Instance.Distance = Vector3.Distance(curPlayer.WorldPosition, curPlayer.HomeRegion.Center);
                            }
                            // Arriving within 1 unit switches to Idle, and only the ball chaser
                            // then rolls for an attack against nearby enemies.
                            if (HB_HiveMind.Instance.Distance < 1)
                            {
                                curPlayer.FSM.ChangeState(HB_State_Idle.Instance);
                                if (isClosest)
                                {
                                    foreach (HB_Player enemyPlayer in HB_GameManager.Instance.PlayerList)
                                    {
                                        // Each enemy closer than 2 gets its own roll: Next(10) < 2
                                        // succeeds for 0 or 1, a 2 in 10 chance. The roll is drawn
                                        // before the > 0.5 test, so an enemy closer than 0.5 still
                                        // uses up a random number.
                                        if (enemyPlayer.TeamAssociation != curPlayer.TeamAssociation &&
                                            Vector3.Distance(curPlayer.WorldPosition, enemyPlayer.WorldPosition) < 2 &&
                                                curPlayer.ActionRandomizer.Next(10) < 2 &&
                                            Vector3.Distance(curPlayer.WorldPosition, enemyPlayer.WorldPosition) > 0.5f)
                                        {

                                            // Next(5) > 0 holds for 1–4, so a successful roll
                                            // picks Smash four times in five and Tackle once.
                                            if (curPlayer.ActionRandomizer.Next(5) > 0)
                                                curPlayer.FSM.ChangeState(HB_State_Smash.Instance);
                                            else
                                                curPlayer.FSM.ChangeState(HB_State_Tackle.Instance);
                                        }
                                    }
                                }
                            }
                            else
                                curPlayer.FSM.ChangeState(HB_State_Move.Instance);

                            // A push is considered when this player is within 2 units of an
                            // uncarried ball and within 5 units of its own home goal.
                            if (Vector3.Distance(
                                HB_GameManager.Instance.Ball.WorldPosition, curPlayer.WorldPosition) < 2 &&
                                    Vector3.Distance(curPlayer.HomeGoal.WorldPosition, curPlayer.WorldPosition) < 5 &&
                                    !HB_GameManager.Instance.Ball.IsCarried)
                            {
                                // pushNum < 0.25 gives a one-in-four chance. The push also needs a
                                // LastEffect other than NONE and a last owner from the other team.
                                double pushNum = curPlayer.ActionRandomizer.NextDouble();
                                if (pushNum < .25 && HB_GameManager.Instance.Ball.LastEffect != BallEffectEnum.NONE &&
                                    HB_GameManager.Instance.Ball.LastOwner.TeamAssociation != curPlayer.TeamAssociation)
                                {
                                    // The side test depends on the team: BLUE pushes only from a
                                    // smaller X than the ball, and RED only from an equal or
                                    // greater X. With the player at X 3 and the ball at X 5, BLUE
                                    // pushes and RED does nothing.
                                    if (curPlayer.WorldPosition.X < HB_GameManager.Instance.Ball.WorldPosition.X)
                                    {
                                        if (curPlayer.TeamAssociation == TeamEnum.BLUE)
                                        {
                                            curPlayer.FSM.ChangeState(HB_State_Push.Instance);
                                        }
                                    }
                                    else
                                    {
                                        if (curPlayer.TeamAssociation == TeamEnum.RED)
                                        {
                                            curPlayer.FSM.ChangeState(HB_State_Push.Instance);
                                        }
                                    }

                                }
                            }
                        }
                        else if (HB_GameManager.Instance.Ball.WorldPosition.Y > 10)
                        {
                            curPlayer.FSM.ChangeState(HB_State_Idle.Instance);
                        }
                        // Ends this player's pass, so the attack rolls further down never run in
                        // this case.
                        continue;
                    }

                    // An opponent holds the ball, and the carrier's distance from this player's
                    // home goal picks the behaviour. Over 15 the player holds a defence region,
                    // under 10 it chases the carrier, and from 10 to 15 it guards a point between
                    // carrier and goal.
                    if (HB_GameManager.Instance.Ball.Owner is HB_Player &&
                        (HB_GameManager.Instance.Ball.Owner as HB_Player).TeamAssociation != curPlayer.TeamAssociation)
                    {
                        if (Vector3.Distance(curPlayer.HomeGoal.WorldPosition, HB_GameManager.Instance.Ball.Owner.WorldPosition) >
                            15)
                        {
                            if (RegionCheckLimiter > RegionCheckTime)
                            {
                                curPlayer.RegionNumber = curPlayer.ActionRandomizer.Next(4);
                                curPlayer.HomeRegion =
                                    HB_Regions.Instance.Regions[curPlayer.DefenceRegions[curPlayer.RegionNumber]];
                            }
                            curPlayer.Direction = curPlayer.HomeRegion.Center;
                            HB_HiveMind.Instance.Distance =
                                Vector3.Distance(curPlayer.WorldPosition, curPlayer.HomeRegion.Center);
                            // The arrival radius here is 2.5, wider than the 1 unit used when the
                            // ball sits in a goal.
                            if (HB_HiveMind.Instance.Distance < 2.5f)
                                curPlayer.FSM.ChangeState(HB_State_Idle.Instance);
                            else
                                curPlayer.FSM.ChangeState(HB_State_Move.Instance);
                        }
                        else if (HB_GameManager.Instance.Ball.Owner is HB_Player &&
                            Vector3.Distance((HB_GameManager.Instance.Ball.Owner as HB_Player).WorldPosition, curPlayer.HomeGoal.WorldPosition) < 10)
                        {
                            // Move is set before Distance is measured, then set again, or replaced
                            // by Idle once the player is within 0.5 of the carrier.
                            curPlayer.Direction = HB_GameManager.Instance.Ball.Owner.WorldPosition;
                            curPlayer.FSM.ChangeState(HB_State_Move.Instance);
                            HB_HiveMind.Instance.Distance = Vector3.Distance(curPlayer.WorldPosition, HB_GameManager.Instance.Ball.Owner.WorldPosition);

                            if (HB_HiveMind.Instance.Distance < 0.5f)
                                curPlayer.FSM.ChangeState(HB_State_Idle.Instance);
                            else
                                curPlayer.FSM.ChangeState(HB_State_Move.Instance);
                        }
                        else
                        {
                            // The guard point is refreshed only after GuardTimer passes 0.5;
                            // between refreshes the player keeps aiming at the last point even if
                            // the carrier moves.
                            if (GuardTimer > 0.5f)
                            {
                                // Point 70% of the way from the carrier to the home goal: a
                                // carrier at (0,0,0) and a goal at (10,0,0) give (7,0,0).
                                // GuardTimer is reset here, so another guarding player in the same
                                // pass reuses this point.
                                GoalieDirection = HB_GameManager.Instance.Ball.Owner.WorldPosition +
                                                    (curPlayer.HomeGoal.WorldPosition -
                                                     HB_GameManager.Instance.Ball.Owner.WorldPosition) * 0.7f;
                                GuardTimer = 0f;
                            }

                            curPlayer.Direction = GoalieDirection;
                            HB_HiveMind.Instance.Distance =
                                Vector3.Distance(curPlayer.WorldPosition, GoalieDirection);

                            // Moves while more than 2 units from the guard point and idles at 2 or
                            // less.
                            if (HB_HiveMind.Instance.Distance > 2f)
                                curPlayer.FSM.ChangeState(HB_State_Move.Instance);
                            else
                                curPlayer.FSM.ChangeState(HB_State_Idle.Instance);
                        }
                    }
                    else if (HB_GameManager.Instance.Ball.Owner is HB_Player &&
                    (HB_GameManager.Instance.Ball.Owner as HB_Player).TeamAssociation == curPlayer.TeamAssociation)
                    {
                        // A teammate holds the ball. On a region check, each other teammate not
                        // carrying it sets this player's region: from five AttackRegionsUp entries
                        // if that teammate has Z > 0, or five AttackRegionsDown entries if Z < 0.
                        // A later teammate overwrites an earlier pick, and a teammate at exactly Z
                        // = 0 changes nothing.
                        if (RegionCheckLimiter > RegionCheckTime)
                        {
                            foreach (HB_Player TeamMate in curPlayer.TeamMates)
                            {
                                if (TeamMate != curPlayer)
                                {
                                    if (TeamMate.WorldPosition.Z > 0f &&
                                        TeamMate != HB_GameManager.Instance.Ball.Owner)
                                    {
                                        curPlayer.RegionNumber = curPlayer.ActionRandomizer.Next(5);
                                        curPlayer.HomeRegion =
                                            HB_Regions.Instance.Regions[curPlayer.AttackRegionsUp[curPlayer.RegionNumber]];
                                    }
                                    else if (TeamMate.WorldPosition.Z < 0f &&
                                        TeamMate != HB_GameManager.Instance.Ball.Owner)
                                    {
                                        curPlayer.RegionNumber = curPlayer.ActionRandomizer.Next(5);
                                        curPlayer.HomeRegion =
                                            HB_Regions.Instance.Regions[curPlayer.AttackRegionsDown[curPlayer.RegionNumber]];
                                    }
                                }
                            }
                        }

                        // Heads for the region centre whether or not it was re-picked.
                        curPlayer.Direction = curPlayer.HomeRegion.Center;
                        HB_HiveMind.Instance.Distance =
                            Vector3.Distance(curPlayer.WorldPosition, curPlayer.HomeRegion.Center);
                        // Idles within 0.5; no continue follows, so this case also reaches the
                        // final block of push rolls below.
                        if (HB_HiveMind.Instance.Distance < 0.5f)
                            curPlayer.FSM.ChangeState(HB_State_Idle.Instance);
                        else
                            curPlayer.FSM.ChangeState(HB_State_Move.Instance);
                    }

                    //Attempt Attack         
                    if (HB_GameManager.Instance.Ball.Owner is HB_Player &&
                        (HB_GameManager.Instance.Ball.Owner as HB_Player).TeamAssociation != curPlayer.TeamAssociation)
                    {
                        // Runs again when an opponent holds the ball, after the movement choice
                        // above, so any successful roll calls ChangeState after that Move or Idle
                        // call.
                        List<HB_Player> nearPlayers = HB_HiveMind.Instance.GetPlayersInRadius(2.5f, curPlayer.WorldPosition);

                        foreach (HB_Player enemyPlayer in nearPlayers)
                        {
                            // Entries are filtered to the opposing team here. Each enemy farther
                            // than 0.5 gets a 0.0075 chance per call to start Smash, four times in
                            // five, or Tackle.
                            if (enemyPlayer.TeamAssociation != curPlayer.TeamAssociation &&
                                curPlayer.ActionRandomizer.NextDouble() < .0075 &&
                                Vector3.Distance(curPlayer.WorldPosition, enemyPlayer.WorldPosition) > 0.5f)
                            {

                                if (curPlayer.ActionRandomizer.Next(5) > 0)
                                    curPlayer.FSM.ChangeState(HB_State_Smash.Instance);
                                else
                                    curPlayer.FSM.ChangeState(HB_State_Tackle.Instance);
                            }
                            // Pull takes two fresh draws: the first must exceed 0.0075 and the
                            // second must fall below 0.0125. That is about 0.9925 × 0.0125 ≈ 1.24%
                            // per enemy per call, drawn apart from the smash roll above.
                            if (enemyPlayer.TeamAssociation != curPlayer.TeamAssociation &&
                                curPlayer.ActionRandomizer.NextDouble() > .0075 &&
                                curPlayer.ActionRandomizer.NextDouble() < .0125)
                            {

                                curPlayer.FSM.ChangeState(HB_State_Pull.Instance);
                            }
                        }
                        // Ends the pass so that the push rolls below are not made as well.
                        continue;
                    }

                    {
                        // Reached when no case above ended the pass, such as when a teammate holds
                        // the ball. The smash and tackle odds match those above, but the second
                        // roll starts a Push instead of a Pull.
                        List<HB_Player> nearPlayers = HB_HiveMind.Instance.GetPlayersInRadius(2.5f, curPlayer.WorldPosition);

                        foreach (HB_Player enemyPlayer in nearPlayers)
                        {
                            if (enemyPlayer.TeamAssociation != curPlayer.TeamAssociation &&
                                curPlayer.ActionRandomizer.NextDouble() < .0075 &&
                                Vector3.Distance(curPlayer.WorldPosition, enemyPlayer.WorldPosition) > 0.5f)
                            {

                                if (curPlayer.ActionRandomizer.Next(5) > 0)
                                    curPlayer.FSM.ChangeState(HB_State_Smash.Instance);
                                else
                                    curPlayer.FSM.ChangeState(HB_State_Tackle.Instance);
                            }
                            if (enemyPlayer.TeamAssociation != curPlayer.TeamAssociation &&
                                curPlayer.ActionRandomizer.NextDouble() > .0075 &&
                                curPlayer.ActionRandomizer.NextDouble() < .0125)
                            {
                                curPlayer.FSM.ChangeState(HB_State_Push.Instance);
                            }
                        }
                    }

                }
            }

        }


        /// <summary>
        /// Rewinds the region timer only once it has passed the threshold, so every Update between
        /// that point and this call re-picks regions; calling it earlier leaves the timer running.
        /// </summary>
        public override void RegionCheck()
        {
            if (RegionCheckLimiter > RegionCheckTime)
                RegionCheckLimiter = 0.0f;
        }


        public override void UpdateTimers(float dt)
        {
            // Both timers keep growing until RegionCheck or the guard branch resets them.
            RegionCheckLimiter += dt;
            GuardTimer += dt;
        }
    }
}
