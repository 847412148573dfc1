using System;

namespace Pellarel.Xna.Collision
{
    /// <summary>
    /// <para>
    /// Collision groups, one bit each, so that several groups can be held in one value.
    /// </para>
    /// </summary>
    [Flags]
    public enum CollisionGroup
    {
        Group1 = 1 << 0,
        Group2 = 1 << 1,
        Group3 = 1 << 2,
        Group4 = 1 << 3,
        Group5 = 1 << 4,
        Group6 = 1 << 5,
        Group7 = 1 << 6,
        Group8 = 1 << 7
    }

    public static class CollisionGroupExtensions
    {
        /// <summary>
        /// <para>
        /// True when every bit of group is set in groups.
        /// </para>
        /// </summary>
        public static bool HasFlag(this CollisionGroup groups, CollisionGroup group)
        {
            return (groups & group) == group;
        }
    }
}
