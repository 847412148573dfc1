/*
 * Keeps a two-way table of which collision groups collide: each group maps to a flag set of its
 * partners, Add and Remove update both directions, and Collides reads one entry.
 */
using System;
using System.Collections.Generic;

namespace Pellarel.Xna.Collision
{
    public class CollisionBinding
    {
        /// <summary>
        /// Each value is the OR of every group its key collides with.
        /// </summary>
        private Dictionary<CollisionGroup, CollisionGroup> CollidingGroups = new Dictionary<CollisionGroup, CollisionGroup>();

        /// <summary>
        /// Example: Add(A, B|C) yields A→B|C, B→A and C→A, ORed onto any existing entries.
        /// </summary>
        public void Add(CollisionGroup g1, CollisionGroup groups)
        {
            if (!CollidingGroups.ContainsKey(g1))
                CollidingGroups.Add(g1, groups);
            else
                CollidingGroups[g1] |= groups;

            // Mirrors the pairing so Collides(B, A) matches Collides(A, B).
            foreach (CollisionGroup c in Enum.GetValues(typeof(CollisionGroup)))
                if (CollisionGroupExtensions.HasFlag(groups, c))
                {
                    if (!CollidingGroups.ContainsKey(c))
                        CollidingGroups.Add(c, g1);
                    else
                        CollidingGroups[c] |= g1;
                }
        }

        public void Remove(CollisionGroup g1, CollisionGroup groups)
        {
            // Only clears bits; keys are never removed, and absent keys are skipped.
            if (CollidingGroups.ContainsKey(g1))
                CollidingGroups[g1] &= ~groups;

            foreach (CollisionGroup c in Enum.GetValues(typeof(CollisionGroup)))
                if (CollisionGroupExtensions.HasFlag(groups, c))
                    if (CollidingGroups.ContainsKey(c))
                        CollidingGroups[c] &= ~g1;
        }

        public bool Collides(CollisionGroup g1, CollisionGroup g2)
        {
            // The indexer throws KeyNotFoundException if g1 never appeared in any Add call.
            return CollisionGroupExtensions.HasFlag(CollidingGroups[g1], g2);
        }
    }
}
