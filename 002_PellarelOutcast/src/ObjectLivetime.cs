/*
 * Two single-bit values that mark an object as created or destroyed.
 */
namespace Pellarel.Outcast
{
    public enum ObjectLivetime:uint
    {
        Created = 1 << 0,
        Destroyed = 1 << 1,
    }
}
