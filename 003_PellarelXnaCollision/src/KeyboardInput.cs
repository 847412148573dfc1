using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Pellarel.Xna
{
    /// <summary>
    /// <para>
    /// Keyboard state of the listed keys, as of the last update and the one before. Keys that are not listed are neither down nor up.
    /// </para>
    /// </summary>
    public class KeyboardInput
    {
        private Keys[] keys;
        private KeyboardState current;
        private KeyboardState previous;

        public KeyboardInput(KeyboardState state, Keys[] keys)
        {
            this.keys = keys;
            current = state;
            previous = state;
        }

        public bool IsDown(Keys key)
        {
            return Array.IndexOf(keys, key) >= 0 && current.IsKeyDown(key);
        }

        public bool IsUp(Keys key)
        {
            return Array.IndexOf(keys, key) >= 0 && current.IsKeyUp(key);
        }

        /// <summary>
        /// <para>
        /// True when the key is down now and was up in the state before.
        /// </para>
        /// </summary>
        public bool IsPressed(Keys key)
        {
            return IsDown(key) && previous.IsKeyUp(key);
        }

        public void Update(KeyboardState state, GameTime gameTime)
        {
            previous = current;
            current = state;
        }
    }
}
