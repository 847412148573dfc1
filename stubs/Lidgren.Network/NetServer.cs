// Stand-in for Lidgren.Network's NetServer: answers discovery and accepts connections from
// clients with the same application identifier, up to MaxConnections.
using System.Net;

namespace Lidgren.Network
{
    public class NetServer : NetBase
    {
        public NetServer(NetConfiguration configuration) : base(configuration)
        {
        }

        public bool ReadMessage(NetBuffer buffer, out NetMessageType type, out NetConnection sender)
        {
            return Read(buffer, out type, out sender);
        }

        public void SendToAll(NetBuffer buffer, NetChannel channel)
        {
            foreach (NetConnection connection in connections)
                connection.SendMessage(buffer, channel);
        }

        internal override void Receive(Packet packet, NetBuffer payload, IPEndPoint from, NetConnection connection)
        {
            if (packet == Packet.Discovery && payload.ReadString() == configuration.ApplicationIdentifier)
                Send(from, Packet.DiscoveryResponse, new NetBuffer());
            else if (packet == Packet.Connect && connection == null)
            {
                NetBuffer reason = new NetBuffer();
                if (payload.ReadString() != configuration.ApplicationIdentifier)
                    reason.Write("Wrong application identifier");
                else if (connections.Count >= configuration.MaxConnections)
                    reason.Write("Server full");
                else
                {
                    connection = new NetConnection(this, from);
                    connections.Add(connection);
                    Send(from, Packet.ConnectAccepted, reason);
                    reason.Write("Connected");
                    Enqueue(NetMessageType.StatusChanged, reason, connection);
                    return;
                }
                Send(from, Packet.ConnectRefused, reason);
            }
            else if (packet == Packet.Disconnect && connection != null)
            {
                connections.Remove(connection);
                Enqueue(NetMessageType.StatusChanged, payload, connection);
            }
        }
    }
}
