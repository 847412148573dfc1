using System;

namespace Pellarel.Network
{
    /// <summary>
    /// <para>
    /// Attribute class for Distribution properties on DistributionObject.
    /// </para>
    /// </summary>
    public class DistributeAttribute : Attribute
    {
        /// <summary>
        /// <para>
        /// Attribute constructor
        /// </para>
        /// </summary>
        public DistributeAttribute()
        { //Basic attributes do not need individual properties
        }
    }
}
