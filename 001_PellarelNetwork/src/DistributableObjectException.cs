using System;

namespace Pellarel.Network
{
    /// <summary>
    /// <para>
    /// Exception class for all DistributableObject and DistributionSession calls.
    /// </para>
    /// </summary>
    public class DistributableObjectException : Exception
    {
        /// <summary>
        /// <para>
        /// Constructor for Network DistributableObjectException
        /// </para>
        /// </summary>
        /// <param name="message">Error message that is causing the exception</param>
        public DistributableObjectException(string message) : base(message)
        {

        }
    }
}
