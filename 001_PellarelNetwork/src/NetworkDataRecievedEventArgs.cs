using System;
using Lidgren.Network;

namespace Pellarel.Network
{
    /// <summary>
    /// <para>
    /// Event object for Network data transmision. 
    /// </para>
    /// </summary>
    public class NetworkDataRecievedEventArgs : EventArgs
    {
        /// <summary>
        /// <para>
        /// Describes type of the NetMessage. Has to be manually parsed in Data messages.
        /// </para>
        /// </summary>
        public NetMessageType NetMessageType
        {
            // Set only by the constructor.
            get;
            private set;
        }

        /// <summary>
        /// <para>
        /// Actually data to be read, sent between client and server
        /// </para>
        /// </summary>
        public NetBuffer ReadBuffer
        {
            get;
            private set;
        }

        /// <summary>
        /// <para>
        /// Local property for sending connection
        /// </para>
        /// </summary>
        public NetConnection Sender
        {
            get;
            private set;
        }

        /// <summary>
        /// <para>
        /// Constructs new object of NetworkDataRecievedEventArgs with values
        /// </para>
        /// </summary>
        /// <param name="type">Type of the data so that user can decide how he will process data.</param>
        /// <param name="buffer">Actually data buffer.</param>
        public NetworkDataRecievedEventArgs(NetMessageType type, NetBuffer buffer, NetConnection sender)
        {
            // Holds the session's read buffer itself, which the next ReadMessage overwrites, so
            // handlers must read it before returning.
            this.NetMessageType = type;
            this.ReadBuffer = buffer;
            // Null for events raised on the client side.
            this.Sender = sender;
        }
    }
}
