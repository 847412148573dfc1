using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Pellarel.Xna.Debug
{
    /// <summary>
    /// <para>
    /// Overlay of named values, one line each in the order they were first set, and the frame rate.
    /// </para>
    /// </summary>
    public static class Debugger
    {
        private static SpriteFont font;
        private static List<string> names = new List<string>();
        private static Dictionary<string, object> values = new Dictionary<string, object>();
        private static Stopwatch clock = Stopwatch.StartNew();
        private static long secondStart;
        private static int frames;
        private static int fps;

        public static void Initialize(SpriteFont spriteFont)
        {
            font = spriteFont;
        }

        public static void SetValue(string name, object value)
        {
            if (!values.ContainsKey(name))
                names.Add(name);

            values[name] = value;
        }

        /// <summary>
        /// <para>
        /// Draws the overlay in a batch of its own and counts the frame.
        /// </para>
        /// </summary>
        public static void Draw(SpriteBatch spriteBatch)
        {
            frames++;
            if (clock.ElapsedMilliseconds - secondStart >= 1000)
            {
                fps = frames;
                frames = 0;
                secondStart = clock.ElapsedMilliseconds;
            }

            spriteBatch.Begin();
            Vector2 position = new Vector2(10, 10);
            foreach (string name in names)
            {
                spriteBatch.DrawString(font, name + " " + values[name], position, Color.White);
                position.Y += font.LineSpacing;
            }
            spriteBatch.End();
        }

        /// <summary>
        /// <para>
        /// Frames drawn in the last whole second.
        /// </para>
        /// </summary>
        public static int GetFPS()
        {
            return fps;
        }
    }
}
