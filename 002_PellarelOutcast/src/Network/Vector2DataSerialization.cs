/*
 * Writes a Vector2 as two 4-byte floats, X then Y, so each vector takes 8 bytes; ReadData must
 * read them in the same order.
 */
using Lidgren.Network;
using Microsoft.Xna.Framework;
using Pellarel.Network.Serialization;

namespace Pellarel.Outcast.Network
{
    /// <summary>
    /// Writes a Vector2 as its X and Y floats.
    /// </summary>
    public class Vector2DataSerialization : IDataTypeSerialization
    {
        public void WriteData(ref object data, ref NetBuffer sendBuffer)
        {
            // data must hold a boxed Vector2, or the cast throws.
            Vector2 vector = (Vector2)data;

            sendBuffer.Write(vector.X);
            sendBuffer.Write(vector.Y);
        }

        public object ReadData(ref NetBuffer readBuffer)
        {
            float x = readBuffer.ReadSingle();
            float y = readBuffer.ReadSingle();

            return new Vector2(x, y);
        }
    }
}
