// Stands in for the XNA 3.1 input devices: the pads and keyboard are fed with text lines, one
// command a line, queued as they are read and applied at the start of each game step:
//   <pad> <Button>...          pad 1-4; the buttons are down for one step
//   <pad> hold <Button>...     down until released
//   <pad> release <Button>...
//   <pad> stick <x> <y>        left thumbstick, -1..1 (0 0 centres it); rstick for the right one
//   key <Key>                  an XNA key, down for one step
//   wait <n>                   the following lines are applied n steps later
// Button and key names are the XNA ones; LeftTrigger/RightTrigger also pull the trigger fully.
// Pad 1 is connected from the start, another pad once a line names it. Lines that cannot be read
// are reported on standard error and skipped.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;

namespace Microsoft.Xna.Framework.Input
{
    public static class InputScript
    {
        private class Pad
        {
            public bool Connected;
            public Buttons Held;
            public Buttons Tapped;
            public Vector2 Left;
            public Vector2 Right;
        }

        private static readonly object sync = new object();
        private static readonly Queue<string> lines = new Queue<string>();
        private static readonly Pad[] pads = new Pad[4];
        private static readonly List<Keys> tappedKeys = new List<Keys>();
        private static int delay;
        private static bool started;

        internal static readonly GamePadState[] Pads = new GamePadState[4];
        internal static KeyboardState Keyboard;

        static InputScript()
        {
            Reset();
        }

        // Standard input is read on a background thread. Any other reader is read to its end at
        // once, so every line is queued before the next Game.Tick.
        public static void Start(TextReader reader)
        {
            lock (sync)
            {
                started = true;
            }
            if (reader == Console.In)
            {
                Thread thread = new Thread(() => ReadAll(reader));
                thread.IsBackground = true;
                thread.Name = "InputScript";
                thread.Start();
            }
            else
            {
                ReadAll(reader);
            }
        }

        // Back to the start state: queue empty, no wait, only pad 1 connected, nothing pressed.
        public static void Reset()
        {
            lock (sync)
            {
                lines.Clear();
                tappedKeys.Clear();
                delay = 0;
                for (int i = 0; i < pads.Length; i++)
                {
                    pads[i] = new Pad();
                }
                pads[0].Connected = true;
                Publish();
            }
        }

        internal static void StartIfIdle(TextReader reader)
        {
            lock (sync)
            {
                if (started)
                {
                    return;
                }
            }
            Start(reader);
        }

        // Called by Game.Tick before Update: one-step presses end, then the due lines are applied.
        internal static void Step()
        {
            lock (sync)
            {
                foreach (Pad pad in pads)
                {
                    pad.Tapped = 0;
                }
                tappedKeys.Clear();
                if (delay > 0)
                {
                    delay--;
                }
                while (delay == 0 && lines.Count > 0)
                {
                    string line = lines.Dequeue();
                    if (!Apply(line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)))
                    {
                        Console.Error.WriteLine("input: cannot read line, skipped: " + line);
                    }
                }
                Publish();
            }
        }

        private static void ReadAll(TextReader reader)
        {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                if (line.Trim().Length == 0)
                {
                    continue;
                }
                lock (sync)
                {
                    lines.Enqueue(line);
                }
            }
        }

        private static bool Apply(string[] words)
        {
            if (words.Length == 2 && words[0] == "wait")
            {
                int n;
                if (!int.TryParse(words[1], NumberStyles.None, CultureInfo.InvariantCulture, out n))
                {
                    return false;
                }
                delay = n;
                return true;
            }
            if (words.Length == 2 && words[0] == "key")
            {
                Keys key;
                if (!Enum.TryParse(words[1], out key) || !Enum.IsDefined(key) || char.IsDigit(words[1][0]))
                {
                    return false;
                }
                tappedKeys.Add(key);
                return true;
            }
            int index;
            if (words.Length < 2 || !int.TryParse(words[0], NumberStyles.None, CultureInfo.InvariantCulture, out index) || index < 1 || index > 4)
            {
                return false;
            }
            Pad pad = pads[index - 1];
            if (words[1] == "stick" || words[1] == "rstick")
            {
                float x, y;
                if (words.Length != 4 ||
                    !float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out x) ||
                    !float.TryParse(words[3], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
                {
                    return false;
                }
                if (words[1] == "stick")
                {
                    pad.Left = new Vector2(x, y);
                }
                else
                {
                    pad.Right = new Vector2(x, y);
                }
                pad.Connected = true;
                return true;
            }
            bool hold = words[1] == "hold";
            bool release = words[1] == "release";
            int first = hold || release ? 2 : 1;
            if (words.Length <= first)
            {
                return false;
            }
            Buttons set = 0;
            for (int i = first; i < words.Length; i++)
            {
                Buttons button;
                if (!Enum.TryParse(words[i], out button) || !Enum.IsDefined(button) || char.IsDigit(words[i][0]))
                {
                    return false;
                }
                set |= button;
            }
            if (hold)
            {
                pad.Held |= set;
            }
            else if (release)
            {
                pad.Held &= ~set;
                pad.Tapped &= ~set;
            }
            else
            {
                pad.Tapped |= set;
            }
            pad.Connected = true;
            return true;
        }

        private static void Publish()
        {
            for (int i = 0; i < pads.Length; i++)
            {
                Pad pad = pads[i];
                Buttons down = pad.Held | pad.Tapped;
                Pads[i] = pad.Connected
                    ? new GamePadState(true, pad.Left, pad.Right,
                        (down & Buttons.LeftTrigger) != 0 ? 1f : 0f, (down & Buttons.RightTrigger) != 0 ? 1f : 0f, down)
                    : new GamePadState();
            }
            Keyboard = new KeyboardState(tappedKeys.ToArray());
        }
    }
}
