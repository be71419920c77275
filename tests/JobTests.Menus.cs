// J02 to J05: claiming the menus, quitting, the options and setting up a match, each from the main
// menu as a player goes, and back to its title (with pad 1 alone connected).
using System.Linq;
using System.Reflection;
using Belvavio.Hammerball;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Tests
{
    public partial class JobTests
    {
        [Fact]
        public void J02_StartClaimsTheMenusForItsPadWhichMovesThemAndBackReturnsToTheTitle()
        {
            game.ToMainMenu();
            Assert.True(game.Shows("Press Start", 600, "1 B"));
            try
            {
                // The title mutes the effects; pad 2's Start claims the menus and brings them back.
                Assert.Equal(0f, HB_AudioManager.GetCategoryByName("Default").Volume);
                Assert.True(game.Shows("[Play]", 300, "2 Start"));
                Assert.Equal(PlayerIndex.Two, HB_Rules.Instance.ActivePlayer);
                Assert.Equal(1f, HB_AudioManager.GetCategoryByName("Default").Volume);

                // Only the owner's pad moves the menu.
                game.Input("wait 30", "1 DPadDown");
                game.Ticks(40);
                Assert.Contains("[Play]", game.Screen);
                Assert.True(game.Shows("[Options]", 60, "2 DPadDown"));
                Assert.True(game.Shows("[Quit]", 60, "wait 5", "2 DPadDown"));
                Assert.True(game.Shows("[Options]", 60, "wait 5", "2 DPadUp"));

                Assert.True(game.Shows("Press Start", 120, "2 B"));
                Assert.Equal(0f, HB_AudioManager.GetCategoryByName("Default").Volume);
            }
            finally
            {
                InputScript.Reset();
                game.BackToTitle();
            }
        }

        [Fact]
        public void J03_QuitAsksFirstAndEscapeQuitsFromAnywhere()
        {
            game.ToMenus();
            try
            {
                Assert.True(game.Shows("[Quit]", 60, "wait 30", "1 DPadDown", "wait 5", "1 DPadDown"));
                Assert.True(game.Shows("Quit the game?", 60, "1 A"));
                // B says no.
                Assert.True(game.Shows("[Quit]", 60, "wait 5", "1 B"));
                Assert.False(game.Game.ExitRequested);
                Assert.True(game.Shows("Quit the game?", 60, "wait 5", "1 A"));
                game.Input("wait 5", "1 A");
                game.Ticks(10);
                Assert.True(game.Game.ExitRequested);
                MenusClearExit();
                Assert.True(game.Shows("[Quit]", 60, "1 B"));

                // Escape in a sub-menu quits too.
                Assert.True(game.Shows("How to play", 120, "wait 5", "1 DPadUp", "wait 5", "1 A"));
                game.OptionsAt("How to play");
                Assert.True(game.Shows("1/3", 120, "wait 60", "1 A"));
                game.Input("key Escape");
                game.Ticks(2);
                Assert.True(game.Game.ExitRequested);
            }
            finally
            {
                MenusClearExit();
                game.BackToTitle();
            }
        }

        [Fact]
        public void J04_OptionsHowToPlaySettingsAndCreditsWithTheSecretCode()
        {
            game.ToMenus();
            try
            {
                Assert.True(game.Shows("How to play", 120, "wait 30", "1 DPadDown", "wait 5", "1 A"));
                game.OptionsAt("How to play");

                // How to play: A turns the three pages round.
                Assert.True(game.Shows("1/3", 120, "wait 60", "1 A"));
                Assert.True(game.Shows("2/3", 30, "wait 5", "1 A"));
                Assert.True(game.Shows("3/3", 30, "wait 5", "1 A"));
                Assert.True(game.Shows("1/3", 30, "wait 5", "1 A"));
                Assert.True(game.Shows("Options | [How to play]", 60, "1 B"));

                // Settings: the volume row takes the stick; effects and crowd follow the bar.
                Assert.True(game.Shows("[Volume", 120, "1 DPadDown", "wait 5", "1 A"));
                game.Input("1 stick -1 0", "wait 30", "1 stick 0 0");
                game.Ticks(32);
                float volume = HB_AudioManager.GetCategoryByName("Default").Volume;
                Assert.InRange(volume, 0.5f, 0.9f);
                Assert.Equal(volume, HB_AudioManager.GetCategoryByName("Crowd").Volume);
                game.Input("1 stick 1 0", "wait 60", "1 stick 0 0");
                game.Ticks(62);
                Assert.Equal(1f, HB_AudioManager.GetCategoryByName("Default").Volume);

                // Music and vibration turn off and on again.
                Assert.True(game.Shows("Music (A: on/off) | off", 60, "1 DPadDown", "wait 5", "1 A"));
                Assert.False(HB_Rules.Instance.Music);
                Assert.True(MenusMusicCue().IsPaused);
                Assert.True(game.Shows("Music (A: on/off) | on", 60, "wait 5", "1 A"));
                Assert.True(HB_Rules.Instance.Music);
                Assert.False(MenusMusicCue().IsPaused);
                Assert.True(game.Shows("Vibration (A: on/off) | off", 60, "1 DPadDown", "wait 5", "1 A"));
                Assert.False(HB_Rules.Instance.Vibration);
                Assert.True(game.Shows("Vibration (A: on/off) | on", 60, "wait 5", "1 A"));
                Assert.True(HB_Rules.Instance.Vibration);
                Assert.True(game.Shows("Options | How to play | [Settings]", 60, "1 B"));

                // Credits freeze the demo match; pad 1's right stick up, right, left, up is the secret code.
                Assert.True(game.Shows("Credits (B: back)", 120, "wait 5", "1 DPadDown", "wait 5", "1 A"));
                Assert.True(HB_Rules.Instance.Pause);
                int mark = game.Mark;
                game.Input("wait 5", "1 rstick 0 0.8", "wait 5", "1 rstick 0 0", "wait 5", "1 rstick 1 0", "wait 5", "1 rstick 0 0",
                    "wait 5", "1 rstick -1 0", "wait 5", "1 rstick 0 0", "wait 5", "1 rstick 0 0.8", "wait 5", "1 rstick 0 0");
                game.Ticks(45);
                Assert.Equal(4, game.CountPrinted(mark, "sound: splash"));
                Assert.Equal(5f, HB_Rules.Instance.HelmetSize);

                Assert.True(game.Shows("Options | How to play | Settings | [Credits]", 120, "1 B"));
                Assert.False(HB_Rules.Instance.Pause);
            }
            finally
            {
                InputScript.Reset();
                game.BackToTitle();
            }
        }

        [Fact]
        public void J05_SetUpAMatchTrialValuesSidesForFourPadsAndTwoCharacters()
        {
            game.ToMenus();
            game.Input("2 stick 0 0", "3 stick 0 0", "4 stick 0 0");
            try
            {
                // Setup: a value the trial doesn't take is greyed, and confirming takes the trial's.
                Assert.True(game.Shows("Game setup", 300, "wait 30", "1 A"));
                Assert.True(game.Shows("(not in the trial)", 60, "wait 30", "1 DPadRight", "wait 5", "1 DPadRight"));
                Assert.True(game.Shows("Choose sides", 300, "wait 5", "1 A"));
                Assert.Equal(5 * 60, HB_Rules.Instance.RoundMaxTime);
                Assert.Equal(3, HB_Rules.Instance.MaxAllowedScore);
                Assert.Equal(0, HB_Rules.Instance.TeamSize);
                Assert.Contains("Unassigned | Player One | Player Two | Player Three | Player Four | Blue | Red", game.Screen);

                // Each pad takes its own seat; two a side, so pad 1 finds red full and goes blue.
                game.Input("wait 60", "2 DPadRight", "wait 5", "3 DPadLeft", "wait 5", "4 DPadLeft", "wait 5", "1 DPadLeft",
                    "wait 5", "1 DPadRight");
                game.Ticks(90);
                Assert.Contains("Blue | Player One | Player Two | Red | Player Three | Player Four", game.Screen);
                Assert.True(game.Shows("Choose outfits", 300, "1 A"));
                Assert.Equal(new[] { TeamEnum.BLUE, TeamEnum.BLUE, TeamEnum.RED, TeamEnum.RED },
                    new[] { PlayerIndex.One, PlayerIndex.Two, PlayerIndex.Three, PlayerIndex.Four }.Select(p => HB_Rules.Instance.GetTeamByIndex(p)));

                // The trial offers two characters: the team's pick turns between them.
                game.Ticks(60);
                string first = MenusBlueCharacter();
                game.Input("1 DPadRight");
                Assert.True(game.TickUntil(() => MenusBlueCharacter() != first, 30));
                string second = MenusBlueCharacter();
                game.Input("wait 5", "2 DPadRight");
                Assert.True(game.TickUntil(() => MenusBlueCharacter() == first, 30));
                Assert.Equal(new[] { "Ants", "Plates" }, new[] { first, second }.OrderBy(n => n));

                // Back keeps the seats; back again frees them.
                Assert.True(game.Shows("Choose sides", 120, "wait 5", "1 B"));
                Assert.Contains("Blue | Player One | Player Two | Red | Player Three | Player Four", game.Screen);
                Assert.True(game.Shows("Game setup", 120, "wait 5", "1 B"));
                Assert.Equal(0, HB_Rules.Instance.BluePlayers + HB_Rules.Instance.RedPlayers);
            }
            finally
            {
                InputScript.Reset();
                game.BackToTitle();
            }
        }




        // Exit() only raises the stand-in's flag, and Escape leaves the engine's own exit flag up: both
        // are lowered so the one game goes on for the tests after this one.
        private void MenusClearExit()
        {
            typeof(Microsoft.Xna.Framework.Game).GetField("exitRequested", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(game.Game, false);
            typeof(Belvavio.Engine.Core.Application).GetField("exit", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        }

        // The menu music's cue, which the game keeps to itself.
        private static Cue MenusMusicCue()
        {
            return (Cue)typeof(HB_AudioManager).GetField("musicCue", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        private string MenusBlueCharacter()
        {
            string screen = game.Screen;
            int at = screen.IndexOf("Blue team | ");
            return at < 0 ? null : screen.Substring(at + 12).Split(' ')[0];
        }
    }
}
