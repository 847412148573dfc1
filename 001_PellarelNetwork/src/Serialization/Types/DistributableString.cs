using System;

namespace Pellarel.Network.Serialization.Types
{
    /// <summary>
    /// Implementation of class supported by Custom types distribution serialization.
    /// </summary>
    public struct DistributableString
    {
        /// <summary>
        /// A property for raw string charcters.
        /// </summary>
        public char[] Characters;

        /// <summary>
        /// A null value throws. default(DistributableString) keeps Characters null, which the
        /// serializer writes as length 0.
        /// </summary>
        public DistributableString(string value)
        {
            Characters = value.ToCharArray();
        }

        /// <summary>
        /// <para>
        /// Serializable string
        /// </para>
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return new string(Characters);
        }

        /// <summary>
        /// <para>
        /// Setter for Serializable Unicode string.
        /// </para>
        /// </summary>
        /// <param name="value"></param>
        public void Set(string value)
        {
            // Being a struct, Set changes only this copy; a copy held elsewhere, such as in a
            // DistributableProperty, keeps the old array.
            Characters = value.ToCharArray();
        }

        /// <summary>
        /// <para>
        /// Getter for Serializable Unicode string.
        /// </para>
        /// </summary>
        /// <returns></returns>
        public string Get()
        {
            return ToString();
        }
    }
}
