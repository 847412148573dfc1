/*
 * Defines a movement snapshot (position, velocity, acceleration, direction, rotation and movement
 * flags) and copies it to and from a Lidgren NetBuffer. The buffer carries no field names, so
 * WriteData and ReadData must use the same order: seven floats, then one uint. A change to either
 * method needs the matching change in the other.
 */
using Lidgren.Network;
using Pellarel.Network.Serialization;

namespace Pellarel.Outcast.Network
{
    public struct ShipSyncData
    {
        public Microsoft.Xna.Framework.Vector2 Position;
        public Microsoft.Xna.Framework.Vector2 Velocity;
        public float Acceleration;
        public float Direction;
        public float Rotation;
        public MovementState MovementState;
    }
    public class ShipSyncDataSerialization : IDataTypeSerialization
    {
        public void WriteData(ref object data, ref NetBuffer sendBuffer)
        {
            // The unboxing cast throws InvalidCastException if data is not a boxed ShipSyncData.
            ShipSyncData syncData = (ShipSyncData)data;

            sendBuffer.Write(syncData.Position.X);
            sendBuffer.Write(syncData.Position.Y);
            sendBuffer.Write(syncData.Velocity.X);
            sendBuffer.Write(syncData.Velocity.Y);
            sendBuffer.Write(syncData.Acceleration);
            sendBuffer.Write(syncData.Direction);
            sendBuffer.Write(syncData.Rotation);
            // The flags are sent as their raw uint, so ReadData can restore any combination of
            // them.
            sendBuffer.Write((uint)syncData.MovementState);
        }
        public object ReadData(ref NetBuffer readBuffer)
        {
            ShipSyncData syncData = new ShipSyncData();

            float positionX = readBuffer.ReadSingle();
            float positionY = readBuffer.ReadSingle();
            syncData.Position = new Microsoft.Xna.Framework.Vector2(positionX, positionY);
            float velocityX = readBuffer.ReadSingle();
            float velocityY = readBuffer.ReadSingle();
            syncData.Velocity = new Microsoft.Xna.Framework.Vector2(velocityX, velocityY);
            syncData.Acceleration = readBuffer.ReadSingle();
            syncData.Direction = readBuffer.ReadSingle();
            syncData.Rotation = readBuffer.ReadSingle();
            syncData.MovementState = (MovementState)readBuffer.ReadUInt32();


            return syncData;
        }
    }
}
