/*
 * Parses two groups from the arguments, binds them, and prints Collides in both directions, then
 * removes the binding and prints both directions again.
 */
using System;
using Pellarel.Xna.Collision;

namespace Pellarel.Xna.Example
{
    /// <summary>
    /// <para>
    /// Binds two collision groups, then removes the binding: dotnet run -- Group1 Group2
    /// </para>
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            // Enum.Parse throws on a name that is not a CollisionGroup; because the enum is Flags,
            // "Group1, Group2" also parses, as a combined value.
            CollisionGroup g1 = Enum.Parse<CollisionGroup>(args[0]);
            CollisionGroup g2 = Enum.Parse<CollisionGroup>(args[1]);
            CollisionBinding binding = new CollisionBinding();

            binding.Add(g1, g2);
            Print("After Add", binding, g1, g2);

            binding.Remove(g1, g2);
            Print("After Remove", binding, g1, g2);
        }

        private static void Print(string when, CollisionBinding binding, CollisionGroup g1, CollisionGroup g2)
        {
            Console.WriteLine(when + ": " + g1 + " collides with " + g2 + ": " + binding.Collides(g1, g2) + ", " + g2 + " with " + g1 + ": " + binding.Collides(g2, g1));
        }
    }
}
