using System;
using Microsoft.Xna.Framework;

namespace Pellarel.Xna.Timing
{
    /// <summary>
    /// <para>
    /// Runs its action once, when its time has passed since the storyboard first updated it.
    /// </para>
    /// </summary>
    public class ActionTimeline
    {
        private float timeMs;
        private Action action;
        private TimeSpan? start;

        public ActionTimeline(float timeMs, Action action)
        {
            this.timeMs = timeMs;
            this.action = action;
        }

        /// <returns>True once the action has run</returns>
        internal bool Update(GameTime gameTime)
        {
            if (start == null)
                start = gameTime.TotalGameTime;

            if ((gameTime.TotalGameTime - start.Value).TotalMilliseconds < timeMs)
                return false;

            action();
            return true;
        }
    }
}
