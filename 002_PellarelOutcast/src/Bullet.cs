using System;
using Lidgren.Network;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Pellarel.Network;
using Pellarel.Xna.Interfaces;

namespace Pellarel.Outcast
{
    /// <summary>
    /// Flies from its origin on every client. The client that fired it disposes it after its lifetime.
    /// </summary>
    public class Bullet : DistributableObject, IUpdatable, IRenderable
    {
        public const float Lifetime = 2000;

        private DistributableProperty<Vector2> _origin;
        private DistributableProperty<Vector2> _velocity;
        private TimeSpan? firstUpdate;
        private float age;

        public Bullet() : base()
        {
            _origin = DistributableProperty<Vector2>.Register("Origin", this, NetChannel.ReliableInOrder1);
            _velocity = DistributableProperty<Vector2>.Register("Velocity", this, NetChannel.ReliableInOrder1);
        }

        /// <summary>
        /// Where the bullet was fired from.
        /// </summary>
        [Distribute]
        public Vector2 Origin
        {
            get { return _origin.GetValue(); }
            set { _origin.SetValue(value); }
        }

        [Distribute]
        public Vector2 Velocity
        {
            get { return _velocity.GetValue(); }
            set { _velocity.SetValue(value); }
        }

        public void Update(GameTime gameTime)
        {
            if (firstUpdate == null)
                firstUpdate = gameTime.TotalGameTime;

            age = (float)(gameTime.TotalGameTime - firstUpdate.Value).TotalSeconds;
            if (IsCreatedLocally && age * 1000 >= Lifetime)
                DistributionSession.Dispose(this);
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            // Velocity stays zero until the server's echo has brought the values.
            if (Velocity != Vector2.Zero)
                spriteBatch.Draw(Global.BulletTexture, Origin + Velocity * age, Color.White);
        }
    }
}
