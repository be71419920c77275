/*
 * Drives team play for AI players. One shared instance is updated each frame with a team list and
 * moves each living AI-controlled player between idle, move, pass, shoot, push, pull, smash and
 * tackle states. The choice follows the ball's situation (in a goal, loose, carried by a teammate,
 * or carried by an opponent) and the player's role: nearest the ball, nearest its own goal, or
 * neither. New home regions are rolled only while RegionCheckLimiter exceeds RegionCheckTime.
 * UpdateTimers advances the limiter and GuardTimer, and RegionCheck closes the window by resetting
 * the limiter.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Belvavio.Hammerball
{
	public class HB_State_3v3_3AI : HB_AI_State
	{
		private float GuardTimer;
		private static HB_State_3v3_3AI instance;
		/// <summary>
		/// Both fields start from the hive mind's timer when the singleton is first built, so they
		/// are equal and the first region window opens after the first positive dt. Like every
		/// field here, they are shared by every player this single instance updates.
		/// </summary>
		private float RegionCheckTime = HB_HiveMind.Instance.RegionCheckTimer;
		private float RegionCheckLimiter = HB_HiveMind.Instance.RegionCheckTimer;
		/// <summary>
		/// This is the goalie target for the guard branch; it is recomputed at most once per 0.5 of
		/// GuardTimer and reused between refreshes.
		/// </summary>
		private Vector3 GoalieDirection = Vector3.Zero;
		
		public static HB_State_3v3_3AI Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new HB_State_3v3_3AI();
				}
				
				return instance;
			}
		}
		
		public override void Activate()
		{
		}
		
		public override void Deactivate()
		{
		}
		
		public override void Update(float dt, List<HB_Player> TeamList)
		{
			foreach (HB_Player p in TeamList)
			{
				// DecisionTimer grows for every AI-controlled player in the list, dead or not, and
				// the carrier's pass test reads it.
				if (p.SceneController is HB_AIController)
				{
					((HB_AIController)p.SceneController).DecisionTimer += dt;
				}
				
				if (p.controllerType == ControllerType.AI && !p.Dead)
				{
					// A ball in either goal idles every AI player except those already in the Aww
					// or Cheer states.
					if (HB_GameManager.Instance.GoalList[0].BallPresent || HB_GameManager.Instance.GoalList[1].BallPresent)
					{
						if (p.FSM.CurrentState != HB_State_Aww.Instance && p.FSM.CurrentState != HB_State_Cheer.Instance)
						{
							p.FSM.ChangeState(HB_State_Idle.Instance);
						}
					}
					else if (HB_GameManager.Instance.Ball.Owner == HB_GameManager.Instance.Ball && !HB_GameManager.Instance.Ball.GhostMode)
					{
						// An Owner equal to the ball itself with ghost mode off is the loose-ball
						// case, and only a ball below height 10 is chased.
						if (HB_GameManager.Instance.Ball.WorldPosition.Y < 10f)
						{
							// closest stays true only for the teammate nearest the ball; the ties
							// favour p, so two equally near teammates can both chase.
							bool closest = true;
							foreach (HB_Player team in p.TeamMates)
							{
								if (team == HB_GameManager.Instance.Ball.Owner)
								{
									closest = false;
									break;
								}
								if (team != p)
								{
									if (Vector3.Distance(team.WorldPosition, HB_GameManager.Instance.Ball.WorldPosition) < Vector3.Distance(p.WorldPosition, HB_GameManager.Instance.Ball.WorldPosition))
									{
										closest = false;
									}
								}
							}
							if (closest)
							{
								p.Direction = HB_GameManager.Instance.Ball.WorldPosition;
								HB_HiveMind.Instance.Distance =Vector3.Distance(
									new Vector3(p.WorldPosition.X, 0f, p.WorldPosition.Z),
									new Vector3(HB_GameManager.Instance.Ball.WorldPosition.X, 0f, HB_GameManager.Instance.Ball.WorldPosition.Z));
								if (HB_HiveMind.Instance.Distance < 1f)
								{
									p.FSM.ChangeState(HB_State_Idle.Instance);
								}
								else
								{
									p.FSM.ChangeState(HB_State_Move.Instance);
								}
							}
							else if (RegionCheckLimiter > RegionCheckTime)
							{
								// In the region window, the ball's X picks attack or defence. For
								// example, a ball at X 3 gives a blue player a random pick from
								// AttackRegions[0..8] and a red player one from
								// DefenceRegions[0..3]; an X of 0 or less swaps them.
								if (HB_GameManager.Instance.Ball.WorldPosition.X > 0f)
								{
									if (p.TeamAssociation == TeamEnum.BLUE)
									{
										p.HomeRegion = HB_Regions.Instance.Regions[p.AttackRegions[p.ActionRandomizer.Next(9)]];
									}
									else
									{
										p.HomeRegion = HB_Regions.Instance.Regions[p.DefenceRegions[p.ActionRandomizer.Next(4)]];
									}
									p.Direction = p.HomeRegion.Center;
								}
								else
								{
									if (p.TeamAssociation == TeamEnum.BLUE)
									{
										p.HomeRegion = HB_Regions.Instance.Regions[p.DefenceRegions[p.ActionRandomizer.Next(4)]];
									}
									else
									{
										p.HomeRegion = HB_Regions.Instance.Regions[p.AttackRegions[p.ActionRandomizer.Next(9)]];
									}
									p.Direction = p.HomeRegion.Center;
								}
							}
							// Players who are not nearest head for their current HomeRegion
							// whether or not the window rolled a new one, and they idle within 1
							// unit of it.
							if (!closest)
							{
								HB_HiveMind.Instance.Distance = Vector3.Distance(p.WorldPosition, p.HomeRegion.Center);
								if (HB_HiveMind.Instance.Distance < 1f)
								{
									p.FSM.ChangeState(HB_State_Idle.Instance);
								}
								else
								{
									p.FSM.ChangeState(HB_State_Move.Instance);
								}
							}
							// A defensive push needs the ball within 2 units, the player within 5
							// of its home goal and the ball not carried. It then also needs a 25%
							// roll and a ball last owned by an opponent whose LastEffect is not
							// NONE.
							if (Vector3.Distance(HB_GameManager.Instance.Ball.WorldPosition, p.WorldPosition) < 2f && Vector3.Distance(p.HomeGoal.WorldPosition, p.WorldPosition) < 5f && !HB_GameManager.Instance.Ball.IsCarried)
							{
								double pushRoll = p.ActionRandomizer.NextDouble();
								if (pushRoll < 0.25 && HB_GameManager.Instance.Ball.LastEffect != BallEffectEnum.NONE && HB_GameManager.Instance.Ball.LastOwner.TeamAssociation != p.TeamAssociation)
								{
									// Blue pushes only when the ball is at a larger X than itself,
									// and red only when the ball is at an equal or smaller X.
									if (p.WorldPosition.X < HB_GameManager.Instance.Ball.WorldPosition.X)
									{
										if (p.TeamAssociation == TeamEnum.BLUE)
										{
											p.FSM.ChangeState(HB_State_Push.Instance);
										}
									}
									else
									{
										if (p.TeamAssociation == TeamEnum.RED)
										{
											p.FSM.ChangeState(HB_State_Push.Instance);
										}
									}
								}
							}
						}
						else if (HB_GameManager.Instance.Ball.WorldPosition.Y > 10f)
						{
							// A ball above 10 idles the player. At exactly 10 neither branch runs,
							// and the state is left unchanged this frame.
							p.FSM.ChangeState(HB_State_Idle.Instance);
						}
					}
					else
					{
						// Here the player's own team has the ball. A red player at greater X than
						// its home goal, or a blue one at smaller X, gets Direction set to goal
						// minus position with Z shifted by 20 either way on a coin flip. For
						// example, goal (0,0,0) and player (5,0,2) give (-5,0,18) or (-5,0,-22).
						// These tests come first, so a carrier on that side is sent this way too.
						if (HB_GameManager.Instance.Ball.Owner is HB_Player && ((HB_Player)HB_GameManager.Instance.Ball.Owner).TeamAssociation == p.TeamAssociation)
						{
							if (p.TeamAssociation == TeamEnum.RED && p.WorldPosition.X > p.HomeGoal.WorldPosition.X)
							{
								if (p.ActionRandomizer.Next(2) > 0)
								{
									p.Direction = p.HomeGoal.WorldPosition - p.WorldPosition;
									p.Direction = new Vector3(p.Direction.X, p.Direction.Y, p.Direction.Z - 20f);
								}
								else
								{
									p.Direction = p.HomeGoal.WorldPosition - p.WorldPosition;
									p.Direction = new Vector3(p.Direction.X, p.Direction.Y, p.Direction.Z + 20f);
								}
								p.FSM.ChangeState(HB_State_Move.Instance);
							}
							else if (p.TeamAssociation == TeamEnum.BLUE && p.WorldPosition.X < p.HomeGoal.WorldPosition.X)
							{
								if (p.ActionRandomizer.Next(2) > 0)
								{
									p.Direction = p.HomeGoal.WorldPosition - p.WorldPosition;
									p.Direction = new Vector3(p.Direction.X, p.Direction.Y, p.Direction.Z - 20f);
								}
								else
								{
									p.Direction = p.HomeGoal.WorldPosition - p.WorldPosition;
									p.Direction = new Vector3(p.Direction.X, p.Direction.Y, p.Direction.Z + 20f);
								}
								p.FSM.ChangeState(HB_State_Move.Instance);
							}
							else if (HB_GameManager.Instance.Ball.Owner == p)
							{
								if (p.TeamAssociation == TeamEnum.RED)
								{
									// A red carrier considers passing only to living teammates at
									// a smaller X, and a blue carrier only to those at a larger X.
									foreach (HB_Player team in p.TeamMates)
									{
										if (team != p)
										{
											if (team.WorldPosition.X < p.WorldPosition.X && !team.Dead)
											{
												p.Direction = team.WorldPosition - p.WorldPosition;
												// A pass is chosen only once DecisionTimer reaches
												// DecisionLimit plus a random bonus in tenths. For
												// example, a limit of 1 with DecisionRandAdd 5 gives
												// a threshold from 1.0 to 1.4.
												if (((HB_AIController)p.SceneController).DecisionTimer >= ((HB_AIController)p.SceneController).DecisionLimit + p.ActionRandomizer.Next(((HB_AIController)p.SceneController).DecisionRandAdd) * 0.1f)
												{
													p.FSM.ChangeState(HB_State_Pass.Instance);
												}
											}
										}
									}
								}
								else
								{
									foreach (HB_Player team in p.TeamMates)
									{
										if (team != p)
										{
											if (team.WorldPosition.X > p.WorldPosition.X && !team.Dead)
											{
												p.Direction = team.WorldPosition - p.WorldPosition;
												if (((HB_AIController)p.SceneController).DecisionTimer >= ((HB_AIController)p.SceneController).DecisionLimit + p.ActionRandomizer.Next(((HB_AIController)p.SceneController).DecisionRandAdd) * 0.1f)
												{
													p.FSM.ChangeState(HB_State_Pass.Instance);
												}
											}
										}
									}
								}
								// The carrier then aims at the enemy goal, moving while 12 or more
								// units away and shooting inside that range.
								if (Vector3.Distance(p.EnemyGoal.WorldPosition, p.WorldPosition) >= 12f)
								{
									p.Direction = p.EnemyGoal.WorldPosition - p.WorldPosition;
									p.FSM.ChangeState(HB_State_Move.Instance);
								}
								else
								{
									p.Direction = p.EnemyGoal.WorldPosition - p.WorldPosition;
									p.FSM.ChangeState(HB_State_Shoot.Instance);
								}
							}
							// The carrier itself always ends with closest false here, because the
							// owner check breaks out of the loop when it reaches p.
							bool closest = true;
							foreach (HB_Player teammate in p.TeamMates)
							{
								if (teammate == HB_GameManager.Instance.Ball.Owner)
								{
									closest = false;
									break;
								}
								if (teammate != p)
								{
									if (Vector3.Distance(teammate.WorldPosition, HB_GameManager.Instance.Ball.WorldPosition) < Vector3.Distance(p.WorldPosition, HB_GameManager.Instance.Ball.WorldPosition))
									{
										closest = false;
									}
								}
							}
							if (closest)
							{
								// The teammate nearest the ball, when it is not the carrier, rolls
								// from AttackRegionsUp if the carrier's Z is negative and from
								// AttackRegionsDown if it is positive. The other supporters use
								// the opposite lists, so with the carrier at Z 4 they split Down
								// and Up. At Z 0 nobody rerolls.
								if (RegionCheckLimiter > RegionCheckTime)
								{
									if (HB_GameManager.Instance.Ball.Owner.WorldPosition.Z < 0f)
									{
										p.RegionNumber = p.ActionRandomizer.Next(5);
										p.HomeRegion = HB_Regions.Instance.Regions[p.AttackRegionsUp[p.RegionNumber]];
									}
									else if(HB_GameManager.Instance.Ball.Owner.WorldPosition.Z > 0f)
									{
										p.RegionNumber = p.ActionRandomizer.Next(5);
										p.HomeRegion = HB_Regions.Instance.Regions[p.AttackRegionsDown[p.RegionNumber]];
									}
								}
								p.Direction = p.HomeRegion.Center;
								HB_HiveMind.Instance.Distance = Vector3.Distance(p.WorldPosition, p.HomeRegion.Center);
								if (HB_HiveMind.Instance.Distance < 0.5f)
								{
									p.FSM.ChangeState(HB_State_Idle.Instance);
								}
								else
								{
									p.FSM.ChangeState(HB_State_Move.Instance);
								}
							}
							else if (p != HB_GameManager.Instance.Ball.Owner)
							{
								if (RegionCheckLimiter > RegionCheckTime)
								{
									if (HB_GameManager.Instance.Ball.Owner.WorldPosition.Z > 0f)
									{
										p.RegionNumber = p.ActionRandomizer.Next(5);
										p.HomeRegion = HB_Regions.Instance.Regions[p.AttackRegionsUp[p.RegionNumber]];
									}
									else if(HB_GameManager.Instance.Ball.Owner.WorldPosition.Z < 0f)
									{
										p.RegionNumber = p.ActionRandomizer.Next(5);
										p.HomeRegion = HB_Regions.Instance.Regions[p.AttackRegionsDown[p.RegionNumber]];
									}
								}
								p.Direction = p.HomeRegion.Center;
								HB_HiveMind.Instance.Distance = Vector3.Distance(p.WorldPosition, p.HomeRegion.Center);
								if (HB_HiveMind.Instance.Distance < 0.5f)
								{
									p.FSM.ChangeState(HB_State_Idle.Instance);
								}
								else
								{
									p.FSM.ChangeState(HB_State_Move.Instance);
								}
							}
						}
						else if (HB_GameManager.Instance.Ball.Owner is HB_Player && ((HB_Player)HB_GameManager.Instance.Ball.Owner).TeamAssociation != p.TeamAssociation)
						{
							// Here an opponent has the ball, and the teammate nearest the ball
							// chases the carrier, with ties favouring p.
							bool closest = true;
							foreach (HB_Player s in p.TeamMates)
							{
								if (s == HB_GameManager.Instance.Ball.Owner)
								{
									closest = false;
									break;
								}
								if (s != p)
								{
									if (Vector3.Distance(s.WorldPosition, HB_GameManager.Instance.Ball.WorldPosition) < Vector3.Distance(p.WorldPosition, HB_GameManager.Instance.Ball.WorldPosition))
									{
										closest = false;
									}
								}
							}
							// guard stays true only for the teammate nearest its own home goal;
							// ties can leave several guards.
							bool guard = true;
							foreach (HB_Player ally in p.TeamMates)
							{
								if (ally != p)
								{
									if (Vector3.Distance(ally.WorldPosition, p.HomeGoal.WorldPosition) < Vector3.Distance(p.WorldPosition, p.HomeGoal.WorldPosition))
									{
										guard = false;
									}
								}
							}
							if (closest)
							{
								p.Direction = HB_GameManager.Instance.Ball.Owner.WorldPosition;
								HB_HiveMind.Instance.Distance = Vector3.Distance(p.WorldPosition,HB_GameManager.Instance.Ball.Owner.WorldPosition);
								// A chaser within 1 unit attacks only outside the region window.
								// Inside the window it changes no state this frame.
								if (HB_HiveMind.Instance.Distance < 1f && RegionCheckTime > RegionCheckLimiter)
								{
									foreach (HB_Player check in HB_GameManager.Instance.PlayerList)
									{
										// The range is 2 + 0.5·r with r in [-1, 1), which is 1.5
										// to 2.5, so an opponent at 2.2 qualifies only if r > 0.4.
										// Each opponent also needs a 1-in-30 roll and a distance
										// above 0.5, and then a smash is picked 4 times in 5.
										if (check.TeamAssociation != p.TeamAssociation && Vector3.Distance(p.WorldPosition,check.WorldPosition) < (2f + ((float)p.ActionRandomizer.NextDouble() * 2 - 1) * 0.5f) && p.ActionRandomizer.Next(30) < 1 && Vector3.Distance(p.WorldPosition,check.WorldPosition) > 0.5f)
										{
											if (p.ActionRandomizer.Next(5) > 0)
											{
												p.FSM.ChangeState(HB_State_Smash.Instance);
											}
											else
											{
												p.FSM.ChangeState(HB_State_Tackle.Instance);
											}
										}
									}
								}
								else if(RegionCheckTime > RegionCheckLimiter)
								{
									p.FSM.ChangeState(HB_State_Move.Instance);
								}
							}
							else if (guard)
							{
								// The guard's job depends on the carrier's distance from the home
								// goal. Beyond 15 it holds a defence region; under 10 it marks the
								// carrier, with the target refreshed only in the window; from 10
								// to 15 it covers a point between carrier and goal.
								if (Vector3.Distance(p.HomeGoal.WorldPosition, HB_GameManager.Instance.Ball.Owner.WorldPosition) > 15f)
								{
									if (RegionCheckLimiter > RegionCheckTime)
									{
										p.RegionNumber = p.ActionRandomizer.Next(4);
										p.HomeRegion = HB_Regions.Instance.Regions[p.DefenceRegions[p.RegionNumber]];
									}
									p.Direction = p.HomeRegion.Center;
									HB_HiveMind.Instance.Distance = Vector3.Distance(p.WorldPosition, p.HomeRegion.Center);
									if (HB_HiveMind.Instance.Distance < 1.5f)
									{
										p.FSM.ChangeState(HB_State_Idle.Instance);
									}
									else
									{
										p.FSM.ChangeState(HB_State_Move.Instance);
									}
								}
								else if (HB_GameManager.Instance.Ball.Owner is HB_Player && Vector3.Distance(((HB_Player)HB_GameManager.Instance.Ball.Owner).WorldPosition, p.HomeGoal.WorldPosition) < 10f)
								{
									if (RegionCheckLimiter > RegionCheckTime)
									{
										p.Direction = HB_GameManager.Instance.Ball.Owner.WorldPosition;
									}
									HB_HiveMind.Instance.Distance = Vector3.Distance(p.WorldPosition,HB_GameManager.Instance.Ball.Owner.WorldPosition);
									if (HB_HiveMind.Instance.Distance < 0.5f)
									{
										p.FSM.ChangeState(HB_State_Idle.Instance);
									}
									else
									{
										p.FSM.ChangeState(HB_State_Move.Instance);
									}
								}
								else
								{
									if (GuardTimer > 0.5f)
									{
										// The target is 70% of the way from carrier to goal; for
										// example, carrier (10,0,0) and goal (0,0,0) give (3,0,0).
										// The guard idles within 2 units of it.
										GoalieDirection = HB_GameManager.Instance.Ball.Owner.WorldPosition + ((p.HomeGoal.WorldPosition - HB_GameManager.Instance.Ball.Owner.WorldPosition) * 0.7f);
										GuardTimer = 0f;
									}
									p.Direction = GoalieDirection;
									HB_HiveMind.Instance.Distance = Vector3.Distance(p.WorldPosition, GoalieDirection);
									if (HB_HiveMind.Instance.Distance > 2f)
									{
										p.FSM.ChangeState(HB_State_Move.Instance);
									}
									else
									{
										p.FSM.ChangeState(HB_State_Idle.Instance);
									}
								}
								
							}
							else if (!closest && !guard)
							{
								// Players who neither chase nor guard hold a defence region and
								// idle within 1 unit of it.
								if (RegionCheckLimiter > RegionCheckTime)
								{
									p.RegionNumber = p.ActionRandomizer.Next(4);
									p.HomeRegion = HB_Regions.Instance.Regions[p.DefenceRegions[p.RegionNumber]];
								}
								p.Direction = p.HomeRegion.Center;
								HB_HiveMind.Instance.Distance = Vector3.Distance(p.WorldPosition, p.HomeRegion.Center);
								if (HB_HiveMind.Instance.Distance > 1f)
								{
									p.FSM.ChangeState(HB_State_Move.Instance);
								}
								else
								{
									p.FSM.ChangeState(HB_State_Idle.Instance);
								}
							}
						}
						// Every AI player reaching this point also rolls against each opponent
						// within 2.5 units. There is about a 0.75% chance of a smash or tackle
						// (smash 4 in 5) if the opponent is more than 0.5 away. Separately, there
						// is about a 1.24% chance (0.9925 × 0.0125) of a pull when an opponent
						// carries the ball, or a push otherwise.
						if (HB_GameManager.Instance.Ball.Owner is HB_Player && ((HB_Player)HB_GameManager.Instance.Ball.Owner).TeamAssociation != p.TeamAssociation)
						{
							List<HB_Player> nearbyPlayers = HB_HiveMind.Instance.GetPlayersInRadius(2.5f, p.WorldPosition);
							foreach (HB_Player player in nearbyPlayers)
							{
								if (player.TeamAssociation != p.TeamAssociation && p.ActionRandomizer.NextDouble() < 0.0075 && Vector3.Distance(p.WorldPosition,player.WorldPosition) > 0.5f)
								{
									if (p.ActionRandomizer.Next(5) > 0)
									{
										p.FSM.ChangeState(HB_State_Smash.Instance);
									}
									else
									{
										p.FSM.ChangeState(HB_State_Tackle.Instance);
									}
								}
								if (player.TeamAssociation != p.TeamAssociation && p.ActionRandomizer.NextDouble() > 0.0075 && p.ActionRandomizer.NextDouble() < 0.0125)
								{
									p.FSM.ChangeState(HB_State_Pull.Instance);
								}
							}
						}
						else
						{
							List<HB_Player> nearbyPlayers = HB_HiveMind.Instance.GetPlayersInRadius(2.5f, p.WorldPosition);
							foreach (HB_Player player in nearbyPlayers)
							{
								if (player.TeamAssociation != p.TeamAssociation && p.ActionRandomizer.NextDouble() < 0.0075 && Vector3.Distance(p.WorldPosition,player.WorldPosition) > 0.5f)
								{
									if (p.ActionRandomizer.Next(5) > 0)
									{
										p.FSM.ChangeState(HB_State_Smash.Instance);
									}
									else
									{
										p.FSM.ChangeState(HB_State_Tackle.Instance);
									}
								}
								if (player.TeamAssociation != p.TeamAssociation && p.ActionRandomizer.NextDouble() > 0.0075 && p.ActionRandomizer.NextDouble() < 0.0125)
								{
									p.FSM.ChangeState(HB_State_Push.Instance);
								}
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// The region window closes only after it has opened, and the limiter then counts up from 0
		/// until it passes RegionCheckTime again.
		/// </summary>
		public override void RegionCheck()
		{
			if (RegionCheckLimiter > RegionCheckTime)
			{
				RegionCheckLimiter = 0f;
			}
		}
		
		/// <summary>
		/// Both timers only accumulate here. RegionCheck resets the limiter and the guard branch
		/// resets GuardTimer.
		/// </summary>
		public override void UpdateTimers(float dt)
		{
			RegionCheckLimiter += dt;
			GuardTimer += dt;
		}
	}
}
