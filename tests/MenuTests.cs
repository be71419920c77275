// The rules the main menu's handlers (HB_MainMenuScreen) rest on, through the live menus of the one game:
// the setup values' range and the trial's locks against a paid game, sides per pad up to the team size,
// the characters on offer, the volume bar, and the credits' secret stick code. Each starts at the main
// menu and ends on its title, with pad 1 alone connected and the trial in force.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Belvavio.Engine.Core;
using Belvavio.Hammerball;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Tests
{
    [Collection("Game")]
    public class MenuTests
    {
        private readonly GameFixture game;

        public MenuTests(GameFixture game)
        {
            this.game = game;
        }

        [Fact]
        public void SetupValuesStopAtTheirEndsAndTheTrialGreysOnlyWhatItRefuses()
        {
            game.ToMenus();
            try
            {
                Assert.True(game.Shows("Game setup", 300, "wait 30", "1 A"));
                Assert.True(game.Shows("[Time limit (minutes)] | 4 | (not in the trial) | Score limit", 60, "wait 30", "1 DPadLeft"));
                Assert.True(game.Shows("[Time limit (minutes)] | 5 | Score limit", 60, "wait 5", "1 DPadRight"));

                // Team size runs 0 to 1 (2 v 2, 3 v 3): a push past the end is refused.
                Assert.True(game.Shows("[Team size] | 3 v 3 | (not in the trial)", 60, "1 DPadDown", "wait 5", "1 DPadDown", "wait 5", "1 DPadRight"));
                Assert.True(game.Shows("[Team size] | 2 v 2", 60, "wait 5", "1 DPadRight", "wait 5", "1 DPadLeft"));
                Assert.EndsWith("[Team size] | 2 v 2", game.Screen);
            }
            finally
            {
                game.BackToTitle();
            }
        }

        [Fact]
        public void APaidGameTakesTheSetupAsChosenSeatsThreeASideAndOffersTwelveCharacters()
        {
            game.ToMenus();
            game.Input("2 stick 0 0", "3 stick 0 0", "4 stick 0 0");
            Guide.Paid = true;
            try
            {
                Assert.True(game.Shows("Game setup", 300, "wait 30", "1 A"));
                Assert.True(game.Shows("[Time limit (minutes)] | 4 | Score limit", 60, "wait 30", "1 DPadLeft"));
                Assert.True(game.Shows("[Team size] | 3 v 3", 60, "1 DPadDown", "wait 5", "1 DPadDown", "wait 5", "1 DPadRight"));
                Assert.DoesNotContain("(not in the trial)", game.Screen);
                Assert.True(game.Shows("Choose sides", 300, "wait 5", "1 A"));
                Assert.Equal(4 * 60, HB_Rules.Instance.RoundMaxTime);
                Assert.Equal(3, HB_Rules.Instance.MaxAllowedScore);
                Assert.Equal(1, HB_Rules.Instance.TeamSize);

                // Three a side: pad 4 finds red full.
                game.Input("wait 60", "1 DPadLeft", "wait 5", "2 DPadLeft", "wait 5", "3 DPadLeft", "wait 5", "4 DPadLeft",
                    "wait 5", "4 DPadRight");
                game.Ticks(90);
                Assert.Contains("Blue | Player Four | Red | Player One | Player Two | Player Three", game.Screen);
                Assert.Equal(3, HB_Rules.Instance.RedPlayers);
                Assert.True(game.Shows("Choose outfits", 300, "1 A"));

                // All twelve characters, round to the first again; the other team's pick is its own.
                game.Ticks(60);
                string blue = Character("Blue");
                List<string> red = new List<string> { Character("Red") };
                for (int i = 0; i < 12; i++)
                {
                    game.Input("2 DPadRight");
                    game.Ticks(5);
                    red.Add(Character("Red"));
                }
                Assert.Equal(12, red.Distinct().Count());
                Assert.Equal(red[0], red[12]);
                Assert.Equal(blue, Character("Blue"));

                // Back out and put the setup values back, in the trial: a paid game keeps the value boxes
                // drawn after setup closes.
                Assert.True(game.Shows("Choose sides", 120, "wait 5", "1 B"));
                Assert.True(game.Shows("Game setup", 120, "wait 5", "1 B"));
                Guide.Paid = false;
                Assert.True(game.Shows("[Time limit (minutes)] | 5", 60, "wait 30", "1 DPadRight"));
                Assert.True(game.Shows("[Team size] | 2 v 2", 60, "1 DPadDown", "wait 5", "1 DPadDown", "wait 5", "1 DPadLeft"));
            }
            finally
            {
                Guide.Paid = false;
                InputScript.Reset();
                HB_Rules.Instance.RoundMaxTime = 5 * 60;
                HB_Rules.Instance.TeamSize = 0;
                game.BackToTitle();
            }
        }

        [Fact]
        public void VolumeBarSetsEffectsAndCrowdFromNoneToFullLeavesTheMusicAndStopsWithBack()
        {
            game.ToMenus();
            try
            {
                Assert.True(game.Shows("How to play", 120, "wait 30", "1 DPadDown", "wait 5", "1 A"));
                game.OptionsAt("Settings");
                Assert.True(game.Shows("[Volume", 120, "wait 60", "1 A"));
                game.Input("1 stick -1 0", "wait 200", "1 stick 0 0");
                game.Ticks(202);
                Assert.Equal(0f, Volume("Default"));
                Assert.Equal(0f, Volume("Crowd"));
                Assert.Equal(1f, Volume("Music"));
                game.Input("1 stick 1 0", "wait 30", "1 stick 0 0");
                game.Ticks(32);
                Assert.InRange(Volume("Default"), 0.1f, 0.5f);
                Assert.Equal(Volume("Default"), Volume("Crowd"));

                // The level outlasts a return to the title; Start there brings the music back.
                float level = Volume("Default");
                game.BackToTitle();
                Assert.True(game.Shows("[Play]", 300, "wait 30", "1 Start"));
                Assert.Equal(level, Volume("Default"));
                Assert.Equal(1f, Volume("Music"));
                Assert.True(game.Shows("How to play", 120, "wait 30", "1 DPadDown", "wait 5", "1 A"));
                game.OptionsAt("Settings");
                Assert.True(game.Shows("[Volume", 120, "wait 60", "1 A"));
                game.Input("1 stick 1 0", "wait 200", "1 stick 0 0");
                game.Ticks(202);
                Assert.Equal(1f, Volume("Default"));

                // Once out of the settings the stick no longer moves the bar.
                Assert.True(game.Shows("Options | How to play | [Settings]", 60, "1 B"));
                game.Input("1 stick -1 0", "wait 30", "1 stick 0 0");
                game.Ticks(32);
                Assert.Equal(1f, Volume("Default"));
            }
            finally
            {
                InputScript.Reset();
                game.BackToTitle();
            }
        }

        [Fact]
        public void SecretCodeTakesPadOneOnlyRestartsOnAWrongDirectionAndCountsAHeldStickOnce()
        {
            game.ToMenus();
            SetEasterCounter(0);
            HB_Rules.Instance.HelmetSize = 1f;
            try
            {
                Assert.True(game.Shows("How to play", 120, "wait 30", "1 DPadDown", "wait 5", "1 A"));
                game.OptionsAt("Credits");
                Assert.True(game.Shows("Credits (B: back)", 120, "wait 60", "1 A"));
                int mark = game.Mark;
                game.Input("wait 5", "2 rstick 0 0.8", "wait 5", "2 rstick 0 0");
                game.Ticks(12);
                Assert.Equal(0, game.CountPrinted(mark, "sound: splash"));

                // Up, then left where right was due: the code starts again, and up counts as its first step.
                // Right held counts once. (Up is 0.8: past 0.9 it would also step the engine's debug throttle.)
                game.Input("1 rstick 0 0.8", "wait 5", "1 rstick 0 0", "wait 5", "1 rstick -1 0", "wait 5", "1 rstick 0 0",
                    "wait 5", "1 rstick 1 0", "wait 5", "1 rstick 0 0", "wait 5", "1 rstick 0 0.8", "wait 5", "1 rstick 0 0",
                    "wait 5", "1 rstick 1 0", "wait 30", "1 rstick 0 0", "wait 5", "1 rstick -1 0", "wait 5", "1 rstick 0 0");
                game.Ticks(90);
                Assert.Equal(4, game.CountPrinted(mark, "sound: splash"));
                Assert.Equal(1f, HB_Rules.Instance.HelmetSize);
                game.Input("1 rstick 0 0.8", "wait 5", "1 rstick 0 0");
                game.Ticks(7);
                Assert.Equal(5f, HB_Rules.Instance.HelmetSize);
            }
            finally
            {
                InputScript.Reset();
                SetEasterCounter(0);
                HB_Rules.Instance.HelmetSize = 1f;
                game.BackToTitle();
            }
        }




        // The code's progress is kept for the whole run: each test that enters it starts it afresh.
        private static void SetEasterCounter(int value)
        {
            GameScreen menu = ScreenManager.Instance.GetScreenByName("MainMenuScreen");
            typeof(HB_MainMenuScreen).GetField("EasterCounter", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(menu, value);
        }

        private static float Volume(string category)
        {
            return HB_AudioManager.GetCategoryByName(category).Volume;
        }

        // The character shown for a team on the outfits page.
        private string Character(string team)
        {
            string screen = game.Screen;
            int at = screen.IndexOf(team + " team | ");
            return at < 0 ? null : screen.Substring(at + team.Length + 8).Split(' ')[0];
        }
    }
}
