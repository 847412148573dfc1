using System;
using System.Collections.Generic;
using Lidgren.Network;
using System.Reflection;
using Pellarel.Network.Serialization.Types;

namespace Pellarel.Network
{
    /// <summary>
    /// <para>
    /// Describes the type of distribution interaction
    /// </para>
    /// </summary>
    public enum DistributionType : byte
    {
        /// <summary>
        /// <para>
        /// A DistributableObject creation was initiated by this instance.
        /// </para>
        /// </summary>
        CreateNew,
        /// <summary>
        /// <para>
        /// A property was changed localy. This interaction is used to send the new property value.
        /// </para>
        /// </summary>
        Update,
        /// <summary>
        /// <para>
        /// A DistributableObject was disposed localy.
        /// </para>
        /// </summary>
        Dispose,
        /// <summary>
        /// <para>
        /// Local session want's to revieve all objects created on the other side. The other instance can
        /// distribute all it's objects one by one and the requester starts recieving objects created on the other side.
        /// </para>
        /// </summary>
        GetAllDistributedObjects
    }
}

namespace Pellarel.Network.Serialization
{
    /// <summary>
    /// <para>
    /// This class is responsible for infustructure and serialization of this infrastructure. The infrastructure is based on type distribution requests.
    /// </para>
    /// </summary>
    public class DistributionSerializer
    {
        /// <summary>
        /// <para>
        /// Serialize distribution interaction.
        /// </para>
        /// </summary>
        /// <param name="sendBuffer">Buffer for sending data</param>
        /// <param name="typeOfDistribution">currently supported: <see cref="Pellarel.Network.DistributionType.CreateNew"/>, <see cref="Pellarel.Network.DistributionType.Update"/> and <see cref="Pellarel.Network.DistributionType.Dispose"/></param>
        /// <param name="objToSerialize">DistributableObject to be serialized</param>
        /// <param name="propertyInfo">Property who is being distributed</param>
        /// <param name="newValue">Value of the distributed property</param>
        /// <param name="netChannel">Channel for sending the interaction</param>
        internal static void Serialize(NetBuffer sendBuffer, DistributionType typeOfDistribution, DistributableObject objToSerialize, PropertyInfo propertyInfo, object newValue, NetChannel? netChannel)
        {
            //Write channel
            if (!netChannel.HasValue)
                sendBuffer.Write((byte)0);
            else
                sendBuffer.Write((byte)netChannel);

            // Layout after the channel byte: type byte, int32 key, ushort property index, then the
            // value for Update only. Deserialize reads in exactly this order.
            sendBuffer.Write((byte)typeOfDistribution);
            sendBuffer.Write(objToSerialize.Key);
            // Throws KeyNotFoundException for an unregistered property. Indices come from
            // registration order, so both ends must register the same classes in the same order.
            sendBuffer.Write(PropertyTypesToIndexes[propertyInfo]);
            if (typeOfDistribution == DistributionType.Update)
            {
                // These checks must mirror the ones in Deserialize, since nothing on the wire says
                // how the value was encoded.
                if (propertyInfo.PropertyType.Equals(typeof(int)))
                    sendBuffer.Write((int)newValue);
                else if (propertyInfo.PropertyType.Equals(typeof(float)))
                    sendBuffer.Write((float)newValue);
                else if (propertyInfo.PropertyType.Equals(typeof(byte)))
                    sendBuffer.Write((byte)newValue);
                else if (propertyInfo.PropertyType.Equals(typeof(double)))
                    sendBuffer.Write((double)newValue);
                else if (propertyInfo.PropertyType.Equals(typeof(short)))
                    sendBuffer.Write((short)newValue);
                else if (propertyInfo.PropertyType.Equals(typeof(long)))
                    sendBuffer.Write((long)newValue);
                else if (propertyInfo.PropertyType.Equals(typeof(bool)))
                {
                    //Copy bytes from the bool value
                    byte[] b = BitConverter.GetBytes((bool)newValue);
                    // BitConverter gives a one-byte array for bool; the reader treats any nonzero
                    // byte as true.
                    sendBuffer.Write(b[0]);
                }
                else if (propertyInfo.PropertyType.Equals(typeof(string)))
                    sendBuffer.Write((string)newValue);
                else if (propertyInfo.PropertyType.IsEnum)  //Treat Enumeration types with uint32 datatype
                    sendBuffer.Write((uint)Convert.ToInt64(newValue));
                else
                {
                    // Lookup is by the exact property type; every Initialize adds
                    // DistributableString.
                    IDataTypeSerialization serializer;
                    if (!CustomTypesForSerialization.TryGetValue(propertyInfo.PropertyType, out serializer))
                        throw new DistributableObjectException("Cannot serialize type of " + propertyInfo.PropertyType.Name);

                    serializer.WriteData(ref newValue, ref sendBuffer);
                }
            }
        }

        /// <summary>
        /// <para>
        /// Deserialize a distribution interaction.
        /// </para>
        /// </summary>
        /// <param name="readBuffer">Buffer for reading data</param>
        /// <param name="dict">Dictionary where DistributableObjects are stored. Requested by Key</param>
        /// <param name="resendBuffer">If not null then current New, Update, Dispose request is cached and resend for all other clients</param>
        /// <param name="sender">Who is sending this data interaction.</param>
        internal static void Deserialize(NetBuffer readBuffer, Dictionary<int, DistributableObject> dict, NetBuffer[] resendBuffer, NetConnection sender)
        {
            //Read channel
            NetChannel channel = (NetChannel)readBuffer.ReadByte();
            // GetAllDistributedObjects carries only the channel and type bytes, with no key or
            // index after them.
            DistributionType typeOfDistribution = (DistributionType)readBuffer.ReadByte();
            if (typeOfDistribution == DistributionType.GetAllDistributedObjects)
            {
                //Send all distributed objects to the requesting client
                NetBuffer sendBuffer = DistributionSession.Server.CreateBuffer();

                // Answers from ServerDistributableObjects through DistributionSession.Server, so
                // this needs a server Initialize. Each object goes out as CreateNew followed by an
                // Update for every distributed property.
                foreach (DistributableObject obj in DistributionSession.ServerDistributableObjects.Values)
                {
                    // CreateNew and Dispose carry the first distributed property only so the
                    // receiver can find the object's type through its ReflectedType.
                    Serialize(sendBuffer, DistributionType.CreateNew, obj, AllDistributedProperties[obj.GetType()][0], null, NetChannel.ReliableUnordered);

                    List<PropertyInfo> distProps = AllDistributedProperties[obj.GetType()];
                    foreach (PropertyInfo prop in distProps)
                        Serialize(sendBuffer, DistributionType.Update, obj, prop, prop.GetValue(obj, null), NetChannel.ReliableUnordered);
                }

                // Goes only to the requesting connection; nothing is sent when there are no
                // objects.
                if(sendBuffer.LengthBits > 0)
                    sender.SendMessage(sendBuffer, NetChannel.ReliableInOrder1);
            }
            else
            { 
                //Read data
                int objKey = readBuffer.ReadInt32();
                ushort propertyTypeIndex = readBuffer.ReadUInt16();
                // An unknown index throws KeyNotFoundException.
                PropertyInfo propertyInfo = IndexesToPropertyTypes[propertyTypeIndex];

                //Read new property value. For now only simple types
                if (typeOfDistribution == DistributionType.Update)
                {
                    DistributableObject obj;
                    // An Update for an unknown key creates the object, so values arriving before
                    // their CreateNew are kept; IsDistributed stays false until the CreateNew
                    // arrives. Activator needs a public parameterless constructor.
                    if(!dict.TryGetValue(objKey, out obj))
                    {
                        obj = Activator.CreateInstance(propertyInfo.ReflectedType) as DistributableObject;
                        obj.Key = objKey;
                        dict.Add(obj.Key, obj);
                    }

                    // Cleared so the setter stores the value instead of queuing it again.
                    obj.Distribute = false;

                    object value = null;
                    if (propertyInfo.PropertyType.Equals(typeof(int)))
                        value = readBuffer.ReadInt32();
                    else if (propertyInfo.PropertyType.Equals(typeof(float)))
                        value = readBuffer.ReadFloat();
                    else if (propertyInfo.PropertyType.Equals(typeof(byte)))
                        value = readBuffer.ReadByte();
                    else if (propertyInfo.PropertyType.Equals(typeof(double)))
                        value = readBuffer.ReadDouble();
                    else if (propertyInfo.PropertyType.Equals(typeof(short)))
                        value = readBuffer.ReadInt16();
                    else if (propertyInfo.PropertyType.Equals(typeof(long)))
                        value = readBuffer.ReadInt64();
                    else if (propertyInfo.PropertyType.Equals(typeof(bool)))
                    {
                        byte b = readBuffer.ReadByte();
                        // Any nonzero byte reads as true.
                        if (b == 0)
                            value = false;
                        else
                            value = true;
                    }
                    else if(propertyInfo.PropertyType.Equals(typeof(string)))
                        value = readBuffer.ReadString();
                    else if (propertyInfo.PropertyType.IsEnum) //Treat Enumeration types with uint32 datatype
                        value = Enum.ToObject(propertyInfo.PropertyType, readBuffer.ReadUInt32());
                    else
                    {
                        IDataTypeSerialization serializer;
                        if (!CustomTypesForSerialization.TryGetValue(propertyInfo.PropertyType, out serializer))
                            throw new DistributableObjectException("Cannot deserialize type of " + propertyInfo.PropertyType.Name);

                        value = serializer.ReadData(ref readBuffer);
                    }

                    // Goes through the property's setter, which is where a DistributableProperty
                    // stores the value.
                    propertyInfo.SetValue(obj, value, null);
                    // On the server the update is then copied into the buffer for the channel it
                    // arrived on and sent to all connections, the sender included; that echo is
                    // what stores the value on the sending client.
                    obj.Distribute = true;

                    //Resend this value for all objects
                    if (resendBuffer != null)
                        Serialize(resendBuffer[(int)channel], DistributionType.Update, obj, propertyInfo, value, channel);
                }
                //Create new distributed object
                else if (typeOfDistribution == DistributionType.CreateNew)
                {
                    //Check if object is alredy allocated
                    DistributableObject obj;
                    // For a known key only the flag is set, so a client's own object becomes
                    // IsDistributed when the server echoes its CreateNew.
                    if (!dict.TryGetValue(objKey, out obj))
                    {
                        obj = Activator.CreateInstance(propertyInfo.ReflectedType) as DistributableObject;
                        obj.Key = objKey;
                        //Set flag
                        obj.IsDistributed = true;
                        dict.Add(obj.Key, obj);
                    }
                    else
                        obj.IsDistributed = true;
        
                    //Resend for all objects
                    if (resendBuffer != null)
                        Serialize(resendBuffer[(int)channel], DistributionType.CreateNew, obj, AllDistributedProperties[propertyInfo.ReflectedType][0], null, NetChannel.ReliableUnordered);

                    // CreateNew carries no value, so nothing more is read.
                    return;
                }
                //Dispose object
                else if (typeOfDistribution == DistributionType.Dispose)
                {
                    DistributableObject obj;
                    // A Dispose for an unknown key is ignored and not forwarded.
                    if (dict.TryGetValue(objKey, out obj))
                    {
                        dict.Remove(obj.Key);

                        //Resend dispose request for all clients
                        if (resendBuffer != null)
                            Serialize(resendBuffer[(int)channel], DistributionType.Dispose, obj, AllDistributedProperties[propertyInfo.ReflectedType][0], null, NetChannel.ReliableUnordered);
                    }
                }
            }
        }

        /// <summary>
        /// <para>
        /// All types that needed to be Distributed.
        /// </para>
        /// </summary>
        private static ushort propertyTypeIndex = 0;
        /// <summary>
        /// All tables are static, so a process holding both a client and a server shares one set of
        /// indices.
        /// </summary>
        private static List<Type> registeredClasses = new List<Type>();
        private static Dictionary<PropertyInfo, ushort> PropertyTypesToIndexes = new Dictionary<PropertyInfo, ushort>();
        private static Dictionary<ushort, PropertyInfo> IndexesToPropertyTypes = new Dictionary<ushort, PropertyInfo>();

        /// <summary>
        /// Each list keeps registration order, and element [0] marks the type in CreateNew and
        /// Dispose. A class without any [Distribute] property gets no entry, so CreateObject and
        /// DistributeObject reject it.
        /// </summary>
        internal static Dictionary<Type, List<PropertyInfo>> AllDistributedProperties = new Dictionary<Type, List<PropertyInfo>>();

        /// <summary>
        /// Keyed by exact property type; entries can be added or replaced from outside.
        /// </summary>
        public static IDictionary<Type, IDataTypeSerialization> CustomTypesForSerialization = new Dictionary<Type, IDataTypeSerialization>();

        internal static void RegisterClass(Type type)
        {
            if (!type.IsSubclassOf(typeof(DistributableObject)))
                throw new DistributableObjectException("Type " + type.Name + " must be derived from DistributableObject");

            // Registering the same type again is a no-op.
            if (!registeredClasses.Contains(type))
            {
                // Property indices follow the order GetProperties returns here.
                PropertyInfo[] pInfo = type.GetProperties();

                foreach (PropertyInfo prop in pInfo)
                {
                    object[] attribs = prop.GetCustomAttributes(typeof(DistributeAttribute), false);
                    if (attribs.Length > 0)
                        RegisterProperty(type, prop);
                }

                registeredClasses.Add(type);
            }
        }

        internal static void RegisterProperty(Type src, PropertyInfo propertyInfo)
        {
            // A property already indexed keeps its first index.
            if (!PropertyTypesToIndexes.ContainsKey(propertyInfo))
            {
                PropertyTypesToIndexes.Add(propertyInfo, propertyTypeIndex);
                IndexesToPropertyTypes.Add(propertyTypeIndex, propertyInfo);

                // After 65535 registrations the ushort wraps to 0 and the next Add throws for the
                // duplicate index.
                propertyTypeIndex++;

                RegisterDistributedProperty(src, propertyInfo);
            }
        }

        private static void RegisterDistributedProperty(Type src, PropertyInfo propertyInfo)
        {
            if (!AllDistributedProperties.ContainsKey(src))
                AllDistributedProperties.Add(src, new List<PropertyInfo>());

            if (!AllDistributedProperties[src].Contains(propertyInfo))
                AllDistributedProperties[src].Add(propertyInfo);
        }
    }
}
