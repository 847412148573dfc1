// Stand-in for Lidgren.Network's NetClient: discovers a server at a known host and port, then
// connects to the endpoint that answered.
using System;
using System.Net;
using System.Net.Sockets;

namespace Lidgren.Network
{
    public class NetClient : NetBase
    {
        private IPEndPoint server;

        public NetConnectionStatus Status { get; private set; }

        public NetClient(NetConfiguration configuration) : base(configuration)
        {
        }

        public bool ReadMessage(NetBuffer buffer, out NetMessageType type)
        {
            NetConnection sender;
            return Read(buffer, out type, out sender);
        }

        /// <summary>
        /// <para>
        /// Asks the server at host and port to answer; its answer is read as a ServerDiscovered message holding its endpoint.
        /// </para>
        /// </summary>
        public void DiscoverKnownServer(string host, int port)
        {
            IPAddress address = Array.Find(Dns.GetHostAddresses(host), a => a.AddressFamily == AddressFamily.InterNetwork);
            NetBuffer request = new NetBuffer();
            request.Write(configuration.ApplicationIdentifier);
            Send(new IPEndPoint(address, port), Packet.Discovery, request);
        }

        public void Connect(IPEndPoint endPoint)
        {
            server = endPoint;
            Status = NetConnectionStatus.Connecting;
            NetBuffer request = new NetBuffer();
            request.Write(configuration.ApplicationIdentifier);
            Send(endPoint, Packet.Connect, request);
        }

        /// <summary>
        /// <para>
        /// Sends the buffer's bytes to the server; nothing is sent while not connected.
        /// </para>
        /// </summary>
        public void SendMessage(NetBuffer buffer, NetChannel channel)
        {
            foreach (NetConnection connection in connections)
                connection.SendMessage(buffer, channel);
        }

        internal override void Receive(Packet packet, NetBuffer payload, IPEndPoint from, NetConnection connection)
        {
            if (packet == Packet.DiscoveryResponse)
            {
                NetBuffer found = new NetBuffer();
                found.Write(from);
                Enqueue(NetMessageType.ServerDiscovered, found, null);
            }
            else if (packet == Packet.ConnectAccepted && from.Equals(server) && connection == null)
            {
                connection = new NetConnection(this, from);
                connections.Add(connection);
                Status = NetConnectionStatus.Connected;
                payload.Write("Connected");
                Enqueue(NetMessageType.StatusChanged, payload, connection);
            }
            else if (packet == Packet.ConnectRefused && from.Equals(server) || packet == Packet.Disconnect && connection != null)
            {
                connections.Remove(connection);
                Status = NetConnectionStatus.Disconnected;
                Enqueue(NetMessageType.StatusChanged, payload, connection);
            }
        }
    }
}
