/*
 * Per-tick decision logic for AI-controlled players of one team. Update walks the team list and,
 * for each living AI player, picks the next FSM state and a Direction from where the ball is and
 * who holds it. The top-level cases are a ball sitting in a goal, a loose ball, and a held ball;
 * in the held-ball case, nearby opponents can also set off a random smash, tackle, pull or push. A
 * single shared instance serves every player, so its region-check window, guard timer and guard
 * spot are common to all of them. UpdateTimers advances the timers, and RegionCheck closes the
 * region re-pick window.
 */
namespace Belvavio.Hammerball
{
    using System.Collections.Generic;

    using Microsoft.Xna.Framework;

    public class HB_State_2v2_2AI : HB_AI_State
    {
        // Member vars
        private float RegionCheckTime = HB_HiveMind.Instance.RegionCheckTimer;
        /// <summary>
        /// Both fields start at the hive mind's RegionCheckTimer, so the re-pick window is shut at
        /// first and opens only after UpdateTimers has added time. RegionCheckTime is never changed
        /// afterwards. HB_HiveMind.Instance must exist when this state is first created.
        /// </summary>
        private float RegionCheckLimiter = HB_HiveMind.Instance.RegionCheckTimer;
        /// <summary>
        /// Seconds since the guard spot was last recomputed. Once it passes 0.5 the spot is
        /// refreshed and this is zeroed, for every player the instance updates.
        /// </summary>
        private float GuardTimer = 0;

        private static HB_State_2v2_2AI instance = null;
        public static HB_State_2v2_2AI Instance
        {
            get
            {
                // Created lazily on first access, with no locking; one instance is handed to all
                // callers.
                if (instance == null) instance = new HB_State_2v2_2AI();
                return instance;
            }
        }

        /// <summary>
        /// Guard spot between an opposing carrier and the home goal. It is reused by whichever
        /// defender takes the guard branch until GuardTimer allows a refresh.
        /// </summary>
        private Vector3 GoalieDirection = Vector3.Zero;

        public override void Activate()
        {
            // Only Z is set; X and Y keep their current values, which are zero on first use.
            GoalieDirection.Z = 0.01f;
        }

        public override void Deactivate()
        {
        }

        public override void Update(float dt, List<HB_Player> TeamList)
        {
            // Players are handled one at a time but share this instance's timers and guard spot,
            // so TeamList order decides which player refreshes the guard spot first.
            foreach (HB_Player H in TeamList)
            {
                // The decision clock runs for any player with an AI controller, dead or not,
                // before the alive-and-AI filter below. The pass threshold later compares against
                // it.
                if (H.SceneController is HB_AIController)
                {
                    ((H.SceneController as HB_AIController)).DecisionTimer += dt;
                }
                if (H.controllerType == ControllerType.AI && !H.Dead)
                {
                    // if goal available, idle and celebrate

                    if (HB_GameManager.Instance.GoalList[0].BallPresent || HB_GameManager.Instance.GoalList[1].BallPresent)
                    {
                        // While a ball sits in either goal, a player already in Aww or Cheer is
                        // left there and anyone else goes to Idle.
                        if (H.FSM.CurrentState != HB_State_Aww.Instance && H.FSM.CurrentState != HB_State_Cheer.Instance)
                        {
                            H.FSM.ChangeState(HB_State_Idle.Instance);
                        }
                    }
                    // if ball available, then check if I'm the closest to it or not
                    else if (HB_GameManager.Instance.Ball.Owner == HB_GameManager.Instance.Ball && HB_GameManager.Instance.Ball.GhostMode == false)
                    {
                        //ball on ground
                        if (HB_GameManager.Instance.Ball.WorldPosition.Y < 10)
                        {
                            //checks distance of others team mates and who is closest he will be the one to go after it
                            foreach (HB_Player P in H.TeamMates)
                            {
                                // Each other teammate is compared in turn. Because the test is
                                // strictly less-than, on equal distance neither player chases and
                                // both fall through to region positioning. With more than one
                                // other teammate, the last comparison sets the final state.
                                if (P != H)
                                {
                                    if (Vector3.Distance(H.WorldPosition, HB_GameManager.Instance.Ball.WorldPosition) < Vector3.Distance(P.WorldPosition, HB_GameManager.Instance.Ball.WorldPosition))
                                    {
                                        H.Direction = HB_GameManager.Instance.Ball.WorldPosition;

                                        //if close enough stop else move closer
                                        HB_HiveMind.Instance.Distance = Vector3.Distance(new Vector3(H.WorldPosition.X, 0, H.WorldPosition.Z), new Vector3(HB_GameManager.Instance.Ball.WorldPosition.X, 0, HB_GameManager.Instance.Ball.WorldPosition.Z));
                                        // This 0.5 stop distance is measured on the ground plane,
                                        // with Y zeroed for both points, so a ball slightly above
                                        // the floor still counts as reached.
                                        if (HB_HiveMind.Instance.Distance < 0.5f)
                                        {
                                            H.FSM.ChangeState(HB_State_Idle.Instance);

                                            foreach (HB_Player O in HB_GameManager.Instance.PlayerList)
                                            {
                                                // Standing on the ball, this player may attack an
                                                // opponent within a randomised 1.5 to 2.5 units. The
                                                // chance is 2 in 10 per opponent per tick, and only
                                                // while the compared teammate is more than 0.5 away.
                                                if (O.TeamAssociation != H.TeamAssociation && Vector3.Distance(H.WorldPosition, O.WorldPosition) < 2 + ((float)H.ActionRandomizer.NextDouble() * 2 - 1) * .5f && H.ActionRandomizer.Next(10) < 2 && Vector3.Distance(H.WorldPosition, P.WorldPosition) > 0.5f)
                                                {
                                                    // Next(5) returns 0 to 4, so Smash is picked 4 times
                                                    // in 5 and Tackle once. The proximity attacks
                                                    // further down use the same split.
                                                    if (H.ActionRandomizer.Next(5) > 0)
                                                    {
                                                        H.FSM.ChangeState(HB_State_Smash.Instance);
                                                    }
                                                    else
                                                    {
                                                        H.FSM.ChangeState(HB_State_Tackle.Instance);
                                                    }
                                                }
                                            }//foreach End
                                        }
                                        else
                                        {
                                            H.FSM.ChangeState(HB_State_Move.Instance);
                                        }
                                    }
                                    else
                                    {
                                        // Regions are re-picked only while the window is open.
                                        // With the ball at negative X, BLUE draws one of 4 defence
                                        // regions and RED one of 9 attack regions; at zero or
                                        // positive X the roles swap. With the window shut,
                                        // HomeRegion and Direction keep their previous values.
                                        if (HB_GameManager.Instance.Ball.WorldPosition.X < 0 && RegionCheckLimiter > RegionCheckTime)
                                        {
                                            if (H.TeamAssociation == TeamEnum.BLUE)
                                            {
                                                H.HomeRegion = HB_Regions.Instance.Regions[H.DefenceRegions[H.ActionRandomizer.Next(4)]];
                                            }
                                            else
                                            {
                                                H.HomeRegion = HB_Regions.Instance.Regions[H.AttackRegions[H.ActionRandomizer.Next(9)]];
                                            }
                                            H.Direction = H.HomeRegion.Center;
                                        }
                                        else if (RegionCheckLimiter > RegionCheckTime)
                                        {
                                            if (H.TeamAssociation == TeamEnum.BLUE)
                                            {
                                                H.HomeRegion = HB_Regions.Instance.Regions[H.AttackRegions[H.ActionRandomizer.Next(9)]];
                                            }
                                            else
                                            {
                                                H.HomeRegion = HB_Regions.Instance.Regions[H.DefenceRegions[H.ActionRandomizer.Next(4)]];
                                            }
                                            H.Direction = H.HomeRegion.Center;
                                        }
                                        //checks if player is close to region stop if not move to that region
                                        HB_HiveMind.Instance.Distance = Vector3.Distance(H.WorldPosition, H.HomeRegion.Center);
                                        // The Idle/Move choice runs every tick, even when no
                                        // region was re-picked, using whatever HomeRegion the
                                        // player already has.
                                        if (HB_HiveMind.Instance.Distance < 1f)
                                        {
                                            H.FSM.ChangeState(HB_State_Idle.Instance);
                                        }
                                        else
                                        {
                                            H.FSM.ChangeState(HB_State_Move.Instance);
                                        }
                                    }
                                }

                            }
                            //checks distance from player to ball and own goal if close tries to pickpocket! :D
                            if (Vector3.Distance(HB_GameManager.Instance.Ball.WorldPosition, H.WorldPosition) < 2 && Vector3.Distance(H.HomeGoal.WorldPosition, H.WorldPosition) < 5f && !HB_GameManager.Instance.Ball.IsCarried)
                            {
                                //try to make contact with ball

                                //only if last owner was enemy and team is shooting towards wrong goal
                                double P = H.ActionRandomizer.NextDouble();
                                // This runs after the teammate loop and can override its state. A
                                // player within 2 of the loose ball and within 5 of its own goal
                                // gets a 25% draw, which counts only if the ball's LastEffect is
                                // not NONE and it was last held by the other side. BLUE pushes
                                // when at lower X than the ball, RED when at equal or higher X.
                                if (P < 0.25 && HB_GameManager.Instance.Ball.LastEffect != BallEffectEnum.NONE && HB_GameManager.Instance.Ball.LastOwner.TeamAssociation != H.TeamAssociation)
                                {
                                    if (H.WorldPosition.X < HB_GameManager.Instance.Ball.WorldPosition.X)
                                    {
                                        if (H.TeamAssociation == TeamEnum.BLUE)
                                        {
                                            H.FSM.ChangeState(HB_State_Push.Instance);
                                        }
                                    }
                                    else
                                    {
                                        if (H.TeamAssociation == TeamEnum.RED)
                                        {
                                            H.FSM.ChangeState(HB_State_Push.Instance);
                                        }
                                    }
                                }
                            }

                        }
                        //ball airborne idle till it come down
                        else if (HB_GameManager.Instance.Ball.WorldPosition.Y > 10)
                        {
                            // Above 10 the player idles. A ball at exactly Y = 10 matches neither
                            // branch, so the state is left unchanged this tick.
                            H.FSM.ChangeState(HB_State_Idle.Instance);
                        }

                    }
                    else
                    {
                        // if a team mate has it, move up beside him, pass or shoot, else take an attack region
                        if (HB_GameManager.Instance.Ball.Owner is HB_Player && (HB_GameManager.Instance.Ball.Owner as HB_Player).TeamAssociation == H.TeamAssociation)
                        {
                            // These side checks come before the owner check, so even the carrier
                            // is sent toward its home goal when on that side: RED at greater X
                            // than its home goal, BLUE at lesser. Direction becomes the vector to
                            // the home goal with Z shifted by 4 either way on a coin flip.
                            if (H.TeamAssociation == TeamEnum.RED && H.WorldPosition.X > H.HomeGoal.WorldPosition.X)
                            {
                                if (H.ActionRandomizer.Next(2) > 0)
                                {
                                    H.Direction = H.HomeGoal.WorldPosition - H.WorldPosition;
                                    H.Direction = new Vector3(H.Direction.X, H.Direction.Y, H.Direction.Z - 4);
                                }
                                else
                                {
                                    H.Direction = H.HomeGoal.WorldPosition - H.WorldPosition;
                                    H.Direction = new Vector3(H.Direction.X, H.Direction.Y, H.Direction.Z + 4);
                                }
                                H.FSM.ChangeState(HB_State_Move.Instance);
                            }
                            else if (H.TeamAssociation == TeamEnum.BLUE && H.WorldPosition.X < H.HomeGoal.WorldPosition.X)
                            {
                                if (H.ActionRandomizer.Next(2) > 0)
                                {
                                    H.Direction = H.HomeGoal.WorldPosition - H.WorldPosition;
                                    H.Direction = new Vector3(H.Direction.X, H.Direction.Y, H.Direction.Z - 4);
                                }
                                else
                                {
                                    H.Direction = H.HomeGoal.WorldPosition - H.WorldPosition;
                                    H.Direction = new Vector3(H.Direction.X, H.Direction.Y, H.Direction.Z + 4);
                                }
                                H.FSM.ChangeState(HB_State_Move.Instance);
                            }
                            else if (HB_GameManager.Instance.Ball.Owner == H)
                            {
                                // The carrier aims at each living teammate at lower X (RED) or
                                // higher X (BLUE). A pass fires once DecisionTimer reaches
                                // DecisionLimit plus 0 to DecisionRandAdd-1 tenths. For example, a
                                // limit of 1 with DecisionRandAdd of 5 gives a threshold from 1.0
                                // to 1.4.
                                if (H.TeamAssociation == TeamEnum.RED)
                                {
                                    foreach (HB_Player P in H.TeamMates)
                                    {
                                        if (P != H)
                                        {
                                            if (P.WorldPosition.X < H.WorldPosition.X)
                                            {
                                                if (!P.Dead)
                                                {
                                                    H.Direction = P.WorldPosition - H.WorldPosition;

                                                    if ((H.SceneController as HB_AIController).DecisionTimer >= (H.SceneController as HB_AIController).DecisionLimit + H.ActionRandomizer.Next((H.SceneController as HB_AIController).DecisionRandAdd) * 0.1f)
                                                    {
                                                        H.FSM.ChangeState(HB_State_Pass.Instance);
                                                    }
                                                }
                                            }

                                        }
                                    }
                                }
                                if (H.TeamAssociation == TeamEnum.BLUE)
                                {
                                    foreach (HB_Player P in H.TeamMates)
                                    {
                                        if (P != H)
                                        {
                                            if (P.WorldPosition.X > H.WorldPosition.X)
                                            {
                                                if (!P.Dead)
                                                {
                                                    H.Direction = P.WorldPosition - H.WorldPosition;
                                                    if ((H.SceneController as HB_AIController).DecisionTimer >= (H.SceneController as HB_AIController).DecisionLimit + H.ActionRandomizer.Next((H.SceneController as HB_AIController).DecisionRandAdd) * 0.1f)
                                                    {
                                                        H.FSM.ChangeState(HB_State_Pass.Instance);
                                                    }
                                                }
                                            }

                                        }
                                    }
                                }
                                // This goal check follows the pass check every tick, so a re-aim
                                // at the enemy goal and a Move or Shoot change come after any Pass
                                // change. Beyond 12 units the carrier moves, under 12 it shoots,
                                // and at exactly 12 neither applies.
                                if (Vector3.Distance(H.EnemyGoal.WorldPosition, H.WorldPosition) > 12)
                                {
                                    H.Direction = H.EnemyGoal.WorldPosition - H.WorldPosition;
                                    H.FSM.ChangeState(HB_State_Move.Instance);
                                }
                                else if (Vector3.Distance(H.EnemyGoal.WorldPosition, H.WorldPosition) < 12)
                                {
                                    H.Direction = H.EnemyGoal.WorldPosition - H.WorldPosition;
                                    H.FSM.ChangeState(HB_State_Shoot.Instance);
                                }
                            }
                            else
                            {
                                // Another teammate holds the ball. During the re-pick window this
                                // player draws one of 4 attack regions: from the upper list when
                                // the carrier's Z is positive, the lower list when negative. At Z
                                // = 0 it keeps its region.
                                if (RegionCheckLimiter > RegionCheckTime)
                                {
                                    if (HB_GameManager.Instance.Ball.Owner.WorldPosition.Z > 0)
                                    {
                                        H.RegionNumber = H.ActionRandomizer.Next(4);
                                        H.HomeRegion = HB_Regions.Instance.Regions[H.AttackRegionsUp[H.RegionNumber]];
                                    }
                                    else if (HB_GameManager.Instance.Ball.Owner.WorldPosition.Z < 0)
                                    {
                                        H.RegionNumber = H.ActionRandomizer.Next(4);
                                        H.HomeRegion = HB_Regions.Instance.Regions[H.AttackRegionsDown[H.RegionNumber]];
                                    }
                                }
                                H.Direction = H.HomeRegion.Center;
                                HB_HiveMind.Instance.Distance = Vector3.Distance(H.WorldPosition, H.HomeRegion.Center);
                                // This arrival radius of 0.5 is tighter than the 1 unit used for
                                // loose-ball positioning.
                                if (HB_HiveMind.Instance.Distance < 0.5f)
                                {
                                    H.FSM.ChangeState(HB_State_Idle.Instance);
                                }
                                else
                                {
                                    H.FSM.ChangeState(HB_State_Move.Instance);
                                }
                            }
                        }

                        // else check if he's close (going after ball) or somewhere random

                        else if (HB_GameManager.Instance.Ball.Owner is HB_Player && (HB_GameManager.Instance.Ball.Owner as HB_Player).TeamAssociation != H.TeamAssociation)
                        {


                            foreach (HB_Player P in H.TeamMates)
                            {
                                if (P != H)
                                {
                                    // Only non-human teammates are compared. If every other
                                    // teammate is human, this player takes none of the actions in
                                    // this branch.
                                    if (P.controllerType != ControllerType.HUMAN)
                                    {
                                        // Whichever of the pair is closer to the opposing carrier
                                        // chases it directly. The other defends according to how
                                        // far the carrier is from the home goal.
                                        if (Vector3.Distance(H.WorldPosition, HB_GameManager.Instance.Ball.Owner.WorldPosition) < Vector3.Distance(P.WorldPosition, HB_GameManager.Instance.Ball.Owner.WorldPosition))
                                        {

                                            H.Direction = HB_GameManager.Instance.Ball.Owner.WorldPosition;
                                            H.FSM.ChangeState(HB_State_Move.Instance);
                                        }
                                        else
                                        {
                                            // With the carrier more than 15 from the home goal,
                                            // the player holds a defence region, re-picked only in
                                            // the window, with a loose 2.5 arrival radius.
                                            if (Vector3.Distance(H.HomeGoal.WorldPosition, HB_GameManager.Instance.Ball.Owner.WorldPosition) > 15f)
                                            {
                                                if (RegionCheckLimiter > RegionCheckTime)
                                                {
                                                    H.RegionNumber = H.ActionRandomizer.Next(4);
                                                    H.HomeRegion = HB_Regions.Instance.Regions[H.DefenceRegions[H.RegionNumber]];
                                                }

                                                H.Direction = H.HomeRegion.Center;
                                                HB_HiveMind.Instance.Distance = Vector3.Distance(H.WorldPosition, H.HomeRegion.Center);
                                                if (HB_HiveMind.Instance.Distance < 2.5f)
                                                {
                                                    H.FSM.ChangeState(HB_State_Idle.Instance);
                                                }
                                                else
                                                {
                                                    H.FSM.ChangeState(HB_State_Move.Instance);
                                                }
                                            }
                                            else if (Vector3.Distance((HB_GameManager.Instance.Ball.Owner as HB_Player).WorldPosition, H.HomeGoal.WorldPosition) < 10f)
                                            {
                                                // With the carrier within 10 of the home goal, the
                                                // player heads straight at it. The first Move is
                                                // followed at once by Idle within 0.5 or by Move
                                                // again, so the later call decides.
                                                H.Direction = HB_GameManager.Instance.Ball.Owner.WorldPosition;
                                                H.FSM.ChangeState(HB_State_Move.Instance);
                                                HB_HiveMind.Instance.Distance = Vector3.Distance(H.WorldPosition, HB_GameManager.Instance.Ball.Owner.WorldPosition);
                                                if (HB_HiveMind.Instance.Distance < 0.5f)
                                                {
                                                    H.FSM.ChangeState(HB_State_Idle.Instance);
                                                }
                                                else
                                                {
                                                    H.FSM.ChangeState(HB_State_Move.Instance);
                                                }
                                            }
                                            else
                                            {
                                                // Carrier between 10 and 15 inclusive from the home
                                                // goal: the guard spot is 70% of the way from
                                                // carrier to goal. With the carrier at the origin
                                                // and the goal at (12, 0, 0), that gives (8.4, 0,
                                                // 0), 3.6 from the goal. Until GuardTimer passes
                                                // 0.5, the stored spot is reused.
                                                if (GuardTimer > 0.5f)
                                                {
                                                    GoalieDirection = HB_GameManager.Instance.Ball.Owner.WorldPosition + (H.HomeGoal.WorldPosition - HB_GameManager.Instance.Ball.Owner.WorldPosition) * 0.7f;
                                                    GuardTimer = 0;
                                                }
                                                H.Direction = GoalieDirection;
                                                HB_HiveMind.Instance.Distance = Vector3.Distance(H.WorldPosition, GoalieDirection);
                                                // Within 2 units of the guard spot counts as in
                                                // position.
                                                if (HB_HiveMind.Instance.Distance > 2)
                                                {
                                                    H.FSM.ChangeState(HB_State_Move.Instance);
                                                }
                                                else
                                                {
                                                    H.FSM.ChangeState(HB_State_Idle.Instance);
                                                }
                                            }

                                        }
                                    }
                                }
                            }

                        }//end if player
                        // These proximity attacks run after the ownership branches whoever holds
                        // the ball, so they can replace the state chosen above.
                        if (HB_GameManager.Instance.Ball.LastOwner.TeamAssociation != H.TeamAssociation)
                        {
                            List<HB_Player> plist = HB_HiveMind.Instance.GetPlayersInRadius(2.5f, H.WorldPosition);
                            foreach (HB_Player p in plist)
                            {
                                Vector3 a = H.LastKnownDirection;
                                Vector3 b = p.WorldPosition - H.WorldPosition;
                                b.Normalize();
                                // d grows as LastKnownDirection points more directly at p. With a
                                // unit facing straight at p it is 1, giving a 1.5% chance per
                                // opponent per tick. When p is behind, d is negative and the draw
                                // can never pass.
                                float d = Vector3.Dot(b, a);

                                if (p.TeamAssociation != H.TeamAssociation && H.ActionRandomizer.NextDouble() < 0.015 * d && Vector3.Distance(H.WorldPosition, p.WorldPosition) > 0.5f)
                                {
                                    if (H.ActionRandomizer.Next(5) > 0)
                                    {
                                        H.FSM.ChangeState(HB_State_Smash.Instance);
                                    }
                                    else
                                    {
                                        H.FSM.ChangeState(HB_State_Tackle.Instance);
                                    }
                                }
                                // These are two separate draws, and the second is taken only if
                                // the first passes, so the chance is about 0.9925 × 0.0125, close
                                // to 1.24% per opponent per tick. Because it comes after the smash
                                // test, it can replace a Smash or Tackle picked for the same
                                // opponent.
                                if (p.TeamAssociation != H.TeamAssociation && H.ActionRandomizer.NextDouble() > 0.0075 && H.ActionRandomizer.NextDouble() < 0.0125)
                                {
                                    H.FSM.ChangeState(HB_State_Pull.Instance);
                                }
                            }
                        }
                        else
                        {
                            List<HB_Player> tlist = HB_HiveMind.Instance.GetPlayersInRadius(2.5f, H.WorldPosition);
                            foreach (HB_Player t in tlist)
                            {
                                // When this player's own side last held the ball, the attack
                                // chance is a flat 0.75% per opponent within 2.5 units, regardless
                                // of facing. The follow-up is Push instead of Pull, with the same
                                // 1.24% odds.
                                if (t.TeamAssociation != H.TeamAssociation && H.ActionRandomizer.NextDouble() < 0.0075 && Vector3.Distance(H.WorldPosition, t.WorldPosition) > 0.5f)
                                {
                                    if (H.ActionRandomizer.Next(5) > 0)
                                    {
                                        H.FSM.ChangeState(HB_State_Smash.Instance);
                                    }
                                    else
                                    {
                                        H.FSM.ChangeState(HB_State_Tackle.Instance);
                                    }
                                }
                                if (t.TeamAssociation != H.TeamAssociation && H.ActionRandomizer.NextDouble() > 0.0075 && H.ActionRandomizer.NextDouble() < 0.0125)
                                {
                                    H.FSM.ChangeState(HB_State_Push.Instance);
                                }
                            }
                        }
                    }
                }
            }
        }

        public override void RegionCheck()
        {
            // The window closes only after the limiter has run past RegionCheckTime. Until then,
            // every player Update handles while the window is open can re-pick its region.
            if (RegionCheckLimiter > RegionCheckTime)
            {
                RegionCheckLimiter = 0;

            }
        }
        public override void UpdateTimers(float dt)
        {
            // UpdateTimers has to be called for the region window ever to open and for the guard
            // spot ever to refresh. Both timers count in the units of dt.
            RegionCheckLimiter += dt;
            GuardTimer += dt; //just reset basicly when checking enemy owner
        }
    }

}
