// J08 to J10: the computer players in each mode, the end of a match with its results, and the
// sound, each from the main menu through setup to a match as a player goes, and back to the menu.
// The full game's choices (team size, limits) are reached by a test answering paid for a while.
using System;
using System.Collections.Generic;
using System.Reflection;
using Belvavio.Hammerball;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Tests
{
    public partial class JobTests
    {
        [Fact]
        public void J08_ComputerPlayersPlayInEachModeAsTeammatesAndOpponents()
        {
            // Trial, pad 1 alone on red: red's computer player backs the human, blue's two play alone.
            EndToMatch(new string[0], new string[0]);
            Assert.Same(HB_State_2v2_1AI.Instance, HB_HiveMind.Instance.CurrentRedState);
            Assert.Same(HB_State_2v2_2AI.Instance, HB_HiveMind.Instance.CurrentBlueState);
            EndComputerPlayersRun();
            // Blue's nearer player goes for the ball and takes it.
            Assert.True(game.TickUntil(() => HB_GameManager.Instance.Ball.Owner is HB_Player, 1200));

            // Full game, 3 v 3 with pads 1 and 2 on red and pad 3 on blue: one computer player on
            // red, two on blue.
            Guide.Paid = true;
            try
            {
                List<string> setup = new List<string> { "2 stick 0 0", "3 stick 0 0" };
                setup.AddRange(EndSetupLines(0, 0, 1));
                EndToMatch(setup.ToArray(), new[] { "1 DPadLeft", "2 DPadLeft", "3 DPadRight" });
                Assert.Equal(6, HB_GameManager.Instance.PlayerList.Count);
                Assert.Same(HB_State_3v3_1AI.Instance, HB_HiveMind.Instance.CurrentRedState);
                Assert.Same(HB_State_3v3_2AI.Instance, HB_HiveMind.Instance.CurrentBlueState);
                EndComputerPlayersRun();
                game.ToMainMenu();
            }
            finally
            {
                Guide.Paid = false;
                InputScript.Reset();
            }

            // Behind the menu both teams are all computer players.
            Assert.Same(HB_State_3v3_3AI.Instance, HB_HiveMind.Instance.CurrentRedState);
            Assert.Same(HB_State_3v3_3AI.Instance, HB_HiveMind.Instance.CurrentBlueState);
            int ran = 0;
            Assert.True(game.TickUntil(() => (ran += EndRunning(HB_GameManager.Instance.PlayerList)) > 0, 300));
        }

        [Fact]
        public void J09_MatchEndsByScoreByQuittingOrByTimeThenResultsRematchBackOrUpsell()
        {
            HB_GameManager gm = HB_GameManager.Instance;
            Guide.Paid = true;
            try
            {
                // Score limit 1, no time limit: the first goal ends the match, won by that goal's team.
                EndToMatch(EndSetupLines(0, 1, 0), new string[0]);
                Assert.True(game.TickUntil(() => game.ScreenName == "StatisticsScreen", 18000));
                HB_Goal scored = gm.BlueGoal.NumberOfScores > 0 ? gm.BlueGoal : gm.RedGoal;
                Assert.Equal(1, gm.BlueGoal.NumberOfScores + gm.RedGoal.NumberOfScores);
                Assert.True(game.Shows("Winner: | " + scored.TeamToString() + " | Results", 300));
                Assert.Contains("Total | 1 |", game.Screen);
                Assert.Contains("Total | 0 |", game.Screen);

                // Start: a rematch with the same characters, counting down unpaused; quit it from the
                // pause menu: nil-nil is a draw. B then goes straight back to the menu.
                object model = gm.PlayerOneBlue.Model;
                game.Input("wait 30", "1 Start");
                Assert.True(game.TickUntil(() => game.ScreenName == "GamePlayScreen", 300));
                Assert.True(HB_Rules.Instance.Rematch);
                Assert.Same(model, gm.PlayerOneBlue.Model);
                game.Ticks(30);
                Assert.DoesNotContain("Paused", game.Screen);
                game.Input("1 Start", "wait 30", "1 DPadDown", "wait 10", "1 DPadDown", "wait 10", "1 A");
                Assert.True(game.TickUntil(() => game.ScreenName == "StatisticsScreen", 300));
                Assert.True(game.Shows("Winner: | it's a draw", 300));
                game.Input("wait 30", "1 B");
                Assert.True(game.TickUntil(() => game.ScreenName == "MainMenuScreen", 300));

                // One minute, no score limit: the match ends at a minute of play, won by the side
                // ahead.
                EndToMatch(EndSetupLines(1, 0, 0), new string[0]);
                game.Ticks(3600);
                Assert.Equal("GamePlayScreen", game.ScreenName);
                Assert.True(game.TickUntil(() => game.ScreenName == "StatisticsScreen", 900));
                int blue = gm.BlueGoal.NumberOfScores, red = gm.RedGoal.NumberOfScores;
                string winner = blue > red ? "Winner: | team blue |" : red > blue ? "Winner: | team red |" : null;
                Assert.True(game.TickUntil(() => winner == null ? game.Screen.Contains("it's a draw") || game.Screen.Contains("- by kills") : game.Screen.Contains(winner), 300));
            }
            finally
            {
                Guide.Paid = false;
            }

            // In the trial Start offers the full game instead of a rematch; Back returns to the menu.
            Assert.True(game.Shows("Full game only", 300, "wait 30", "1 Start"));
            Assert.True(HB_Rules.Instance.Rematch);
            game.Input("wait 90", "1 Back");
            Assert.True(game.TickUntil(() => game.ScreenName == "MainMenuScreen", 300));
            Assert.False(HB_Rules.Instance.Rematch);

            // A pad connected since the last match takes a side at the next visit; pad 1, sitting
            // that match out, is still unassigned at the one after.
            try
            {
                game.Input("2 stick 0 0");
                Assert.True(game.Shows("Game setup", 300, "wait 30", "1 A"));
                Assert.True(game.Shows("Choose sides", 300, "wait 60", "1 A"));
                Assert.True(game.Shows("Blue | Player Two | Red", 120, "wait 60", "2 DPadRight"));
                Assert.True(game.Shows("Unassigned | Player One | Blue", 120, "wait 5", "1 DPadRight"));
                EndFromSidesToMatch();
                game.Input("wait 60", "2 Start", "wait 30", "2 DPadDown", "wait 10", "2 DPadDown", "wait 10", "2 A");
                Assert.True(game.TickUntil(() => game.ScreenName == "StatisticsScreen", 300));
                game.ToMainMenu();
                Assert.True(game.Shows("Game setup", 300, "wait 30", "1 A"));
                Assert.True(game.Shows("Unassigned | Player One | Blue | Player Two | Red", 300, "wait 60", "1 A"));
            }
            finally
            {
                InputScript.Reset();
                game.BackToTitle();
            }
        }

        [Fact]
        public void J10_ActionCuesCrowdMoodsAndMusicPausedWithTheGame()
        {
            EndToMatch(new string[0], new string[0]);
            Assert.True(game.TickUntil(() => !HB_Rules.Instance.StartCountDown, 600));

            // B without the ball: the player's smash.
            int mark = game.Mark;
            game.Input("1 B");
            game.Ticks(2);
            Assert.Contains("sound: smash", game.Printed(mark));

            // A goal: its cue, then the crowd pleased (or angered, for an own goal) within half a
            // second, the ball thrown out again after three, and the crowd calm once more.
            int start = mark;
            Assert.True(game.TickUntil(() => game.Printed(mark).Contains("sound: score"), 12000));
            mark = game.Mark;
            game.Ticks(40);
            Assert.True(Math.Max(HB_AudioManager.GetCategoryByName("HAPPY").Volume, HB_AudioManager.GetCategoryByName("ANGRY").Volume) > 0.9f);
            Assert.True(HB_AudioManager.GetCategoryByName("NEUTRAL").Volume < 0.1f);
            Assert.True(game.TickUntil(() => game.Printed(mark).Contains("sound: eject"), 300));
            Assert.True(game.TickUntil(() => HB_AudioManager.GetCategoryByName("NEUTRAL").Volume > 0.9f, 300));
            // Pleased again while still pleased, the crowd stays loud.
            HB_Crowd.PleaseCrowd();
            game.Ticks(40);
            HB_Crowd.PleaseCrowd();
            game.Ticks(5);
            Assert.True(HB_AudioManager.GetCategoryByName("HAPPY").Volume > 0.9f);

            // The computer players take the ball.
            Assert.True(game.TickUntil(() => game.Printed(start).Contains("sound: ball_gained"), 3000));

            // The menu's music goes on in the match; it pauses with the game and resumes with it (the
            // cue is read where the audio manager keeps it: nothing is printed for a pause).
            Cue music = (Cue)typeof(HB_AudioManager).GetField("musicCue", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Assert.True(music.IsPlaying);
            Assert.True(game.Shows("Paused", 60, "1 Start"));
            Assert.True(music.IsPaused);
            game.Input("wait 5", "1 Start");
            Assert.True(game.TickUntil(() => !HB_Rules.Instance.Pause, 60));
            Assert.Equal(!HB_Rules.Instance.Music, music.IsPaused);
            game.ToMainMenu();
        }

        // From the main menu through the title, the setup (the lines given, then A), the sides (back
        // once to seat the pads afresh, then the lines given, then A), the outfits and the pre-match
        // screen to the match.
        private void EndToMatch(string[] setup, string[] sides)
        {
            game.ToMainMenu();
            Assert.True(game.Shows("Press Start", 600, "wait 30", "1 B"));
            Assert.True(game.Shows("[Play]", 300, "1 Start"));
            Assert.True(game.Shows("Game setup", 300, "wait 30", "1 A"));
            game.Input(setup);
            Assert.True(game.Shows("Choose sides", 600, "wait 60", "1 A"));
            game.Input("wait 30", "1 B");
            Assert.True(game.TickUntil(() => !game.Screen.Contains("Choose sides"), 300));
            Assert.True(game.Shows("Choose sides", 300, "wait 60", "1 A"));
            game.Input(sides);
            EndFromSidesToMatch();
        }

        // From the sides, as they stand, through the outfits and the pre-match screen to the match.
        private void EndFromSidesToMatch()
        {
            Assert.True(game.Shows("Choose outfits", 300, "wait 60", "1 A"));
            Assert.True(game.Shows("Match loading", 600, "wait 60", "1 A"));
            Assert.True(game.Shows("Press Start", 600));
            game.Input("1 Start");
            Assert.True(game.TickUntil(() => game.ScreenName == "GamePlayScreen", 600));
        }

        // Setup lines: each value stepped down to its lowest, then up to the one asked for; minutes
        // and score 0 are no limit, team size 0 is 2 v 2 and 1 is 3 v 3.
        private static string[] EndSetupLines(int minutes, int score, int teamSize)
        {
            List<string> lines = new List<string>();
            int[] values = { minutes, score, teamSize };
            for (int row = 0; row < values.Length; row++)
            {
                if (row > 0)
                    lines.AddRange(new[] { "1 DPadDown", "wait 3" });
                for (int i = 0; i < 10; i++)
                    lines.AddRange(new[] { "1 DPadLeft", "wait 3" });
                for (int i = 0; i < values[row]; i++)
                    lines.AddRange(new[] { "1 DPadRight", "wait 3" });
            }
            return lines.ToArray();
        }

        // After the countdown, with the humans idle: each team's computer players run, sent by their
        // team's AI state.
        private void EndComputerPlayersRun()
        {
            HB_GameManager gm = HB_GameManager.Instance;
            Assert.True(game.TickUntil(() => !HB_Rules.Instance.StartCountDown, 600));
            int blue = 0, red = 0;
            // (& counts both teams on every step)
            Assert.True(game.TickUntil(() => (blue += EndRunning(gm.BlueList)) > 0 & (red += EndRunning(gm.RedList)) > 0, 1200));
        }

        // How many computer players of the list are running.
        private static int EndRunning(List<HB_Player> players)
        {
            return players.FindAll(p => p.controllerType == ControllerType.AI && p.FSM.CurrentState == HB_State_Move.Instance).Count;
        }
    }
}
