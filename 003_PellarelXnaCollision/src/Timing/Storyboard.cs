/*
 * Updates every held timeline on each call and drops each one whose Update reports that its action
 * has run.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Pellarel.Xna.Timing
{
    /// <summary>
    /// <para>
    /// Holds timelines until their actions have run.
    /// </para>
    /// </summary>
    public class Storyboard
    {
        private List<ActionTimeline> timelines = new List<ActionTimeline>();

        public void Add(ActionTimeline timeline)
        {
            timelines.Add(timeline);
        }

        public void Update(GameTime gameTime)
        {
            // Looping over a copy allows removal inside the loop; a timeline added by an action
            // waits until the next Update.
            foreach (ActionTimeline timeline in timelines.ToArray())
                if (timeline.Update(gameTime))
                    timelines.Remove(timeline);
        }
    }
}
