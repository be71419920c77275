// The computer players' rules: the AI state each team gets in a match from the team size and its
// humans, and branches of the states that decide what a computer player does next. The states are
// run on the live game's players at the menu, set out on the field by each test.
using System;
using System.Collections.Generic;
using Belvavio.Engine.Core;
using Belvavio.Engine.Graphics;
using Belvavio.Hammerball;
using Microsoft.Xna.Framework;
using Xunit;

namespace Tests
{
    [Collection("Game")]
    public class AiTests : IDisposable
    {
        private static readonly HB_AI_State[] AllStates =
        {
            HB_State_2v2_1AI.Instance, HB_State_2v2_2AI.Instance,
            HB_State_3v3_1AI.Instance, HB_State_3v3_2AI.Instance, HB_State_3v3_3AI.Instance,
        };

        private readonly GameFixture game;
        private readonly HB_GameManager gm = HB_GameManager.Instance;

        public AiTests(GameFixture game)
        {
            this.game = game;
            game.ToMainMenu();
        }

        public void Dispose()
        {
            foreach (HB_Player p in gm.PlayerList)
                p.controllerType = ControllerType.AI;
            HB_Rules.Instance.ResetMatch(false);
        }

        [Fact]
        public void AMatchLeavesTheStateOfATeamWithoutComputerPlayersAndGivesAnAllComputerTeamTheFullAi()
        {
            HB_Rules rules = HB_Rules.Instance;
            int teamSize = rules.TeamSize, maxPlayers = rules.MaxPlayers, red = rules.RedPlayers, blue = rules.BluePlayers;
            List<HB_Rules.PlayerControllers> controllers = new List<HB_Rules.PlayerControllers>(rules.Controllers);
            // Claimed as a player claims it, which starts the menu's music that a match pauses.
            Assert.True(game.Shows("Press Start", 600, "wait 30", "1 B"));
            Assert.True(game.Shows("[Play]", 300, "1 Start"));
            try
            {
                // 2 v 2 with both red players human: red keeps what it had, blue gets the full AI.
                MatchWith(0, TeamEnum.RED, 2);
                Assert.Same(HB_State_3v3_1AI.Instance, HB_HiveMind.Instance.CurrentRedState);
                Assert.Same(HB_State_2v2_2AI.Instance, HB_HiveMind.Instance.CurrentBlueState);
                game.ToMainMenu();

                // 3 v 3 with all three blue players human: the other way round.
                MatchWith(1, TeamEnum.BLUE, 3);
                Assert.Same(HB_State_3v3_3AI.Instance, HB_HiveMind.Instance.CurrentRedState);
                Assert.Same(HB_State_3v3_1AI.Instance, HB_HiveMind.Instance.CurrentBlueState);
                game.ToMainMenu();
            }
            finally
            {
                rules.TeamSize = teamSize;
                rules.MaxPlayers = maxPlayers;
                rules.RedPlayers = red;
                rules.BluePlayers = blue;
                rules.Controllers.Clear();
                rules.Controllers.AddRange(controllers);
            }
        }

        [Fact]
        public void OnALooseBallTheNearestComputerPlayerChasesItAndAHumanIsLeftToItsPad()
        {
            HB_Player near = gm.PlayerOneBlue, human = gm.PlayerTwoBlue, far = gm.PlayerThreeBlue;
            foreach (HB_AI_State state in AllStates)
            {
                HB_Rules.Instance.ResetMatch(false);
                Put(gm.Ball, 0f, 0f);
                Put(near, -3f, 0f);
                Put(human, -6f, 3f);
                Put(far, -14f, 6f);
                human.controllerType = ControllerType.HUMAN;
                foreach (HB_Player p in gm.BlueList)
                    p.Direction = Vector3.Zero;

                state.Update(1f / 60f, gm.BlueList);
                Assert.Same(HB_State_Move.Instance, near.FSM.CurrentState);
                Assert.Equal(gm.Ball.WorldPosition, near.Direction);
                Assert.NotEqual(gm.Ball.WorldPosition, far.Direction);
                Assert.Same(HB_State_Round_Start.Instance, human.FSM.CurrentState);
                Assert.Equal(Vector3.Zero, human.Direction);
            }
        }

        [Fact]
        public void AnAllComputerTeamsCarrierRunsAtTheGoalItScoresInAndShootsWithinTwelve()
        {
            HB_Player carrier = gm.PlayerOneBlue;
            foreach (HB_AI_State state in new HB_AI_State[] { HB_State_2v2_2AI.Instance, HB_State_3v3_3AI.Instance })
            {
                Carry(carrier, -5f, 0f);
                state.Update(1f / 60f, gm.BlueList);
                Assert.Same(HB_State_Move.Instance, carrier.FSM.CurrentState);
                Assert.True(carrier.Direction.X > 0f);
                Assert.True(gm.Ball.IsCarried);

                Carry(carrier, 5f, 5f);
                carrier.SmashCooldown = 0f;
                carrier.SmashModifier = 1f;
                state.Update(1f / 60f, gm.BlueList);
                Assert.Same(HB_State_Shoot.Instance, carrier.FSM.CurrentState);
                Assert.False(gm.Ball.IsCarried);
                Assert.Equal(BallEffectEnum.SHOOT, gm.Ball.LastEffect);
            }
        }

        [Fact]
        public void AnEnemyCarrierNearTheHomeGoalIsPressed()
        {
            foreach (HB_AI_State state in AllStates)
            {
                HB_Player carrier = gm.PlayerOneRed;
                Carry(carrier, -8f, 0f);
                Put(gm.PlayerOneBlue, -10f, 2f);
                state.Update(1f / 60f, gm.BlueList);
                Assert.Contains(gm.BlueList, p => p.Direction == carrier.WorldPosition);
            }
        }

        [Fact]
        public void WhileAGoalHoldsTheBallACheeringComputerPlayerKeepsCheering()
        {
            HB_Player cheering = gm.PlayerOneBlue;
            gm.BlueGoal.BallPresent = true;
            try
            {
                foreach (HB_AI_State state in AllStates)
                {
                    cheering.FSM.ChangeState(HB_State_Cheer.Instance);
                    state.Update(1f / 60f, gm.BlueList);
                    Assert.Same(HB_State_Cheer.Instance, cheering.FSM.CurrentState);
                }
            }
            finally
            {
                gm.BlueGoal.BallPresent = false;
            }
        }

        // A match started straight from the menu, as the pre-match screen starts it, with the given
        // number of pads (1, 2, ...) seated on the given side.
        private void MatchWith(int teamSize, TeamEnum side, int humans)
        {
            HB_Rules rules = HB_Rules.Instance;
            rules.TeamSize = teamSize;
            rules.MaxPlayers = teamSize == 0 ? 2 : 3;
            rules.RedPlayers = side == TeamEnum.RED ? humans : 0;
            rules.BluePlayers = side == TeamEnum.BLUE ? humans : 0;
            rules.Controllers.Clear();
            for (int i = 0; i < humans; i++)
                rules.SaveController((PlayerIndex)i, side);
            // What the menu left, to see which team's state the match keeps.
            HB_HiveMind.Instance.ChangeRedState(HB_State_3v3_1AI.Instance);
            HB_HiveMind.Instance.ChangeBlueState(HB_State_3v3_1AI.Instance);
            ScreenManager.Instance.SetActiveScreenByName("GamePlayScreen");
        }

        // Set down at (x, z), where the states read it at once.
        private static void Put(SceneObject o, float x, float z)
        {
            o.Position = o.WorldPosition = new Vector3(x, o.Position.Y, z);
        }

        // Everyone back at the start, then the carrier at (x, z) holding the ball.
        private void Carry(HB_Player carrier, float x, float z)
        {
            HB_Rules.Instance.ResetMatch(false);
            Put(carrier, x, z);
            gm.Ball.LastEffect = BallEffectEnum.NONE;
            gm.Ball.PickUp(carrier);
            Assert.Same(carrier, gm.Ball.Owner);
            gm.Ball.LastOwner = carrier;
            gm.Ball.WorldPosition = carrier.WorldPosition;
        }
    }
}
