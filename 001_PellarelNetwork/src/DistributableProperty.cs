using System;
using System.Linq;
using Pellarel.Network.Serialization;
using System.Reflection;
using Lidgren.Network;

namespace Pellarel.Network
{
    /// <summary>
    /// <para>
    /// Generic wrapper class for property value distribution for Client DistributableObject
    /// </para>
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class DistributableProperty<T> where T : struct
    {
        #region Private fields

        /// <summary>
        /// value is what GetValue returns; sentValue is the last value queued for sending and is
        /// compared against to drop repeated sends of the same value.
        /// </summary>
        private T value;
        private T sentValue;
        private DistributableObject owner;
        private PropertyInfo propertyInfo;
        private NetChannel channel;

        #endregion Private fields

        #region Constructor

        /// <summary>
        /// <para>
        /// Constructor links DistributableProperty to its owner, property and channel
        /// </para>
        /// </summary>
        /// <param name="propInfo">Property for registration</param>
        private DistributableProperty(DistributableObject owner, PropertyInfo propInfo, NetChannel channel)
        {
            this.owner = owner;
            this.propertyInfo = propInfo;
            this.channel = channel;
        }

        #endregion Constructor

        #region Public methods

        #region Setter

        /// <summary>
        /// <para>
        /// Sets the value of the distributable property
        /// </para>
        /// </summary>
        /// <param name="newValue">New value of the distributable property.</param>
        /// <param name="oldValue">Old value of the distributable property.</param>
        /// <returns>True if the value has not changed</returns>
        public bool SetValue(T newValue, out T oldValue)
        {
            // While the owner distributes, a value differing from sentValue is only queued: the
            // local value stays unchanged, oldValue is default and false is returned. The value is
            // stored when it comes back with Distribute cleared, or when it equals sentValue.
            if (this.owner.Distribute)
            {
                if (!newValue.Equals(sentValue))
                {
                    // Indexes the client send buffers by channel, so a client Initialize must have
                    // run; ClientUpdate flushes the buffer.
                    DistributionSerializer.Serialize(DistributionSession.clientSendBuffer[(int)channel], DistributionType.Update, owner, propertyInfo, newValue, channel);

                    oldValue = default(T);
                    sentValue = newValue;

                    return false;
                }
            }

            oldValue = this.value;
            value = newValue;

            return true;
        }

        /// <summary>
        /// <para>
        /// Sets the value of the distributable property
        /// </para>
        /// </summary>
        /// <param name="newValue">New value of the distributable property.</param>
        /// <returns>True if the value has not changed</returns>
        public bool SetValue(T newValue)
        {
            // Same rules as the overload above, without reporting the old value.
            if (this.owner.Distribute)
            {
                if (!newValue.Equals(sentValue))
                {
                    DistributionSerializer.Serialize(DistributionSession.clientSendBuffer[(int)channel], DistributionType.Update, owner, propertyInfo, newValue, channel);
                    sentValue = newValue;
                    return false;
                }
            }

            value = newValue;
            return true;
        }

        #endregion Setter

        /// <summary>
        /// <para>
        /// Getter for distributable property
        /// </para>
        /// </summary>
        /// <returns>Current property value</returns>
        public T GetValue()
        {
            return value;
        }

        /// <summary>
        /// <para>
        /// Register distributable property for initial distribution
        /// </para>
        /// </summary>
        /// <param name="propertyName">Property name for registration</param>
        /// <param name="owner">Client owner of this property which is distributed</param>
        /// <param name="channel">Channel for distributing update values for this property</param>
        /// <returns>DistributableProperty linked to property</returns>
        public static DistributableProperty<T> Register(string propertyName, DistributableObject owner, NetChannel channel)
        {
            // The name match is case-sensitive, and more than one public property with this name
            // makes SingleOrDefault throw InvalidOperationException.
            PropertyInfo pInfo = owner.GetType().GetProperties().SingleOrDefault(property => property.Name.Equals(propertyName));
            if (pInfo == null)
                throw new DistributableObjectException("The type '" + owner.GetType().FullName + "' does not have property '" + propertyName + "'");


            return new DistributableProperty<T>(owner, pInfo, channel);
        }

        /// <summary>
        /// <para>
        /// Register distributable property for reference, not for distribution. Example, on server you don't have to register on correct Channels
        /// </para>
        /// </summary>
        /// <param name="propertyName">Property name for registration</param>
        /// <param name="owner">Server owner of this property which is distributed</param>
        /// <returns>DistributableProperty linked to property</returns>
        public static DistributableProperty<T> Register(string propertyName, DistributableObject owner)
        {
            // Single throws InvalidOperationException when no property matches, not the
            // DistributableObjectException of the other overload. If such a property queues a
            // send, it writes to the Unreliable channel's buffer.
            PropertyInfo pInfo = owner.GetType().GetProperties().Single(property => property.Name.Equals(propertyName));

            return new DistributableProperty<T>(owner, pInfo, NetChannel.Unreliable);
        }

        #endregion Public methods
    }
}
