/*
 * Simulates a ship's motion from thrust, turn and brake inputs. A locally created ship turns its
 * MovementState flags into acceleration and rotation on each Update, integrates them, and
 * publishes the full state as a ShipSyncData. A ship from elsewhere copies each accepted
 * ShipSyncData into its fields in the SyncData setter and then runs the same integration between
 * snapshots. Livetime goes over the reliable channel and decides whether the ship is drawn.
 */
using System;
using Lidgren.Network;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Pellarel.Network;
using Pellarel.Outcast.Network;
using Pellarel.Xna.Interfaces;

namespace Pellarel.Outcast
{
    /// <summary>
    /// The ship created on this client moves by its MovementState flags and sends its motion as SyncData.
    /// A ship from another client takes its motion from the last SyncData it received.
    /// </summary>
    public class Ship : DistributableObject, IUpdatable, IRenderable
    {
        // Pixels per second squared, radians per second, share of the speed lost per second, pixels per second.
        const float Thrust = 200;
        const float TurnSpeed = 3;
        const float BrakeRate = 2;
        const float BulletSpeed = 400;

        private DistributableProperty<ObjectLivetime> _livetime;
        private DistributableProperty<ShipSyncData> _syncData;
        private Vector2 velocity;
        private float acceleration;
        private float rotation;
        private TimeSpan lastUpdate;

        /// <summary>
        /// The position last received through the network.
        /// </summary>
        public Vector2 ghostPosition;

        public Vector2 Position { get; set; }

        /// <summary>
        /// Heading in radians.
        /// </summary>
        public float Direction { get; set; }

        public MovementState MovementState { get; set; }

        public Ship() : base()
        {
            _livetime = DistributableProperty<ObjectLivetime>.Register("Livetime", this, NetChannel.ReliableInOrder1);
            // Each update sends a whole snapshot, so one lost on this unreliable channel is
            // replaced by the next.
            _syncData = DistributableProperty<ShipSyncData>.Register("SyncData", this, NetChannel.Unreliable);
        }

        [Distribute]
        public ObjectLivetime Livetime
        {
            get { return _livetime.GetValue(); }
            set { _livetime.SetValue(value); }
        }

        [Distribute]
        public ShipSyncData SyncData
        {
            get { return _syncData.GetValue(); }
            set
            {
                // The fields below are only touched when SetValue reports true.
                if (_syncData.SetValue(value))
                {
                    // Kept for local and remote ships alike.
                    ghostPosition = value.Position;
                    // A locally created ship keeps its own state, so its motion is driven only by
                    // its own flags.
                    if (!IsCreatedLocally)
                    {
                        Position = value.Position;
                        velocity = value.Velocity;
                        acceleration = value.Acceleration;
                        Direction = value.Direction;
                        rotation = value.Rotation;
                        MovementState = value.MovementState;
                    }
                }
            }
        }

        private Vector2 Heading
        {
            // Unit vector of Direction: 0 gives (1, 0), π/2 gives (0, 1).
            get { return new Vector2((float)Math.Cos(Direction), (float)Math.Sin(Direction)); }
        }

        public void Accelerate()
        {
            // These methods only set bits; a flag stays set until MovementState is assigned.
            MovementState |= MovementState.Accelerating;
        }

        public void Break()
        {
            MovementState |= MovementState.Breaking;
        }

        public void RotateLeft()
        {
            MovementState |= MovementState.RotatingLeft;
        }

        public void RotateRight()
        {
            MovementState |= MovementState.RotatingRight;
        }

        /// <summary>
        /// Fires a bullet from the ship's position along its heading.
        /// </summary>
        public void Fire()
        {
            // Created through the session so it is distributed; the bullet disposes itself after
            // its lifetime.
            Bullet bullet = DistributionSession.CreateObject<Bullet>();
            bullet.Origin = Position;
            // The ship's velocity is added to the muzzle speed: moving at (100, 0) with Direction
            // 0 gives (500, 0).
            bullet.Velocity = velocity + Heading * BulletSpeed;
        }

        public void Update(GameTime gameTime)
        {
            // lastUpdate starts at zero, so the first update moves nothing.
            float elapsed = lastUpdate == TimeSpan.Zero ? 0 : (float)(gameTime.TotalGameTime - lastUpdate).TotalSeconds;
            lastUpdate = gameTime.TotalGameTime;

            if (IsCreatedLocally)
            {
                acceleration = MovementState.HasFlag(MovementState.Accelerating) ? Thrust : 0;
                // Right gives +3 rad/s, left −3, and both together cancel to 0.
                rotation = (MovementState.HasFlag(MovementState.RotatingRight) ? TurnSpeed : 0) - (MovementState.HasFlag(MovementState.RotatingLeft) ? TurnSpeed : 0);
            }

            // Direction changes first, so the thrust below uses the new heading.
            Direction += rotation * elapsed;
            velocity += Heading * acceleration * elapsed;
            if (MovementState.HasFlag(MovementState.Breaking))
                velocity *= Math.Max(0, 1 - BrakeRate * elapsed);
            Position += velocity * elapsed;

            // The local ship publishes its full state on every update.
            if (IsCreatedLocally)
                SyncData = new ShipSyncData { Position = Position, Velocity = velocity, Acceleration = acceleration, Direction = Direction, Rotation = rotation, MovementState = MovementState };
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            // The origin is the texture's centre, so the ship rotates about its middle.
            if (Livetime == ObjectLivetime.Created)
                spriteBatch.Draw(Global.ShipTexture, Position, null, Color.White, Direction, new Vector2(Global.ShipTexture.Width, Global.ShipTexture.Height) / 2, 1, SpriteEffects.None, 0);
        }
    }
}
