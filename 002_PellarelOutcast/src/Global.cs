/*
 * Loads the ship and bullet textures into static fields that Ship and Bullet draw with; Load must
 * run before the first draw, or they are null.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Pellarel.Outcast
{
    /// <summary>
    /// Content shared by all game objects.
    /// </summary>
    public static class Global
    {
        public static Texture2D ShipTexture;
        public static Texture2D BulletTexture;

        public static void Load(ContentManager content)
        {
            ShipTexture = content.Load<Texture2D>("Textures/Ship");
            BulletTexture = content.Load<Texture2D>("Textures/Bullet");
        }
    }
}
