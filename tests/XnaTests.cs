/*
 * Unit tests of the Pellarel.Xna helpers, run without networking and using TestSession.At only to
 * build GameTime values. They cover collision bindings that answer in both directions, keyboard
 * states over successive updates, a Timer keyed by name, and a Storyboard timeline that fires
 * once.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Pellarel.Xna.Collision;
using Pellarel.Xna.Timing;
using Xunit;
using KeyboardInput = Pellarel.Xna.KeyboardInput;

namespace Pellarel.Tests
{
    public class XnaTests
    {
        [Fact]
        public void CollisionBindingAnswersBothWaysUntilRemoved()
        {
            CollisionBinding binding = new CollisionBinding();
            // A single Add pairs Group1 with both flags in the mask, in both directions. Group2
            // and Group3 were never paired with each other, so that query is false.
            binding.Add(CollisionGroup.Group1, CollisionGroup.Group2 | CollisionGroup.Group3);
            Assert.True(binding.Collides(CollisionGroup.Group1, CollisionGroup.Group3));
            Assert.True(binding.Collides(CollisionGroup.Group3, CollisionGroup.Group1));
            Assert.False(binding.Collides(CollisionGroup.Group2, CollisionGroup.Group3));

            // Removing the pair Group1 and Group3 clears it both ways and leaves Group1 and Group2
            // paired.
            binding.Remove(CollisionGroup.Group1, CollisionGroup.Group3);
            Assert.False(binding.Collides(CollisionGroup.Group1, CollisionGroup.Group3));
            Assert.False(binding.Collides(CollisionGroup.Group3, CollisionGroup.Group1));
            Assert.True(binding.Collides(CollisionGroup.Group2, CollisionGroup.Group1));
        }

        [Fact]
        public void CollidesOnAGroupNeverAddedThrows()
        {
            CollisionBinding binding = new CollisionBinding();
            binding.Add(CollisionGroup.Group1, CollisionGroup.Group2);
            // Group4 was never added, so asking about it throws even though Group1 is known.
            Assert.Throws<KeyNotFoundException>(() => binding.Collides(CollisionGroup.Group4, CollisionGroup.Group1));
        }

        [Fact]
        public void KeyIsPressedOnlyOnTheFirstUpdateItIsDown()
        {
            // Only Space is watched. A is down in the next state but unwatched, so both IsDown and
            // IsUp are expected to be false for it.
            KeyboardInput input = new KeyboardInput(new KeyboardState(), new Keys[] { Keys.Space });
            input.Update(new KeyboardState(Keys.Space, Keys.A), TestSession.At(16));
            Assert.True(input.IsPressed(Keys.Space));
            Assert.False(input.IsDown(Keys.A));
            Assert.False(input.IsUp(Keys.A));

            // Space is still held at 32 ms, so it counts as down but no longer as pressed. It
            // becomes up after the empty state at 48 ms.
            input.Update(new KeyboardState(Keys.Space), TestSession.At(32));
            Assert.True(input.IsDown(Keys.Space));
            Assert.False(input.IsPressed(Keys.Space));

            input.Update(new KeyboardState(), TestSession.At(48));
            Assert.True(input.IsUp(Keys.Space));
        }

        [Fact]
        public void TimerRunsAgainOnlyAfterItsInterval()
        {
            int runs = 0;
            // Calls with the same name share one timer. With a 100 ms interval it runs at 0 ms,
            // skips 50 and 99, and runs again at 100, which gives 2 runs.
            foreach (double ms in new double[] { 0, 50, 99, 100 })
                Timer.Run("XnaTests.Timer", TestSession.At(ms), 100, () => runs++);
            Assert.Equal(2, runs);
        }

        [Fact]
        public void StoryboardRunsATimelineOnceAfterItsTime()
        {
            int runs = 0;
            Storyboard storyboard = new Storyboard();
            storyboard.Add(new ActionTimeline(1000, () => runs++));
            // The first Update at 5000 ms starts the 1000 ms timeline, so 5999 is 999 ms in and
            // nothing runs. At 6000 it runs, and at 9000 it does not run again.
            storyboard.Update(TestSession.At(5000));
            storyboard.Update(TestSession.At(5999));
            Assert.Equal(0, runs);

            storyboard.Update(TestSession.At(6000));
            storyboard.Update(TestSession.At(9000));
            Assert.Equal(1, runs);
        }
    }
}
