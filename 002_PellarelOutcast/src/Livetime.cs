/*
 * A uint-backed enum with two states, Created and Disposed; its default, zero, matches neither.
 */
using Microsoft.Xna.Framework;

namespace Pellarel.Outcast
{
    public enum Livetime : uint
    {
        Created = 1,
        Disposed = 2
    }
}
