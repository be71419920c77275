/*
 * Per-frame team AI state that gives each living AI player an FSM state (Idle, Move, Push, Pull,
 * Smash or Tackle) and a Direction, based on whether a goal holds the ball, the ball is loose, or
 * a teammate or an opponent owns it. Within a team, the player nearest the ball chases or escorts
 * it, the player nearest the home goal guards, and the rest walk to randomly chosen regions.
 * Random region re-picks only happen while RegionCheckLimiter exceeds RegionCheckTime:
 * UpdateTimers grows the limiter and RegionCheck resets it, so that window is shared by every
 * player processed through this instance. HB_HiveMind.Instance.Distance is overwritten as scratch
 * space for each distance check.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Belvavio.Engine;

namespace Belvavio.Hammerball
{
	/// <summary>
	/// Hodge podge of HB AI attempts
	/// </summary>
	public class HB_State_3v3_2AI : HB_AI_State
	{
		/// <summary>
		/// The re-pick period and the running limiter both start at the hive mind's timer value, so
		/// the window is closed at first and opens once UpdateTimers has added any positive dt.
		/// </summary>
		private float RegionCheckTime = HB_HiveMind.Instance.RegionCheckTimer;
		private float RegionCheckLimiter = HB_HiveMind.Instance.RegionCheckTimer;
		/// <summary>
		/// Guard target point, shared by every guarding player that uses this instance and
		/// refreshed at most every half second through GuardTimer.
		/// </summary>
		private Vector3 GoalieDirection = Vector3.Zero;
		private float GuardTimer = 0.0f;

		#region Singleton implementation
		public HB_State_3v3_2AI() { }

		//
		// Make the instance a lazy property
		//
		private static HB_State_3v3_2AI instance = null;

		/// <summary>
		/// Created on first access and reused afterwards; the constructor is public, so separately
		/// created instances have their own timers.
		/// </summary>
		public static HB_State_3v3_2AI Instance
		{
			get {
				if (instance != null) return instance;
				return instance = new HB_State_3v3_2AI();
			}
		}
		#endregion
		#region override methods
		/// <summary>
		/// Processes to do upon FSM activation
		/// </summary>
		public override void Activate()
		{

		} // End Activate()

		/// <summary>
		/// Processes to do upon FSM de-activation
		/// </summary>
		public override void Deactivate()
		{

		} // End Deactivate()

		/// <summary>
		/// Main update of this FSM
		/// </summary>
		/// <param name="dt">Update delta time</param>
		/// <param name="TeamList">Players to update</param>
		public override void Update(float dt, List<HB_Player> TeamList)
		{
			foreach (HB_Player player in TeamList)
			{
				// Only AI-controlled players that are not dead are steered; everyone else in
				// TeamList is left untouched.
				if (player.controllerType == ControllerType.AI && player.Dead == false)
				{
					// While either goal holds the ball, every AI player not in Aww or Cheer is sent to Idle.
					if (HB_GameManager.Instance.GoalList[0].BallPresent || HB_GameManager.Instance.GoalList[1].BallPresent)
					{
						// Players in Aww, Cheer or Idle keep their current state.
						if ((player.FSM.CurrentState != HB_State_Aww.Instance
							&& player.FSM.CurrentState != HB_State_Cheer.Instance)
							&& player.FSM.CurrentState != HB_State_Idle.Instance)
						{
							player.FSM.ChangeState(HB_State_Idle.Instance);
						}
					}
					#region loose ball
					else if (HB_GameManager.Instance.Ball.Owner == HB_GameManager.Instance.Ball && HB_GameManager.Instance.Ball.GhostMode == false)
					{
						// Ground-level ball; above 10 everyone idles, and at exactly 10 neither
						// branch runs, so states stay as they were.
						if (HB_GameManager.Instance.Ball.WorldPosition.Y < 10)
						{
							#region shoot
							// A player stays closest unless a teammate is strictly nearer the
							// ball, so equal distances can leave two closest players; the player
							// itself is skipped in the loop.
							bool closest = true;

							foreach (HB_Player teamMate in player.TeamMates)
							{

								if (teamMate == HB_GameManager.Instance.Ball.Owner)
								{
									closest = false;
									break;
								}
								if (teamMate != player)
								{
									if (Vector3.Distance(teamMate.WorldPosition, HB_GameManager.Instance.Ball.WorldPosition) <
										Vector3.Distance(player.WorldPosition, HB_GameManager.Instance.Ball.WorldPosition))
									{
										closest = false;
									}
								}
							}
							if (closest)
							{
								player.Direction = HB_GameManager.Instance.Ball.WorldPosition;
								// Measured on the X-Z plane, ignoring height, so a player directly
								// under the ball counts as arrived.
								HB_HiveMind.Instance.Distance = Vector3.Distance(new Vector3(player.WorldPosition.X, 0, player.WorldPosition.Z), new Vector3(HB_GameManager.Instance.Ball.WorldPosition.X, 0, HB_GameManager.Instance.Ball.WorldPosition.Z));
								if (HB_HiveMind.Instance.Distance < 1.0f)
								{
									player.FSM.ChangeState(HB_State_Idle.Instance);
								}
								else
								{
									player.FSM.ChangeState(HB_State_Move.Instance);
								}
							}
							else
							{
								// Ball at X > 0 sends Blue to one of the first 9 AttackRegions and
								// Red to one of the first 4 DefenceRegions; X <= 0 swaps the
								// roles.
								if (RegionCheckLimiter > RegionCheckTime)
								{
									if (HB_GameManager.Instance.Ball.WorldPosition.X > 0)
									{

										if (player.TeamAssociation == TeamEnum.BLUE)
										{
											player.HomeRegion = HB_Regions.Instance.Regions[player.AttackRegions[player.ActionRandomizer.Next(9)]];
										}
										else
										{
											player.HomeRegion = HB_Regions.Instance.Regions[player.DefenceRegions[player.ActionRandomizer.Next(4)]];
										}
										player.Direction = player.HomeRegion.Center;

									}
									else
									{
										if (player.TeamAssociation == TeamEnum.BLUE)
										{
											player.HomeRegion = HB_Regions.Instance.Regions[player.DefenceRegions[player.ActionRandomizer.Next(4)]];
										}
										else
										{
											player.HomeRegion = HB_Regions.Instance.Regions[player.AttackRegions[player.ActionRandomizer.Next(9)]];
										}
										player.Direction = player.HomeRegion.Center;
									}

								}
							}
							if (!closest)
							{
								// Non-closest players keep walking toward whatever HomeRegion they
								// already had when the re-pick window is closed.
								HB_HiveMind.Instance.Distance = Vector3.Distance(player.WorldPosition, player.HomeRegion.Center);
								if (HB_HiveMind.Instance.Distance < 1.0f)
								{
									player.FSM.ChangeState(HB_State_Idle.Instance);
								}
								else
								{
									player.FSM.ChangeState(HB_State_Move.Instance);
								}
							}

							#region kicking?
							// Requested after the Idle or Move change above, for a player within 2
							// of an uncarried ball and within 5 of their own goal; a 25% roll then
							// gates the push.
							if (Vector3.Distance(
									HB_GameManager.Instance.Ball.WorldPosition,
									player.WorldPosition
									) < 2.0f
								&& Vector3.Distance(
									player.HomeGoal.WorldPosition,
									player.WorldPosition
									) < 5.0f
								&& !HB_GameManager.Instance.Ball.IsCarried)
							{
								double influence = player.ActionRandomizer.NextDouble();

								if (influence < 0.25)
								{
									// chance to push
									if (HB_GameManager.Instance.Ball.LastEffect != BallEffectEnum.NONE)
									{
										if (HB_GameManager.Instance.Ball.LastOwner.TeamAssociation != player.TeamAssociation)
										{
											// serve for their own team
											if (player.WorldPosition.X < HB_GameManager.Instance.Ball.WorldPosition.X)
											{
												// position behind
												if (player.TeamAssociation == TeamEnum.BLUE)
												{
													player.FSM.ChangeState(HB_State_Push.Instance);
												}
											}
											else
											{
												// position in front
												if (player.TeamAssociation == TeamEnum.RED)
												{
													player.FSM.ChangeState(HB_State_Push.Instance);
												}
											}
										}
									}
								}
							}
							#endregion
							#endregion

						}
						else if (HB_GameManager.Instance.Ball.WorldPosition.Y > 10)
						{
							player.FSM.ChangeState(HB_State_Idle.Instance);
						}
					}
					#endregion
					else
					{
						#region player owned
						// Teammate owns the ball: the teammate check marks everyone not yet
						// compared before reaching the owner in TeamMates as non-closest.
						if (HB_GameManager.Instance.Ball.Owner is HB_Player &&
							((HB_GameManager.Instance.Ball.Owner as HB_Player).TeamAssociation == player.TeamAssociation))
						{
							//the ball is on the the same team
							#region same team owner
							// player gets a free pass nomatter what THE CLOSEST teamate on his team had the ball.
							bool closest = true;

							foreach (HB_Player teamMate in player.TeamMates)
							{

								if (teamMate == HB_GameManager.Instance.Ball.Owner)
								{
									closest = false;
									break;
								}
								if (teamMate != player)
								{
									if (Vector3.Distance(teamMate.WorldPosition, HB_GameManager.Instance.Ball.WorldPosition) <
										Vector3.Distance(player.WorldPosition, HB_GameManager.Instance.Ball.WorldPosition))
									{
										closest = false;
									}
								}
							}

							if (closest)
							{
								// close enough to the ball to pay full attention to the ball.
								#region region checks



								if (RegionCheckLimiter > RegionCheckTime)
								{
									// Owner at Z < 0 sends the closest player to one of 5
									// AttackRegionsUp, Z > 0 to AttackRegionsDown, and Z exactly 0
									// keeps the old region.
									if (HB_GameManager.Instance.Ball.Owner.WorldPosition.Z < 0f)
									{
										player.RegionNumber = player.ActionRandomizer.Next(5);
										player.HomeRegion = HB_Regions.Instance.Regions[player.AttackRegionsUp[player.RegionNumber]];
									}
									else if (HB_GameManager.Instance.Ball.Owner.WorldPosition.Z > 0f)
									{
										player.RegionNumber = player.ActionRandomizer.Next(5);
										player.HomeRegion = HB_Regions.Instance.Regions[player.AttackRegionsDown[player.RegionNumber]];
									}

								}

								#endregion
								player.Direction = player.HomeRegion.Center;


								HB_HiveMind.Instance.Distance = Vector3.Distance(player.WorldPosition, player.HomeRegion.Center);
								if (HB_HiveMind.Instance.Distance < 1.0f)
								{
									player.FSM.ChangeState(HB_State_Idle.Instance);
								}
								else
								{
									player.FSM.ChangeState(HB_State_Move.Instance);
								}
							}
							else
							{
								#region region check

								if (RegionCheckLimiter > RegionCheckTime)
								{
									// Uses the reverse Z mapping from the closest player, so
									// helpers spread to the other side from it.
									if (HB_GameManager.Instance.Ball.Owner.WorldPosition.Z > 0f)
									{
										player.RegionNumber = player.ActionRandomizer.Next(5);
										player.HomeRegion = HB_Regions.Instance.Regions[player.AttackRegionsUp[player.RegionNumber]];
									}
									else if (HB_GameManager.Instance.Ball.Owner.WorldPosition.Z < 0f)
									{
										player.RegionNumber = player.ActionRandomizer.Next(5);
										player.HomeRegion = HB_Regions.Instance.Regions[player.AttackRegionsDown[player.RegionNumber]];
									}
								}

								#endregion
								player.Direction = player.HomeRegion.Center;
								HB_HiveMind.Instance.Distance = Vector3.Distance(player.WorldPosition, player.HomeRegion.Center);
								if (HB_HiveMind.Instance.Distance < 1.0f)
								{
									player.FSM.ChangeState(HB_State_Idle.Instance);
								}
								else
								{
									player.FSM.ChangeState(HB_State_Move.Instance);
								}
							}
							#endregion
						}
						else if (HB_GameManager.Instance.Ball.Owner is HB_Player &&
							((HB_GameManager.Instance.Ball.Owner as HB_Player).TeamAssociation != player.TeamAssociation))
						{

							// check if you are closest to the ball on your team.
							#region different team owner
							bool closest = true;
							foreach (HB_Player teamMate in player.TeamMates)
							{
								if (teamMate == HB_GameManager.Instance.Ball.Owner)
								{
									closest = false;
									break;
								}
								if (teamMate != player)
								{
									if (Vector3.Distance(teamMate.WorldPosition, HB_GameManager.Instance.Ball.WorldPosition) <
										Vector3.Distance(player.WorldPosition, HB_GameManager.Instance.Ball.WorldPosition))
									{
										closest = false;
									}
								}
							}


							// Guard is true for the player no teammate beats on distance to the
							// home goal; ties leave several guards.
							bool guard = true;

							foreach (HB_Player teamMate in player.TeamMates)
							{
								if (teamMate != player)
								{
									if (Vector3.Distance(teamMate.WorldPosition, player.HomeGoal.WorldPosition) <
										Vector3.Distance(player.WorldPosition, player.HomeGoal.WorldPosition))
									{
										guard = false;
									}
								}
							}

							// check if its the closest, if so go to it.
							if (closest)
							{
								// pay attention to it aggressively
								player.Direction = HB_GameManager.Instance.Ball.Owner.WorldPosition;

								HB_HiveMind.Instance.Distance = Vector3.Distance(player.WorldPosition, HB_GameManager.Instance.Ball.Owner.WorldPosition);
								// The nearby hit attempt only runs while the re-pick window is
								// closed, within 1 of the owner.
								if (HB_HiveMind.Instance.Distance < 1.0f && RegionCheckTime > RegionCheckLimiter)
								{
									foreach (HB_Player target in HB_GameManager.Instance.PlayerList)
									{
										if (target.TeamAssociation != player.TeamAssociation)
										{
											// Each opponent is checked against a range of 2 plus
											// up to 0.5 either way (1.5 to 2.5), a 1-in-20 roll,
											// and a minimum gap of 0.5.
											if (Vector3.Distance(player.WorldPosition, target.WorldPosition) < 2f + ((float)player.ActionRandomizer.NextDouble() * 2f - 1) * .5f
												&& player.ActionRandomizer.Next(20) < 1
												&& Vector3.Distance(player.WorldPosition, target.WorldPosition) > .5f)
											{
												// Next(5) > 0 holds for 4 of its 5 values, so Smash
												// is chosen four times as often as Tackle.
												if (player.ActionRandomizer.Next(5) > 0)
												{
													player.FSM.ChangeState(HB_State_Smash.Instance);
												}
												else
												{
													player.FSM.ChangeState(HB_State_Tackle.Instance);
												}
											}
										}
									}

								}
								else
								{
									// While the window is open, a chasing player that is not yet
									// within 1 gets no new state this frame.
									if (RegionCheckTime > RegionCheckLimiter)
									{
										player.FSM.ChangeState(HB_State_Move.Instance);
									}
								}
							}
							else if (guard == true && closest == false)
							{
								// secondly the closest player to the goal should guard the goal.
								if (Vector3.Distance(player.HomeGoal.WorldPosition, HB_GameManager.Instance.Ball.Owner.WorldPosition) > 15f)
								{
									// ball is too far away so go back to your lane
									if (RegionCheckLimiter > RegionCheckTime)
									{
										player.RegionNumber = player.ActionRandomizer.Next(4);
										player.HomeRegion = HB_Regions.Instance.Regions[player.DefenceRegions[player.RegionNumber]];
									}
									player.Direction = player.HomeRegion.Center;
									HB_HiveMind.Instance.Distance = Vector3.Distance(player.WorldPosition, player.HomeRegion.Center);
									if (HB_HiveMind.Instance.Distance < 1.0f)
									{
										player.FSM.ChangeState(HB_State_Idle.Instance);
									}
									else
									{
										player.FSM.ChangeState(HB_State_Move.Instance);
									}
								}
								else if (Vector3.Distance((HB_GameManager.Instance.Ball.Owner as HB_Player).WorldPosition, player.HomeGoal.WorldPosition) < 10)
								{
									// if between our goal and 10m from it, move towards it now.
									if (RegionCheckLimiter > RegionCheckTime)
									{
										// The chase target is refreshed only during a re-pick
										// window, so between windows the player follows an older
										// owner position.
										player.Direction = HB_GameManager.Instance.Ball.Owner.WorldPosition;
									}
									HB_HiveMind.Instance.Distance = Vector3.Distance(player.WorldPosition, HB_GameManager.Instance.Ball.Owner.WorldPosition);
									if (HB_HiveMind.Instance.Distance < 1.0f)
									{
										player.FSM.ChangeState(HB_State_Idle.Instance);
									}
									else
									{
										player.FSM.ChangeState(HB_State_Move.Instance);
									}
								}
								else
								{
									// Position between the player and the goal x amount towards the player.
									if (GuardTimer > .5f)
									{
										// Point 70% of the way from the owner to the goal: owner
										// at (0,0,0) and goal at (10,0,0) give (7,0,0).
										GoalieDirection = (HB_GameManager.Instance.Ball.Owner.WorldPosition + (player.HomeGoal.WorldPosition - HB_GameManager.Instance.Ball.Owner.WorldPosition) * .7f);
										GuardTimer = 0f;
									}
									player.Direction = GoalieDirection;
									HB_HiveMind.Instance.Distance = Vector3.Distance(player.WorldPosition, GoalieDirection);
									// The guard only moves when more than 2 from the covering
									// point, which stops jitter around it.
									if (HB_HiveMind.Instance.Distance > 2f)
									{
										player.FSM.ChangeState(HB_State_Move.Instance);
									}
									else
									{
										player.FSM.ChangeState(HB_State_Idle.Instance);
									}
								}
							}
							else if (closest == false && guard == false)
							{
								// if the player isn't the closest to the goal or the ball sweep the field
								if (RegionCheckLimiter > RegionCheckTime)
								{
									// Sweepers use the same 4 defence regions; a distance of
									// exactly 1 counts as arrived here.
									player.RegionNumber = player.ActionRandomizer.Next(4);
									player.HomeRegion = HB_Regions.Instance.Regions[player.DefenceRegions[player.RegionNumber]];
								}
								player.Direction = player.HomeRegion.Center;
								HB_HiveMind.Instance.Distance = Vector3.Distance(player.WorldPosition, player.HomeRegion.Center);
								if (HB_HiveMind.Instance.Distance > 1.0f)
								{
									player.FSM.ChangeState(HB_State_Move.Instance);
								}
								else
								{
									player.FSM.ChangeState(HB_State_Idle.Instance);
								}
							}
							#endregion



						}

						#endregion
						// Runs after the positioning above, and can override it with a contact
						// move for any opponent within 2.5.
						if (HB_GameManager.Instance.Ball.Owner is HB_Player &&
						((HB_GameManager.Instance.Ball.Owner as HB_Player).TeamAssociation != player.TeamAssociation))
						{
							#region play interactions
							// this has the range of 2.5f
							List<HB_Player> possibleTargets = HB_HiveMind.Instance.GetPlayersInRadius(2.5f, player.WorldPosition);

							foreach (HB_Player possibleTarget in possibleTargets)
							{
								// About a 0.75% chance per nearby opponent per frame, ignoring
								// opponents closer than 0.5.
								if (possibleTarget.TeamAssociation != player.TeamAssociation &&
								   player.ActionRandomizer.NextDouble() < .00750
								   && Vector3.Distance(player.WorldPosition, possibleTarget.WorldPosition) > .50f
									)
								{
									if (player.ActionRandomizer.Next(5) > 0)
									{
										player.FSM.ChangeState(HB_State_Smash.Instance);
									}
									else
									{
										player.FSM.ChangeState(HB_State_Tackle.Instance);
									}
								}
								// Two separate random draws; Pull needs the first above 0.0075 and
								// the second below 0.0125.
								if (possibleTarget.TeamAssociation != player.TeamAssociation &&
								   player.ActionRandomizer.NextDouble() > .00750
								   &&
								   player.ActionRandomizer.NextDouble() < .01250)
								{
									player.FSM.ChangeState(HB_State_Pull.Instance);
								}
							}
							#endregion

						}
						else
						{
							#region loose ball interactions
							List<HB_Player> possibleTargetsLooseBall = HB_HiveMind.Instance.GetPlayersInRadius(2.5f, player.WorldPosition);

							foreach (HB_Player possibleTarget in possibleTargetsLooseBall)
							{
								if (possibleTarget.TeamAssociation != player.TeamAssociation &&
									player.ActionRandomizer.NextDouble() < .00750
									&& Vector3.Distance(player.WorldPosition, possibleTarget.WorldPosition) > .50f
									 )
								{
									if (player.ActionRandomizer.Next(5) > 0)
									{
										player.FSM.ChangeState(HB_State_Smash.Instance);
									}
									else
									{
										player.FSM.ChangeState(HB_State_Tackle.Instance);
									}
								}
								if (possibleTarget.TeamAssociation != player.TeamAssociation &&
									player.ActionRandomizer.NextDouble() > .00750
									&&
									player.ActionRandomizer.NextDouble() < .01250)
								{
									// Same rolls as the opponent-owned case, but the second one
									// requests Push instead of Pull.
									player.FSM.ChangeState(HB_State_Push.Instance);
								}
							}
							#endregion
						}
					}
				}
			}
		} // End Update()

		public override void RegionCheck()
		{
			// Once the limiter has passed the period, this resets it to zero, closing the re-pick
			// window until UpdateTimers accumulates more than RegionCheckTime again.
			if (RegionCheckLimiter > RegionCheckTime)
			{
				RegionCheckLimiter = 0;
			}
		}

		public override void UpdateTimers(float dt)
		{
			// Both timers only grow here; GuardTimer is reset solely when a guard recomputes its
			// covering point.
			RegionCheckLimiter += dt;
			GuardTimer += dt;
		}
		#endregion
	} // End state
}
