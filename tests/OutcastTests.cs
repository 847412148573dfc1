/*
 * Tests for the Outcast game objects, Ship and Bullet, run over a TestSession. StartGame puts the
 * Vector2 and ShipSyncData serializers in the static dictionary, opens a session with both types
 * and joins a second client. Spawn puts a ship into play as the game does and waits for it to come
 * back Created. The tests then drive ship movement and bullet lifetime with fixed game times, and
 * the last one round-trips both serializers through one buffer without a session.
 */
using System.Collections.Generic;
using System.Linq;
using Lidgren.Network;
using Microsoft.Xna.Framework;
using Pellarel.Network;
using Pellarel.Network.Serialization;
using Pellarel.Outcast;
using Pellarel.Outcast.Network;
using Xunit;

namespace Pellarel.Tests
{
    public class OutcastTests
    {
        /// <summary>
        /// <para>
        /// A session with the serializers and types that Outcast registers, and a second client.
        /// </para>
        /// </summary>
        private static TestSession StartGame(out Dictionary<int, DistributableObject> other)
        {
            // These go in before the session starts so that Ship and Bullet properties of these
            // types can be written. The dictionary is static, so they stay registered for later
            // tests.
            DistributionSerializer.CustomTypesForSerialization[typeof(Vector2)] = new Vector2DataSerialization();
            DistributionSerializer.CustomTypesForSerialization[typeof(ShipSyncData)] = new ShipSyncDataSerialization();
            TestSession session = new TestSession(typeof(Ship), typeof(Bullet));
            other = session.JoinNew();
            return session;
        }

        /// <summary>
        /// <para>
        /// Spawns the ship as Outcast does once connected, heading along X.
        /// </para>
        /// </summary>
        private static Ship Spawn(TestSession session)
        {
            Ship ship = new Ship();
            ship.Position = new Vector2(300, 300);
            // ghostPosition starts equal to Position. The movement test later waits for it to
            // match Position again after the echo.
            ship.ghostPosition = ship.Position;
            DistributionSession.DistributeObject(ship);
            // Livetime is set after DistributeObject, and like other distributed values it is
            // awaited through Pump rather than read back at once.
            ship.Livetime = ObjectLivetime.Created;
            Assert.True(session.Pump(() => ship.Livetime == ObjectLivetime.Created));
            return ship;
        }

        [Fact]
        public void SpawnedShipComesBackCreatedOnEveryClient()
        {
            Dictionary<int, DistributableObject> other;
            using (TestSession session = StartGame(out other))
            {
                Ship ship = Spawn(session);
                Assert.True(session.Pump(() => other.ContainsKey(ship.Key) && ((Ship)other[ship.Key]).Livetime == ObjectLivetime.Created));
            }
        }

        [Fact]
        public void MovementFlagsMoveTheShipAndItsSyncDataGoesOut()
        {
            Dictionary<int, DistributableObject> other;
            using (TestSession session = StartGame(out other))
            {
                Ship ship = Spawn(session);
                ship.Accelerate();
                // The first Update at 1000 ms comes before the one at 1500 ms. The test expects
                // the ship to have moved from X 300 to 350 along its heading by the second Update,
                // with Y unchanged.
                ship.Update(TestSession.At(1000));
                ship.Update(TestSession.At(1500));
                Assert.Equal(new Vector2(350, 300), ship.Position);
                // ghostPosition catches up with the local Position only after the sync data has
                // gone round through the server.
                Assert.True(session.Pump(() => ship.ghostPosition == ship.Position));
                Assert.True(session.Pump(() => ((Ship)other[ship.Key]).Position == ship.Position));

                // Accelerating is cleared by hand before braking. The next Update, 500 ms later,
                // is expected to leave Position at (350, 300) and turn Direction to -1.5.
                ship.MovementState &= ~MovementState.Accelerating;
                ship.Break();
                ship.RotateLeft();
                ship.Update(TestSession.At(2000));
                Assert.Equal(new Vector2(350, 300), ship.Position);
                Assert.Equal(-1.5f, ship.Direction);
            }
        }

        [Fact]
        public void FiredBulletFliesEverywhereAndIsDisposedAfterItsLifetime()
        {
            Dictionary<int, DistributableObject> other;
            using (TestSession session = StartGame(out other))
            {
                Ship ship = Spawn(session);
                ship.Fire();
                // Single also checks that Fire created exactly one Bullet in the first client's
                // dictionary.
                Bullet bullet = DistributionSession.DistributableObjects.Values.OfType<Bullet>().Single();
                Assert.True(session.Pump(() => bullet.Velocity != Vector2.Zero && other.ContainsKey(bullet.Key)));
                Assert.Equal(ship.Position, bullet.Origin);
                // The bullet's velocity points along X, the ship's heading, and it starts from the
                // ship's position.
                Assert.Equal(new Vector2(400, 0), bullet.Velocity);

                // The first Update at 0 ms is the start of the bullet's life. At Lifetime - 1 the
                // bullet is still held, and at exactly Lifetime it is disposed locally. The second
                // client drops it only after Pump.
                bullet.Update(TestSession.At(0));
                bullet.Update(TestSession.At(Bullet.Lifetime - 1));
                Assert.True(DistributionSession.DistributableObjects.ContainsKey(bullet.Key));
                bullet.Update(TestSession.At(Bullet.Lifetime));
                Assert.False(DistributionSession.DistributableObjects.ContainsKey(bullet.Key));
                Assert.True(session.Pump(() => !other.ContainsKey(bullet.Key)));
            }
        }

        [Fact]
        public void ShipSyncDataAndVector2SurviveTheirSerializers()
        {
            ShipSyncData data = new ShipSyncData { Position = new Vector2(1, 2), Velocity = new Vector2(3, 4), Acceleration = 5, Direction = 6, Rotation = 7, MovementState = MovementState.Accelerating | MovementState.RotatingLeft };
            Assert.Equal(data, RoundTrip(new ShipSyncDataSerialization(), data));
            Assert.Equal(new Vector2(8, 9), RoundTrip(new Vector2DataSerialization(), new Vector2(8, 9)));
        }

        /// <summary>
        /// Writes the value and reads it back from the same buffer, so a serializer passes only if
        /// ReadData consumes exactly the fields WriteData wrote.
        /// </summary>
        private static object RoundTrip(IDataTypeSerialization serializer, object value)
        {
            NetBuffer buffer = new NetBuffer();
            serializer.WriteData(ref value, ref buffer);
            return serializer.ReadData(ref buffer);
        }
    }
}
