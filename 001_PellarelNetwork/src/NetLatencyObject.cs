using Lidgren.Network;
using System;

namespace Pellarel.Network
{
    /// <summary>
    /// <para>
    /// For helping with LatencyTest pre defined class is added that will work with custom setters and reponse events. This class serves a helping and test class.
    /// </para>
    /// </summary>
    public class NetLatencyObject : DistributableObject
    {
        /// <summary>
        /// <para>
        /// Event for report.
        /// </para>
        /// </summary>
        public event EventHandler ResponseRecieved;
        private DistributableProperty<int> _testLatencyProp;

        public NetLatencyObject() : base()
        {
            // The name must match the property below exactly, or Register throws.
            _testLatencyProp = DistributableProperty<int>.Register("TestLatencyProp", this, NetChannel.ReliableInOrder1);
        }   

        /// <summary>
        /// <para>
        /// Clien Server latency test property that is brought to client and reported back to the server.
        /// </para>
        /// </summary>
        [Distribute]
        public int TestLatencyProp
        {
            get { return _testLatencyProp.GetValue(); }
            set
            {
                // SetValue returns true only when the value is stored, that is when applied from
                // received data or equal to the last sent value; a new local value is only queued,
                // so the event marks the echo.
                if (_testLatencyProp.SetValue(value))
                    if (ResponseRecieved != null)
                        ResponseRecieved(this, null);
            }
        }
    }
}
