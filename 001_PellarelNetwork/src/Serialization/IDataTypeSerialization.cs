using System;
using Lidgren.Network;

namespace Pellarel.Network.Serialization
{
    /// <summary>
    /// <para>
    /// Interface for Custom types that are casted in Object variables in DistributableObject. Store serialization rules in this interface.
    /// </para>
    /// </summary>
    public interface IDataTypeSerialization
    {
        /// <summary>
        /// <para>
        /// Needs to be implemented to serialize a defined type. The type is sent in ref object event args.
        /// </para>
        /// </summary>
        /// <param name="data">Sent object to be serialized</param>
        /// <param name="sendBuffer">Built buffer with parsed data</param>
        void WriteData(ref object data, ref NetBuffer sendBuffer);

        /// <summary>
        /// <para>
        /// Needs to be implemented to read a defined type and to push back to the user if the type is ment to be distributed.
        /// </para>
        /// </summary>
        /// <param name="readBuffer">Read object to parse serialized data</param>
        /// <returns></returns>
        object ReadData(ref NetBuffer readBuffer);
    }
}
