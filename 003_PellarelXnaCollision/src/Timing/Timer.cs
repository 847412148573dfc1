using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Pellarel.Xna.Timing
{
    /// <summary>
    /// <para>
    /// Runs named actions at most once per interval of game time.
    /// </para>
    /// </summary>
    public static class Timer
    {
        private static Dictionary<string, double> lastRun = new Dictionary<string, double>();

        /// <summary>
        /// <para>
        /// Runs the action when the name has never run, or when at least intervalMs of game time have passed since it last ran.
        /// </para>
        /// </summary>
        public static void Run(string name, GameTime gameTime, float intervalMs, Action action)
        {
            double now = gameTime.TotalGameTime.TotalMilliseconds;
            double last;
            if (lastRun.TryGetValue(name, out last) && now - last < intervalMs)
                return;

            lastRun[name] = now;
            action();
        }
    }
}
