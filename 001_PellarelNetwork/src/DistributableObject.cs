using System;
using Pellarel.Network.Serialization;

namespace Pellarel.Network
{
    /// <summary>
    /// <para>
    /// Client objects that are to be distributed should be derived from DistributableObject class.
    /// </para>
    /// <para>
    /// A derived class wold look as follows:
    /// DerivedDistributableObject : DistributableObject
    /// {
    ///     DistributableObject that are to be distributed need a Distriubte attribute that asures distribution when value is changed locally.
    ///     [Distribute]
    ///     return value PropertyName
    ///     {
    ///         get { return _propertyName.GetValue(); }
    ///         set { _propertyName.SetValue(value); }
    ///     }
    ///     
    ///     Distirbutableproperty for property distribution is set as follows:
    ///     private DistributableProperty< propertyType > _propertyName = DistributableProperty< propertyType >.Register(**Property name*, **this object*, **Channel clients objects are distributed in*);
    /// }
    /// </para>
    /// </summary>
    public abstract class DistributableObject
    {
        private bool _isDistributed;
        private int _key;
        private int _clientOwnerID;
        private bool _distribute;

        /// <summary>
        /// <para>
        /// Flag for determining if an object is distributed
        /// </para>
        /// </summary>
        public bool IsDistributed 
        { 
            get { return _isDistributed; }
            set { _isDistributed = value; }
        }

        /// <summary>
        /// <para>
        /// Unique Key for DistributableObject
        /// </para>
        /// </summary>
        public int Key
        {
            get { return _key; }
            set { _key = value; }
        }

        /// <summary>
        /// <para>
        /// Client ID who created this obj.
        /// </para>
        /// </summary>
        public int ClientOwnerID
        {
            get { return _clientOwnerID; }
            set { _clientOwnerID = value; }
        }

        /// <summary>
        /// <para>
        /// Flag for determining if this object should be disributed
        /// </para>
        /// </summary>
        internal bool Distribute
        {
            // Cleared by the deserializer while it applies a received value, so property setters
            // store the value instead of queuing it for sending again.
            get { return _distribute; }
            set { _distribute = value; }
        }

        /// <summary>
        /// Distribute starts true so local property writes are serialized. The Guid-derived key is
        /// provisional: CreateObject and DistributeObject replace it with a generator key, and the
        /// deserializer replaces it with the received key.
        /// </summary>
        public DistributableObject()
        {
            //Default value
            this.Distribute = true;

            //Implicit key from hash
            this.Key = Guid.NewGuid().GetHashCode();
        }

        /// <summary>
        /// <para>
        /// For sending requests the distribution object should been uniquely identified
        /// </para>
        /// </summary>
        /// <param name="obj">Object to compare</param>
        /// <returns>If objects are equal</returns>
        public override bool Equals(object obj)
        {
            DistributableObject d = obj as DistributableObject;
            if (d == null)
                return false;

            // Identity is the Key alone, so two objects of different types with equal keys compare
            // equal.
            return this.Key == d.Key;
        }

        /// <summary>
        /// Returns Key so hashing stays consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Key;
        }

        /// <summary>
        /// <para>
        /// True only if this object is created on this client instance before sending it to other instances.
        /// </para>
        /// </summary>
        public bool IsCreatedLocally
        {
            // Received objects never get ClientOwnerID set and keep 0, and a server-only
            // Initialize never assigns ClientID, so in that session every such object reports as
            // created locally.
            get { return DistributionSession.ClientID == ClientOwnerID; }
        }
    }
}
