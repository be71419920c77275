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
