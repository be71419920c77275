// Stands in for XNA 3.1's Keyboard and KeyboardState. The keys come from InputScript ("key <Key>"
// lines); default(KeyboardState) has every key up.
using System;

namespace Microsoft.Xna.Framework.Input
{
    public static class Keyboard
    {
        public static KeyboardState GetState()
        {
            return InputScript.Keyboard;
        }
    }

    public struct KeyboardState
    {
        private readonly Keys[] keys;

        public KeyboardState(params Keys[] keys)
        {
            this.keys = keys == null ? null : (Keys[])keys.Clone();
        }

        public bool IsKeyDown(Keys key)
        {
            return this.keys != null && Array.IndexOf(this.keys, key) >= 0;
        }

        public bool IsKeyUp(Keys key)
        {
            return !this.IsKeyDown(key);
        }
    }
}
