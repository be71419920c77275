// The GUI screens of master.dat: each screen the game builds from it finds every panel its code
// looks up (HB_*Screen, HB_GUI, HB_Rules, HB_Ball, HB_Player), of the type the code casts it to, with the
// select index, start state and SELECT effect the code relies on.
using System;
using System.Collections.Generic;
using Belvavio.Engine.Graphics;
using Belvavio.Engine.Gui;
using Belvavio.Engine.Resource;
using Belvavio.Hammerball;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Joining the "Game" collection puts these tests in the collection that shares GameFixture, so
    /// xunit does not run them in parallel with the other game tests.
    /// </summary>
    [Collection("Game")]
    public class GuiScreenTests
    {
        /// <summary>
        /// Shared by every instance, so the check-then-load below runs as a single step even if two
        /// test classes are constructed at once.
        /// </summary>
        static readonly object loadLock = new object();

        public GuiScreenTests()
        {
            lock (loadLock)
            {
                // A loader is built only when ContentLoader.Instance is null, so an existing
                // loader is left in place.
                if (ContentLoader.Instance == null)
                    new DefaultContentLoader(null, string.Empty);
                // master.dat is read at most once per process, and every screen key below is
                // deserialised from it.
                if (!MasterModelFile.IsLoaded)
                    MasterModelFile.Read("Content/Data/master.dat");
            }
        }

        // A child path from the root, then ":Type" (the cast), "=n" (SelectIndex), "+" or "-" (starts enabled
        // or disabled); "<path" asks for a SELECT effect from the root on that panel ("<" the root itself).
        public static IEnumerable<object[]> Screens()
        {
            // With no lookups, this case only checks that the key deserialises without throwing.
            yield return S("HammerballBelvavio.gui");
            yield return S("HammerballLoading.gui", "loading/play");
            yield return S("HammerballStart.gui", "start");
            yield return S("HammerballCredits.gui", "selector");
            yield return S("HammerballUpSell.gui", "Panel");
            yield return S("HammerballArrow.gui", "Panel/hammerball_arrow:Sprite", "Panel/name:Label");
            // "menu/play=0" expects SelectIndex 0, "logo+" expects logo to start enabled and
            // "dialog-" expects it to start disabled; "menu/help" is checked only for existing.
            yield return S("HammerballMainMenu.gui", "menu/play=0", "menu/options=1", "menu/quit=2", "menu/help", "logo+", "dialog-");
            // A lone "<" gives an empty path, which Walk turns into the root, so it asks for a
            // SELECT effect from the root on itself.
            yield return S("HammerballOptions.gui", "<", "options/menu/howtoplay=0", "options/menu/settings=1", "options/menu/credits=2",
                "options/settings/volume=0", "options/settings/volume/slider:Sprite", "options/settings/music=1",
                "options/settings/music/on2", "options/settings/music/off2", "options/settings/vibration=2",
                "options/settings/vibration/on", "options/settings/vibration/off",
                "options/howtoplay/page0+", "options/howtoplay/page1-", "options/howtoplay/page2-");
            // Row i gets SelectIndex i, so "setup/menu/score=1" is expected, along with that row's
            // ValueBox and its unavailable, left and right children.
            List<string> setup = new List<string> { "<" };
            string[] rows = { "time", "score", "teamsizes" };
            for (int i = 0; i < rows.Length; i++)
            {
                string row = "setup/menu/" + rows[i];
                setup.AddRange(new[] { row + "=" + i, row + "/value:ValueBox", row + "/value/unavailable", row + "/value/left", row + "/value/right" });
            }
            yield return S("HammerballSetupGame.gui", setup.ToArray());
            // The 3 sides times 4 seats give 24 entries: unassigned seats must start enabled and
            // blue or red seats disabled, and each seat needs a name Label.
            List<string> teams = new List<string> { "<sides" };
            foreach (string side in new[] { "unassigned", "blue", "red" })
            {
                foreach (string seat in new[] { "PLAYER_ONE", "PLAYER_TWO", "PLAYER_THREE", "PLAYER_FOUR" })
                    teams.AddRange(new[] { "sides/" + side + "/" + seat + (side == "unassigned" ? "+" : "-"), "sides/" + side + "/" + seat + "/name:Label" });
            }
            foreach (string team in new[] { "blue", "red" })
                teams.AddRange(new[] { "teams/" + team + "/portrait:Sprite", "teams/" + team + "/label:Label" });
            yield return S("HammerballTeams.gui", teams.ToArray());
            yield return S("HammerballPause.gui", "pause-", "pause/resume=0", "pause/controls=1", "pause/quit=2", "hammerball_controls-");
            List<string> hud = new List<string> { "hud/time:Label", "hud/shade:Label" };
            foreach (string team in new[] { "blue", "red" })
                hud.AddRange(new[] { "hud/" + team + "/score:Label", "hud/" + team + "/shade:Label" });
            // All nine splashes must start disabled.
            foreach (string splash in new[] { "save", "out", "coopballkill", "suicidesave", "ballkill", "alleyoop", "curveball", "score", "own_goal" })
                hud.Add("Splashes/" + splash + "-");
            yield return S("HammerballHud.gui", hud.ToArray());
            // The 2 teams times 3 rows times 4 cells give 24 Labels, plus each team's two sums and
            // the winner's name.
            List<string> board = new List<string> { "<scoreboard", "winner/Name:Label" };
            foreach (string team in new[] { "blue", "red" })
            {
                foreach (string row in new[] { "row0", "row1", "row2" })
                {
                    foreach (string cell in new[] { "goals", "kills", "name", "style" })
                        board.Add("scoreboard/" + team + "/" + row + "/" + cell + ":Label");
                }
                board.AddRange(new[] { "scoreboard/" + team + "/sum/kills:Label", "scoreboard/" + team + "/sum/goals:Label" });
            }
            yield return S("HammerballScoreBoard.gui", board.ToArray());
        }

        /// <summary>
        /// The params array becomes the second element, so the theory receives it as one string[].
        /// </summary>
        static object[] S(string key, params string[] lookups)
        {
            return new object[] { key, lookups };
        }

        [Theory]
        [MemberData(nameof(Screens))]
        public void ScreenFindsEveryPanelItsCodeLooksUp(string key, string[] lookups)
        {
            GuiScreen screen = GuiScreen.DeSerialise_NEW(key);

            foreach (string lookup in lookups)
            {
                // An effect lookup only checks for a SELECT effect, so it skips the path, type,
                // index and state checks below.
                if (lookup.StartsWith("<"))
                {
                    GuiPanel target = Walk(screen.Root, lookup.Substring(1));
                    // Both panels are matched by reference: the root must be the activator and the
                    // walked panel the target.
                    Assert.True(screen.PanelEffects.Exists(e => e.TargetPanel == target && e.ActivatorPanel == screen.Root
                        && e.ActivationEvent == GuiPanel.EventType.SELECT), key + ": no SELECT effect on " + lookup);
                    continue;
                }
                // Cutting at the first marker leaves only the path, so
                // "options/settings/volume/slider:Sprite" becomes
                // "options/settings/volume/slider".
                string path = lookup.Split(':', '=', '+', '-')[0];
                GuiPanel panel = Walk(screen.Root, path);
                Assert.True(panel != null, key + ": no " + path);
                if (lookup.Contains(":"))
                    Assert.IsAssignableFrom(typeof(GuiPanel).Assembly.GetType("Belvavio.Engine.Gui." + lookup.Split(':')[1]), panel);
                if (lookup.Contains("="))
                    Assert.Equal(int.Parse(lookup.Split('=')[1]), panel.SelectIndex);
                // The last character decides the state: '+' needs Enabled true and '-' needs
                // false, while an entry without either leaves Enabled unchecked.
                if (lookup.EndsWith("+") || lookup.EndsWith("-"))
                    Assert.True(panel.Enabled == lookup.EndsWith("+"), key + ": " + lookup);
            }
        }

        // The screens whose constructors need no loaded game build as the game builds them.
        [Fact]
        public void ScreensBuildThroughTheirConstructors()
        {
            // Passes as long as no constructor throws.
            new HB_LoadingScreen();
            new HB_FakeLoadingScreen();
            new HB_UpSellScreen();
            new HB_StatisticsScreen();
        }

        /// <summary>
        /// "menu/play" resolves to root.GetChild("menu").GetChild("play"). Empty segments are
        /// dropped, and once a child is missing the result stays null to the end.
        /// </summary>
        static GuiPanel Walk(GuiPanel root, string path)
        {
            GuiPanel p = root;
            foreach (string name in path.Split('/', StringSplitOptions.RemoveEmptyEntries))
                p = p == null ? null : p.GetChild(name);
            return p;
        }
    }
}
