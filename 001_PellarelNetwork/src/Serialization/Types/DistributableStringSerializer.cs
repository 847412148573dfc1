using System;
using Lidgren.Network;

namespace Pellarel.Network.Serialization.Types
{
    /// <summary>
    /// String serializer for creating, updating and deleting DistributableObjects<see cref="Pellarel.Network.DistributionSession.DistributableObjects"/>
    /// </summary>
    public class DistributableStringSerializer : IDataTypeSerialization
    {
        /// <summary>
        /// Needs to be implemented to serialize DistributableString for DistributionSerialzer property updates.
        /// </summary>
        /// <param name="data">Pass in ref object that is castable to DistributableString struct.</param>
        /// <param name="sendBuffer">Pass in reference to create and write parsed buffer</param>
        public void WriteData(ref object data, ref NetBuffer sendBuffer)
        {
            // Layout: int32 length, then each char as a 16-bit unit. A null array is written as
            // length 0, so it reads back as an empty array.
            try
            {
                // Unboxing anything else throws InvalidCastException, rethrown below as
                // InvalidOperationException.
                DistributableString dstr = (DistributableString)data;
                if (dstr.Characters != null)
                {
                    sendBuffer.Write(dstr.Characters.Length);
                    foreach (char c in dstr.Characters)
                        sendBuffer.Write((ushort)c);
                }
                else
                    sendBuffer.Write(0);
            }
            catch (InvalidCastException)
            {
                throw new InvalidOperationException("Type is not of type DistributableString");
            }
        }

        /// <summary>
        /// Needs to be implemented for reading serialized data for DistributableObject property updates.
        /// </summary>
        /// <param name="readBuffer">Pass in reference to read data pushed thru WriteData method.</param>
        /// <returns></returns>
        public object ReadData(ref NetBuffer readBuffer)
        {
            int size = readBuffer.ReadInt32();
            // Position and LengthBits count bits, so at most one char fits per 16 remaining bits:
            // 100 bits left allow 6 chars. A negative or larger count is rejected before
            // allocating.
            if (size < 0 || size > (readBuffer.LengthBits - readBuffer.Position) / 16)
                throw new InvalidOperationException("Invalid DistributableString length " + size);
            
            DistributableString dstr = new DistributableString();
            dstr.Characters = new char[size];
            for (int i = 0; i < size; i++)
                dstr.Characters[i] = (char)readBuffer.ReadUInt16();
            
            return dstr;
        }
    }
}
