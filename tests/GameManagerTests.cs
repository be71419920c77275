// HB_GameManager's loader, on the game the fixture loaded: the ball, goals and teams are the ones HB_Rules,
// HB_Collision and the AI states work on, and ChangeModels dresses each team in the character
// picked in the menu.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Belvavio.Hammerball;
using Microsoft.Xna.Framework;
using Xunit;

namespace Tests
{
    [Collection("Game")]
    public class GameManagerTests
    {
        private readonly GameFixture game;

        public GameManagerTests(GameFixture game)
        {
            this.game = game;
        }

        [Fact]
        public void RulesCollisionAndTheAiShareTheManagersBallGoalsAndTeams()
        {
            game.ToMainMenu();
            HB_GameManager gm = HB_GameManager.Instance;
            HB_Rules rules = HB_Rules.Instance;
            try
            {
                // Teams: blue then red; each player's teammates are its team's own list; it scores in
                // the goal of its colour, which its AI regions attack, and defends the other.
                Assert.Equal(gm.BlueList.Concat(gm.RedList), gm.PlayerList);
                Assert.Equal(new[] { gm.BlueGoal, gm.RedGoal }, gm.GoalList);
                foreach (HB_Player p in gm.PlayerList)
                {
                    Assert.Same(p.TeamAssociation == TeamEnum.BLUE ? gm.BlueList : gm.RedList, p.TeamMates);
                    Assert.Equal(p.TeamAssociation, p.EnemyGoal.Team);
                    Assert.NotEqual(p.TeamAssociation, p.HomeGoal.Team);
                    Assert.All(p.AttackRegions, r => Assert.Equal(Math.Sign(p.EnemyGoal.Position.X), Math.Sign(HB_Regions.Instance.Regions[r].Center.X)));
                    Assert.All(p.DefenceRegions, r => Assert.Equal(Math.Sign(p.HomeGoal.Position.X), Math.Sign(HB_Regions.Instance.Regions[r].Center.X)));
                }

                // HB_Rules: the same list; a reset puts this ball and these players at their starts,
                // in list order, each on its own half, and clears these goals.
                Assert.Same(gm.PlayerList, rules.PlayerList);
                gm.BlueGoal.NumberOfScores = 2;
                gm.Ball.Position = new Vector3(3f, 1f, 3f);
                rules.ResetMatch(false);
                Assert.Equal(gm.BallStartingPosition, gm.Ball.Position);
                Assert.Same(gm.Ball, gm.Ball.Owner);
                Assert.Equal(0, gm.BlueGoal.NumberOfScores);
                for (int i = 0; i < gm.PlayerList.Count; i++)
                {
                    // (a push still under way carries a player a little way while it is reset)
                    Assert.InRange(Vector3.Distance(rules.PlayerStartingPositions[i], gm.PlayerList[i].Position), 0f, 1f);
                    Assert.Equal(Math.Sign(gm.PlayerList[i].HomeGoal.Position.X), Math.Sign(gm.PlayerList[i].Position.X));
                }

                // HB_Collision: this ball set down in this open blue goal scores there.
                gm.BlueGoal.Scoreable = true;
                gm.Ball.Position = gm.Ball.WorldPosition = gm.BlueGoal.Position + new Vector3(0.5f, 0.28f, 0f);
                HB_Collision.Instance.HandleBallCollision(0f);
                Assert.True(gm.BlueGoal.Scored);

                // ... and it separates the manager's players, but not one the manager has taken off
                // its list, as a 2 v 2 match takes off the third players.
                HB_Player one = gm.PlayerOneRed, three = gm.PlayerThreeRed;
                int index = gm.PlayerList.IndexOf(three);
                gm.PlayerList.Remove(three);
                one.Position = three.Position = new Vector3(0f, 0f, 8f);
                HB_Collision.Instance.HandlePlayerCollision();
                Assert.Equal(one.Position, three.Position);
                gm.PlayerList.Insert(index, three);
                HB_Collision.Instance.HandlePlayerCollision();
                Assert.NotEqual(one.Position, three.Position);
            }
            finally
            {
                rules.ResetMatch(false);
            }
        }

        [Fact]
        public void ChangeModelsDressesEachTeamInTheCharacterPickedInTheMenu()
        {
            game.ToMainMenu();
            HB_GameManager gm = HB_GameManager.Instance;
            HB_Rules rules = HB_Rules.Instance;
            int blue = rules.BlueModelIndex, red = rules.RedModelIndex;
            try
            {
                rules.BlueModelIndex = (int)CharacterType.REDDEMON;
                rules.RedModelIndex = (int)CharacterType.SCUBA;
                gm.ChangeModels();

                // Each player wears its team's character, with its mace hung on the new model's hand.
                for (int i = 0; i < 6; i++)
                {
                    HB_Player p = new[] { gm.PlayerOneBlue, gm.PlayerTwoBlue, gm.PlayerThreeBlue, gm.PlayerOneRed, gm.PlayerTwoRed, gm.PlayerThreeRed }[i];
                    int character = i < 3 ? rules.BlueModelIndex : rules.RedModelIndex;
                    Assert.Equal(character, p.Blueprint.CharacterIndex());
                    Assert.Equal(Path.GetFileNameWithoutExtension(HB_PlayerBlueprint.GetModelFileFromIndex(character)), p.Model.AssetName);
                    Assert.Same(p, gm.MaceEntityArr[i].Parent);
                    Assert.Same(p.Model.GetBoneByName("l_weapon_rotate"), gm.MaceEntityArr[i].AttachedBone);
                }
            }
            finally
            {
                rules.BlueModelIndex = blue;
                rules.RedModelIndex = red;
            }
        }
    }
}
