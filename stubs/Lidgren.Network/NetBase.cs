// Stand-in for Lidgren.Network: the UDP socket that NetServer and NetClient share, written from
// Pellarel's callers. Each datagram starts with a Packet byte. Datagrams are taken from the
// socket only when ReadMessage asks for the next message, so nothing runs on another thread and
// ReadMessage never blocks. SimulatedMinimumLatency is kept, but no latency is simulated.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace Lidgren.Network
{
    public abstract class NetBase
    {
        internal enum Packet : byte
        {
            Discovery,
            DiscoveryResponse,
            Connect,
            ConnectAccepted,
            ConnectRefused,
            Data,
            Disconnect
        }

        private readonly Queue<Tuple<NetMessageType, NetBuffer, NetConnection>> messages = new Queue<Tuple<NetMessageType, NetBuffer, NetConnection>>();
        private readonly byte[] datagram = new byte[65536];
        private Socket socket;

        internal readonly NetConfiguration configuration;
        internal readonly List<NetConnection> connections = new List<NetConnection>();

        public float SimulatedMinimumLatency { get; set; }

        internal NetBase(NetConfiguration configuration)
        {
            this.configuration = configuration;
        }

        /// <summary>
        /// <para>
        /// Opens the socket on the configured port of every IPv4 address of this machine.
        /// </para>
        /// </summary>
        public void Start()
        {
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            socket.Bind(new IPEndPoint(IPAddress.Any, configuration.Port));
        }

        public NetBuffer CreateBuffer()
        {
            return new NetBuffer();
        }

        /// <summary>
        /// <para>
        /// Tells every connected peer the reason, then closes the socket.
        /// </para>
        /// </summary>
        public void Shutdown(string reason)
        {
            NetBuffer farewell = new NetBuffer();
            farewell.Write(reason);
            foreach (NetConnection connection in connections)
                Send(connection.RemoteEndPoint, Packet.Disconnect, farewell);

            connections.Clear();
            socket.Close();
            socket = null;
        }

        internal void Send(IPEndPoint to, Packet packet, NetBuffer payload)
        {
            byte[] bytes = payload.ToArray();
            byte[] packetBytes = new byte[bytes.Length + 1];
            packetBytes[0] = (byte)packet;
            bytes.CopyTo(packetBytes, 1);
            socket.SendTo(packetBytes, to);
        }

        /// <summary>
        /// <para>
        /// Handles waiting datagrams until one gives a message, then fills the buffer with that message, read from its start.
        /// </para>
        /// </summary>
        /// <returns>False when no message is waiting</returns>
        internal bool Read(NetBuffer buffer, out NetMessageType type, out NetConnection sender)
        {
            while (messages.Count == 0 && socket != null && socket.Available > 0)
            {
                EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                int count = socket.ReceiveFrom(datagram, ref from);
                if (count == 0)
                    continue;

                NetBuffer payload = new NetBuffer();
                payload.Write(datagram, 1, count - 1);
                NetConnection connection = connections.Find(c => c.RemoteEndPoint.Equals(from));

                if ((Packet)datagram[0] == Packet.Data && connection != null)
                    Enqueue(NetMessageType.Data, payload, connection);
                else
                    Receive((Packet)datagram[0], payload, (IPEndPoint)from, connection);
            }

            type = NetMessageType.Data;
            sender = null;
            if (messages.Count == 0)
                return false;

            Tuple<NetMessageType, NetBuffer, NetConnection> message = messages.Dequeue();
            type = message.Item1;
            sender = message.Item3;
            byte[] bytes = message.Item2.ToArray();
            buffer.Reset();
            buffer.Write(bytes, 0, bytes.Length);
            return true;
        }

        internal void Enqueue(NetMessageType type, NetBuffer buffer, NetConnection sender)
        {
            messages.Enqueue(Tuple.Create(type, buffer, sender));
        }

        /// <summary>
        /// <para>
        /// Handles a datagram other than data from a connected peer.
        /// </para>
        /// </summary>
        internal abstract void Receive(Packet packet, NetBuffer payload, IPEndPoint from, NetConnection connection);
    }
}
