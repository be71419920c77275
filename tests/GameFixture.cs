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
        private readonly StringBuilder output = new StringBuilder();
        public readonly Hammerball Game = Hammerball.Instance;

        public GameFixture()
        {
            Console.SetOut(TextWriter.Synchronized(new StringWriter(output)));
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

        // The last screen line printed since mark, without its "screen: ".
        public string LastScreen(int mark)
        {
            string[] lines = Printed(mark).Split('\n');
            for (int i = lines.Length - 1; i >= 0; i--)
            {
                if (lines[i].StartsWith("screen: "))
                    return lines[i].Substring(8).TrimEnd('\r');
            }
            return null;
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

        // Input, then steps until the screen line shows the text.
        public bool Shows(string text, int maxTicks, params string[] lines)
        {
            int mark = Mark;
            Input(lines);
            return TickUntil(() => (LastScreen(mark) ?? string.Empty).Contains(text), maxTicks);
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
