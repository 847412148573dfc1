/*
 * Lets an object advance its state from the caller's GameTime.
 */
using Microsoft.Xna.Framework;

namespace Pellarel.Xna.Interfaces
{
    public interface IUpdatable
    {
        void Update(GameTime gameTime);
    }
}
