using System;

namespace Pellarel.Network
{
    /// <summary>
    /// <para>
    /// Random generator that generates a unique key
    /// </para>
    /// </summary>
    public class UniqueKeyGenerator  : Random
    {
        /// <summary>
        /// <para>
        /// Variables that are needed to create unique integer value in .NET framework version.
        /// </para>
        /// </summary>
        private const uint  A = 1664525;
        private const uint  C = 1013904223;

        private ulong seed;

        /// <summary>
        /// <para>
        /// Constructor that takes in a seed and creates an implicit generator. Best to use GUID for seed
        /// </para>
        /// </summary>
        /// <param name="seed">Seed for generating</param>
        public UniqueKeyGenerator(int seed)
        {
            // A negative seed sign-extends, so -1 becomes 0xFFFFFFFFFFFFFFFF.
            this.seed = (ulong)seed;
        }

        /// <summary>
        /// <para>
        /// Generates new Key value
        /// </para>
        /// </summary>
        /// <returns>The key that will be generated</returns>
        public override int Next()
        {
            // Wraps modulo 2^64; only the low 32 bits are returned, and they depend only on the
            // low 32 bits of the state. From seed 0 the first key is 1013904223; results above
            // int.MaxValue come back negative.
            seed = seed * A + C;
            return (int)(seed & 0xffffffffL);
        }
    }
}
