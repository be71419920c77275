// The one game of the test process (Hammerball is a singleton), run through the XNA stand-in as the
// launcher runs it, but stepped with Game.Tick instead of in real time. Input goes in as the README's
// input lines; what the game prints (the screen: and sound: lines) is kept for the tests to read.
using System;
using System.IO;
using System.Text;
using System.Threading;
using Belvavio.Engine.Core;
using Belvavio.Hammerball;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Tests
{
    public sealed class GameFixture
    {
        // Keeps what is printed, and the last screen line on its own.
        private class Output : StringWriter
        {
            public string Screen = string.Empty;

            public Output(StringBuilder text) : base(text)
            {
            }

            public override void WriteLine(string line)
            {
                if (line.StartsWith("screen: "))
                    Screen = line.Substring(8);
                base.WriteLine(line);
            }
        }

        private readonly StringBuilder output = new StringBuilder();
        private readonly Output writer;
        public readonly Hammerball Game = Hammerball.Instance;

        public GameFixture()
        {
            writer = new Output(output);
            Console.SetOut(TextWriter.Synchronized(writer));
            InputScript.Start(new StringReader(string.Empty));
            Game.Start();
            // The loading screen builds the others on its own thread.
            Assert.True(TickUntil(() => ScreenName == "MainMenuScreen", 20000), Printed(0));
        }

        public string ScreenName
        {
            get { return ScreenManager.Instance.ActiveScreen == null ? null : ScreenManager.Instance.ActiveScreen.Name; }
        }

        // Where the printed text stands now, to read what comes after it.
        public int Mark
        {
            get { lock (output) { return output.Length; } }
        }

        public string Printed(int mark)
        {
            lock (output) { return output.ToString(mark, output.Length - mark); }
        }

        // How often a text was printed since mark.
        public int CountPrinted(int mark, string part)
        {
            string text = Printed(mark);
            int count = 0;
            for (int at = text.IndexOf(part); at >= 0; at = text.IndexOf(part, at + 1))
                count++;
            return count;
        }

        // The last screen line printed, without its "screen: ".
        public string Screen
        {
            get { return writer.Screen; }
        }

        public void Input(params string[] lines)
        {
            InputScript.Start(new StringReader(string.Join("\n", lines)));
        }

        public void Ticks(int count)
        {
            for (int i = 0; i < count; i++)
                Game.Tick();
        }

        // Steps until the condition holds; a millisecond between steps lets the game's own threads work.
        public bool TickUntil(Func<bool> condition, int maxTicks)
        {
            for (int i = 0; i < maxTicks; i++)
            {
                Game.Tick();
                if (condition())
                    return true;
                Thread.Sleep(1);
            }
            return false;
        }

        // Back to the main menu from wherever the game is, the way a player gets there: a match is quit
        // through its pause menu, the results and the upsell screen are left with B and Back.
        public void ToMainMenu()
        {
            for (int i = 0; i < 10 && ScreenName != "MainMenuScreen"; i++)
            {
                if (ScreenName == "GamePlayScreen")
                    Input("1 Start", "wait 30", "1 DPadDown", "wait 10", "1 DPadDown", "wait 10", "1 A");
                else if (ScreenName == "StatisticsScreen")
                    Input("1 B");
                else if (ScreenName == "UpSellScreen")
                    Input("1 Back");
                else
                    Input("1 Start");
                string screen = ScreenName;
                TickUntil(() => ScreenName != screen, 600);
            }
            Assert.Equal("MainMenuScreen", ScreenName);
        }

        // The main menu owned by pad 1, its first item focused.
        public void ToMenus()
        {
            ToMainMenu();
            Assert.True(Shows("Press Start", 600, "1 B"));
            Assert.True(Shows("[Play]", 300, "1 Start"));
        }

        // The options remember their last item: this moves to the one asked for.
        public void OptionsAt(string item)
        {
            Ticks(30);
            for (int i = 0; i < 3 && !Screen.Contains("[" + item + "]"); i++)
            {
                Input("1 DPadDown");
                Ticks(5);
            }
            Assert.Contains("How to play", Screen);
            Assert.Contains("[" + item + "]", Screen);
        }

        // Back to the title from whichever menu a test stopped in (the B key goes back for any owner), so
        // that a failure stays its own.
        public void BackToTitle()
        {
            for (int i = 0; i < 6 && !Screen.Contains("Press Start"); i++)
                Shows("Press Start", 90, "key B");
        }

        // Input, then steps until the screen line shows the text.
        public bool Shows(string text, int maxTicks, params string[] lines)
        {
            Input(lines);
            return TickUntil(() => Screen.Contains(text), maxTicks);
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
