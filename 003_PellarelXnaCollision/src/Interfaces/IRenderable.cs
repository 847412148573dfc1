/*
 * Lets an object draw itself into a SpriteBatch the caller provides.
 */
using Microsoft.Xna.Framework.Graphics;

namespace Pellarel.Xna.Interfaces
{
    public interface IRenderable
    {
        void Draw(SpriteBatch spriteBatch);
    }
}
