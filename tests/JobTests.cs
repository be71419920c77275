// One short test a job, from the program's start, driven as a player drives it: input lines in, the
// screen and sound lines out. The jobs follow one game, so they run in the order of their names
// (J01, J02, ...), each going on from where the one before left the game; the class is split over
// JobTests*.cs files.
using Belvavio.Hammerball;
using Xunit;

namespace Tests
{
    [Collection("Game")]
    [TestCaseOrderer("Tests.ByNameOrderer", "Tests")]
    public partial class JobTests
    {
        private readonly GameFixture game;

        public JobTests(GameFixture game)
        {
            this.game = game;
        }

        [Fact]
        public void J01_StartLoadsTheScreensAndTheDemoMatchPlaysBehindTheTitle()
        {
            // The fixture has started the game: the main menu screen is up, on its title layer.
            Assert.Equal("MainMenuScreen", game.ScreenName);
            int mark = game.Mark;
            game.Ticks(600);
            Assert.Contains("sound: ", game.Printed(mark));
            Assert.NotEmpty(HB_GameManager.Instance.PlayerList);
        }
    }
}

