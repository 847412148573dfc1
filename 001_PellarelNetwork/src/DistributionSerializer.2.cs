/*
 * Encodes and decodes property-change messages for objects kept in sync over a Lidgren connection.
 * RegisterClass scans a DistributableObject subclass for properties marked with
 * DistributeAttribute and gives each one a ushort index, so both ends agree on indexes only if
 * they register the same properties in the same order. Serialize writes the channel, distribution
 * type, object key, property index and, for updates, the new value. Deserialize reads the same
 * layout, then creates, updates or removes the object in the caller's dictionary and can copy the
 * message into per-channel resend buffers. All state is static and shared by every caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using Lidgren.Network;
using Lidgren.Network.Xna;

namespace Pellarel.Network
{
    public class DistributionSerializer {

        /// <summary>
        /// Next index to hand out, so the first registered property gets 0, the second 1, and so
        /// on.
        /// </summary>
        static ushort propertyTypeIndex = 0;
        /// <summary>
        /// This map and the next are kept as inverses of each other, and only RegisterProperty adds
        /// to them.
        /// </summary>
        static Dictionary<PropertyInfo, ushort> PropertyTypesToIndexes = new Dictionary<PropertyInfo, ushort>();
        static Dictionary<ushort, PropertyInfo> IndexesToPropertyTypes = new Dictionary<ushort, PropertyInfo>();

        internal static Dictionary<Type, List<PropertyInfo>> AllDistributedProperties = new Dictionary<Type, List<PropertyInfo>>();

        /// <summary>
        /// The property must already be registered, because the index lookup throws
        /// KeyNotFoundException otherwise; newValue is only read for Update messages.
        /// </summary>
        internal static void Serialize(NetBuffer sendBuffer, DistributionType typeOfDistribution, DistributableObject objToSerialize, 
            PropertyInfo propertyInfo, object newValue, NetChannel? netChannel)
        {
            // A null channel is sent as Unreliable.
            if(netChannel==null)
                sendBuffer.Write((byte)NetChannel.Unreliable);
            else
                sendBuffer.Write((byte)netChannel);
            //write type of distribution
            sendBuffer.Write((byte)typeOfDistribution);
            //write key of the object
            sendBuffer.Write(objToSerialize.Key);
            //write property type
            sendBuffer.Write(PropertyTypesToIndexes[propertyInfo]);
            //write the new value of the property
            if (typeOfDistribution == DistributionType.Update)
            {
                // Each type here must use the same width as its read in Deserialize, or every
                // later field in the buffer is read from the wrong offset.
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
                    // A bool goes out as one byte, 1 for true and 0 for false; the reader treats
                    // any nonzero byte as true.
                    byte[] b=BitConverter.GetBytes((bool)newValue);
                    sendBuffer.Write(b[0]);
                }
                else if (propertyInfo.PropertyType.Equals(typeof(string)))
                    sendBuffer.Write((string)newValue);
                else if (propertyInfo.PropertyType.Equals(typeof(Microsoft.Xna.Framework.Vector2)))
                    XnaSerialization.Write(sendBuffer, (Microsoft.Xna.Framework.Vector2)newValue);
                else if (propertyInfo.PropertyType.IsEnum)
                    sendBuffer.Write((uint)Convert.ToInt64(newValue));
                else
                    throw new DistributableObjectException("Cannot serialize type of " + propertyInfo.PropertyType.Name);
            }
        }

        /// <summary>
        /// Reads the header that Serialize wrote; resendBuffer may be null, which skips
        /// re-propagation, and otherwise is indexed by the channel byte.
        /// </summary>
        internal static void Deserialize(NetBuffer readBuffer, Dictionary<int, DistributableObject> dict, NetBuffer[] resendBuffer)
        {
            NetChannel channel = (NetChannel)readBuffer.ReadByte();
            DistributionType typeOfDist=(DistributionType)readBuffer.ReadByte();
            //key of the object
            int key = readBuffer.ReadInt32();
            //property type
            ushort index = readBuffer.ReadUInt16();
            PropertyInfo propInfo;
            // A message with an unregistered index is ignored.
            if (!IndexesToPropertyTypes.TryGetValue(index, out propInfo))
                return;
            // The channel byte is used directly as an index into resendBuffer, so a value past its
            // end drops the message.
            if (resendBuffer != null && (int)channel >= resendBuffer.Length)
                return;
            DistributableObject objToUpdate;

            if (typeOfDist == DistributionType.Update) {
                //read the saved value
                if (!dict.TryGetValue(key, out objToUpdate)) {
                    //create new object of the given type
                    objToUpdate = Activator.CreateInstance(propInfo.ReflectedType) as DistributableObject;
                    objToUpdate.Key = key;
                    dict.Add(objToUpdate.Key, objToUpdate);
                }
                // Distribute is set back to true afterwards, whatever it was before; if the read
                // or SetValue throws, it stays false.
                objToUpdate.Distribute = false;     // disable redistribution of the object
                object newValue;
                if (propInfo.PropertyType.Equals(typeof(int)))
                    newValue = readBuffer.ReadInt32();
                else if (propInfo.PropertyType.Equals(typeof(float)))
                    newValue = readBuffer.ReadFloat();
                else if (propInfo.PropertyType.Equals(typeof(byte)))
                    newValue = readBuffer.ReadByte();
                else if (propInfo.PropertyType.Equals(typeof(double)))
                    newValue = readBuffer.ReadDouble();
                else if (propInfo.PropertyType.Equals(typeof(short)))
                    newValue = readBuffer.ReadInt16();
                else if (propInfo.PropertyType.Equals(typeof(long)))
                    newValue = readBuffer.ReadInt64();
                else if (propInfo.PropertyType.Equals(typeof(Microsoft.Xna.Framework.Vector2)))
                    newValue = XnaSerialization.ReadVector2(readBuffer);
                else if (propInfo.PropertyType.Equals(typeof(bool)))
                {
                    byte b = readBuffer.ReadByte();
                    if (b == 0)
                        newValue = false;
                    else
                        newValue = true;
                }
                else if (propInfo.PropertyType.Equals(typeof(string)))
                    newValue = readBuffer.ReadString();
                else if (propInfo.PropertyType.IsEnum)
                    newValue = Enum.ToObject(propInfo.PropertyType, readBuffer.ReadUInt32());
                else
                    throw new DistributableObjectException("Cannot deserialize type of " + propInfo.PropertyType.Name);
                // The setter runs here while Distribute is false.
                propInfo.SetValue(objToUpdate, newValue, null);
                objToUpdate.Distribute = true;
                if (resendBuffer != null)
                {
                    // The copy keeps the same channel, type, key and index, so peers that receive
                    // it decode it exactly like the original.
                    Serialize(resendBuffer[(int)channel], typeOfDist, objToUpdate, propInfo, newValue, channel);
                }
            }
            else if (typeOfDist == DistributionType.CreateNew)
            {
                // IsDistributed is set whether the object is new or already known.
                if (!dict.TryGetValue(key, out objToUpdate))
                {
                    // Same creation path as in the Update branch, again needing a parameterless
                    // constructor.
                    objToUpdate = Activator.CreateInstance(propInfo.ReflectedType) as DistributableObject;
                    objToUpdate.Key = key;
                    objToUpdate.IsDistributed = true;
                    dict.Add(objToUpdate.Key, objToUpdate);
                }
                else {
                    objToUpdate.IsDistributed = true;
                }
                // repropagate new object so that we are sure that the object distributes to others
                if (resendBuffer != null)
                    Serialize(resendBuffer[(int)channel], typeOfDist, objToUpdate, AllDistributedProperties[propInfo.ReflectedType][0], null, NetChannel.ReliableUnordered);
            }
            else if (typeOfDist == DistributionType.Dispose)
            {
                // A Dispose for an unknown key is neither applied nor resent.
                if (dict.TryGetValue(key, out objToUpdate))
                {
                    // The object is only removed from the dictionary; nothing else is done to it
                    // here.
                    dict.Remove(objToUpdate.Key);
                    // repropagate the dispose message
                    if (resendBuffer != null)
                        Serialize(resendBuffer[(int)channel], typeOfDist, objToUpdate, AllDistributedProperties[propInfo.ReflectedType][0], null, NetChannel.ReliableUnordered);
                }
            }
        }

        /// <summary>
        /// Types already scanned, so a repeat RegisterClass call does nothing.
        /// </summary>
        static List<Type> registeredClasses = new List<Type>();
        internal static void RegisterClass(Type type)
        {
            // IsSubclassOf is false for DistributableObject itself, so the base class is rejected
            // too.
            if (!type.IsSubclassOf(typeof(DistributableObject)))
                throw new DistributableObjectException("Type " + type.Name + " must be derived from DistributableObject");
            if (!registeredClasses.Contains(type))
            {
                // GetProperties returns the public properties, and their order decides which
                // indexes each property receives.
                PropertyInfo[] allProps=type.GetProperties();
                foreach (PropertyInfo curProp in allProps) {
                    // Inherit is false, so only an attribute placed on the property itself counts.
                    object[] attributes=curProp.GetCustomAttributes(typeof(DistributeAttribute), false);
                    if (attributes.Length > 0) {
                        RegisterProperty(type, curProp);
                    }
                }
                registeredClasses.Add(type);
            }
        }

        /// <summary>
        /// Adds the property to the type's list once, creating the list on first use.
        /// </summary>
        private static void RegisterDistributedProperty(Type src, PropertyInfo propertyInfo)
        {
            if(!AllDistributedProperties.ContainsKey(src))
                AllDistributedProperties.Add(src, new List<PropertyInfo>());
            if (!AllDistributedProperties[src].Contains(propertyInfo))
                AllDistributedProperties[src].Add(propertyInfo);
        }

        /// <summary>
        /// Registers a property for remote property propagation
        /// </summary>
        internal static void RegisterProperty(Type src, PropertyInfo propertyInfo)
        {
            // A property that already has an index keeps it, and nothing is added to src's list.
            if (!PropertyTypesToIndexes.ContainsKey(propertyInfo))
            {
                PropertyTypesToIndexes.Add(propertyInfo, propertyTypeIndex);
                IndexesToPropertyTypes.Add(propertyTypeIndex, propertyInfo);
                propertyTypeIndex++;
                RegisterDistributedProperty(src, propertyInfo);
            }         
        }

    }
}
