// Stand-in for Lidgren.Network's NetConnection: the remote end of a connection, through which
// a message is sent to that peer alone.
using System.Net;

namespace Lidgren.Network
{
    public class NetConnection
    {
        private readonly NetBase owner;

        internal IPEndPoint RemoteEndPoint { get; private set; }

        internal NetConnection(NetBase owner, IPEndPoint remoteEndPoint)
        {
            this.owner = owner;
            RemoteEndPoint = remoteEndPoint;
        }

        /// <summary>
        /// <para>
        /// Sends the buffer's bytes to this peer. Every channel is sent alike, once, in the order of sending.
        /// </para>
        /// </summary>
        public void SendMessage(NetBuffer buffer, NetChannel channel)
        {
            owner.Send(RemoteEndPoint, NetBase.Packet.Data, buffer);
        }
    }
}
