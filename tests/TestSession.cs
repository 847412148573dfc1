using System;
using System.Collections.Generic;
using System.Threading;
using Lidgren.Network;
using Microsoft.Xna.Framework;
using Pellarel.Network;
using Xunit;

// DistributionSession is static: the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Pellarel.Tests
{
    /// <summary>
    /// <para>
    /// A DistributionSession over a real NetServer on this machine and clients that find it as the programs do:
    /// discovery of localhost, then Connect from the ClientDataRecieved handler. DistributionSession holds one
    /// client at a time, so each client keeps its own objects and is swapped in to be updated.
    /// </para>
    /// </summary>
    public class TestSession : IDisposable
    {
        public const int Port = 14243;

        public readonly List<NetMessageType> ServerMessages = new List<NetMessageType>();
        public readonly List<NetMessageType> ClientMessages = new List<NetMessageType>();
        private readonly List<Tuple<NetClient, Dictionary<int, DistributableObject>>> clients = new List<Tuple<NetClient, Dictionary<int, DistributableObject>>>();
        private readonly NetServer server;

        public TestSession(params Type[] types)
        {
            server = new NetServer(new NetConfiguration("Pellarel.Tests") { Port = Port, MaxConnections = 4 });
            server.Start();
            NetClient client = new NetClient(new NetConfiguration("Pellarel.Tests"));
            client.Start();
            DistributionSession.Initialize(server, client, types);
            DistributionSession.ServerDataRecieved += OnServerData;
            DistributionSession.ClientDataRecieved += OnClientData;
            Join(client);
        }

        /// <summary>
        /// <para>
        /// Connects the client and gives back the objects it holds.
        /// </para>
        /// </summary>
        public Dictionary<int, DistributableObject> Join(NetClient client)
        {
            clients.Add(Tuple.Create(client, new Dictionary<int, DistributableObject>()));
            client.DiscoverKnownServer("localhost", Port);
            Assert.True(Pump(() => client.Status == NetConnectionStatus.Connected));
            return clients[clients.Count - 1].Item2;
        }

        public Dictionary<int, DistributableObject> JoinNew()
        {
            NetClient client = new NetClient(new NetConfiguration("Pellarel.Tests"));
            client.Start();
            return Join(client);
        }

        /// <summary>
        /// <para>
        /// Game time at ms since the start.
        /// </para>
        /// </summary>
        public static GameTime At(double ms)
        {
            return new GameTime(TimeSpan.FromMilliseconds(ms), TimeSpan.FromMilliseconds(16));
        }

        /// <summary>
        /// <para>
        /// Updates the server and every client until done, for at most two seconds; the first client stays in the session.
        /// </para>
        /// </summary>
        public bool Pump(Func<bool> done)
        {
            for (int i = 0; i < 200 && !done(); i++)
            {
                DistributionSession.ServerUpdate();
                for (int c = clients.Count - 1; c >= 0; c--)
                {
                    Use(c);
                    DistributionSession.ClientUpdate();
                }
                Thread.Sleep(10);
            }
            return done();
        }

        private void Use(int index)
        {
            DistributionSession.Client = clients[index].Item1;
            DistributionSession.DistributableObjects = clients[index].Item2;
        }

        private void OnServerData(object sender, NetworkDataRecievedEventArgs e)
        {
            ServerMessages.Add(e.NetMessageType);
        }

        private void OnClientData(object sender, NetworkDataRecievedEventArgs e)
        {
            ClientMessages.Add(e.NetMessageType);
            if (e.NetMessageType == NetMessageType.ServerDiscovered)
                DistributionSession.Client.Connect(e.ReadBuffer.ReadIPEndPoint());
        }

        public void Dispose()
        {
            DistributionSession.ServerDataRecieved -= OnServerData;
            DistributionSession.ClientDataRecieved -= OnClientData;
            foreach (Tuple<NetClient, Dictionary<int, DistributableObject>> client in clients)
                client.Item1.Shutdown("Test done");
            server.Shutdown("Test done");
        }
    }
}
