using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Lidgren.Network;
using Pellarel.Network.Serialization;
using Pellarel.Network.Serialization.Types;
using System.Reflection;

namespace Pellarel.Network
{
    /// <summary>
    /// <para>
    /// Session for object distribution between passed instances of Client and/or Server objects. Passed instances are received from <see cref="Lidgren.Network"/> library
    /// </para>
    /// </summary>
    public class DistributionSession
    {
        /// <summary>
        /// Backing delegates for the events below; raising them reads the field without the lock
        /// taken by add and remove.
        /// </summary>
        private static EventHandler<NetworkDataRecievedEventArgs> ServerDataRecievedEvent;
        private static EventHandler<NetworkDataRecievedEventArgs> ClientDataRecievedEvent;

        /// <summary>
        /// <para>
        /// Event for all recieved data on server.
        /// </para>
        /// </summary>
        public static event EventHandler<NetworkDataRecievedEventArgs> ServerDataRecieved
        {
            // Synchronized on a static accessor locks on the type, serialising subscribe and
            // unsubscribe.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { ServerDataRecievedEvent += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { ServerDataRecievedEvent -= value; }
        }
        
        /// <summary>
        /// <para>
        /// Event for all recieved data on client.
        /// </para>
        /// </summary>
        public static event EventHandler<NetworkDataRecievedEventArgs> ClientDataRecieved
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { ClientDataRecievedEvent += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { ClientDataRecievedEvent -= value; }
        }

        /// <summary>
        /// <para>
        /// Dictionary for all client objects that are distributed, can be accessed thru Key property
        /// </para>
        /// </summary>
        public static Dictionary<int, DistributableObject> DistributableObjects = new Dictionary<int, DistributableObject>();


        /// <summary>
        /// <para>
        /// Maximum channels that can be used in session.
        /// </para>
        /// </summary>
        static int MAX_CHANNELS = 32;

        /// <summary>
        /// <para>
        /// Buffers for communication send receive
        /// </para>
        /// </summary>
        internal static NetBuffer[] clientSendBuffer = new NetBuffer[MAX_CHANNELS];
        /// <summary>
        /// Reused for every message and reset at the start of each update call; anything handed out
        /// from them is overwritten by the next read.
        /// </summary>
        internal static NetBuffer clientReadBuffer;
        internal static NetBuffer serverReadBuffer;

        /// <summary>
        /// <para>
        /// All server created objects that are distributed among clients in Session.
        /// </para>
        /// </summary>
        internal static Dictionary<int, DistributableObject> ServerDistributableObjects = new Dictionary<int, DistributableObject>();


        /// <summary>
        /// <para>
        /// Since there is no correct ways to detect the current instance is a Client or a Server some checks must appear throughout. 
        /// Local property that represents the Client instance of current object. This is usually created by Lidgren.Network Library
        /// </para>
        /// </summary>
        public static NetClient Client { get; set; }
        /// <summary>
        /// Seeded once per process from a Guid hash. ClientID and every object key are successive
        /// draws from this one sequence.
        /// </summary>
        private static UniqueKeyGenerator keyGenerator = new UniqueKeyGenerator(Guid.NewGuid().GetHashCode());

        /// <summary>
        /// <para>
        /// Every client and the server have to be uniquely identified.
        /// </para>
        /// </summary>
        public static int ClientID { get; private set; }

        /// <summary>
        /// <para>
        /// Local property that represents the Server instance of current object. This is usually created by Lidgren.Network Library
        /// </para>
        /// </summary>
        public static NetServer Server { get; set; }

        /// <summary>
        /// <para>
        /// Utility local test class for helping determinating the amount of time it acquires to send data and get a roundtrip value for network app.
        /// </para>
        /// </summary>
        public static LatencyTester LatencyTester { get; protected set; }

        /// <summary>
        /// <para>
        /// Need to be on server to distribute local objects and aswer client processing requests such as Recieving update, create and delete ops on objects for.
        /// </para>
        /// </summary>
        public static void ServerUpdate()
        {
            if (Server == null)
                throw new DistributableObjectException("DistributionSession.Server is null. Attach it to an existing Server first.");

            serverReadBuffer.Reset();
            NetMessageType messageType;
            NetConnection sender;
            // Drains every queued message in one call.
            while (Server.ReadMessage(serverReadBuffer, out messageType, out sender))
            {
                if (messageType == NetMessageType.Data)
                {
                    // A fresh buffer per channel for each data message collects what is forwarded
                    // to all connections.
                    NetBuffer[] sendBuffer = new NetBuffer[MAX_CHANNELS];

                    for (int i = 0; i < MAX_CHANNELS; i++)
                        sendBuffer[i] = Server.CreateBuffer();

                    // One message can hold several interactions back to back; each Deserialize
                    // call must consume exactly what Serialize wrote, or the following ones
                    // misalign.
                    while (serverReadBuffer.Position < serverReadBuffer.LengthBits)
                        DistributionSerializer.Deserialize(serverReadBuffer, ServerDistributableObjects, sendBuffer, sender);

                    // Empty channels are skipped; each buffer goes out on the channel equal to its
                    // index.
                    for (int i = 0; i < MAX_CHANNELS; i++)
                        if (sendBuffer[i].LengthBits > 0)
                            Server.SendToAll(sendBuffer[i], (NetChannel)i);
                }
                else
                {
                    // Non-data messages reach subscribers with the shared read buffer, so handlers
                    // must read it before returning.
                    if (ServerDataRecievedEvent != null)
                        ServerDataRecievedEvent(null, new NetworkDataRecievedEventArgs(messageType, serverReadBuffer, sender));
                }
            }
        }

        /// <summary>
        /// <para>
        /// Create new distributable object and send data to this objects distribution session. Returns new created object.
        /// </para>
        /// </summary>
        /// <typeparam name="T">Field T on which a specific attribute should be parsed. All DistributableObjects need  update to distribution session to distribute their values</typeparam>
        /// <returns>Created new DistributableObject</returns>
        public static T CreateObject<T>() where T : DistributableObject, new()
        {
            if (Client == null)
            {
                throw new DistributableObjectException("DistributionSession.Client is null. Attach it to an existing client first.");
            }

            // Fails for unregistered types and for types with no [Distribute] property, as neither
            // has an entry.
            if (!DistributionSerializer.AllDistributedProperties.ContainsKey(typeof(T)))
            {
                throw new DistributableObjectException("The type '" + typeof(T).FullName + "' is not registred in the distribution type dictionary OR the distributed property has not the 'Distribute' attribute.");
            }

            T newObj = new T();
            // Replaces the Guid-based key from the constructor. Keys are drawn per process, and
            // adding a key already in the dictionary throws ArgumentException.
            newObj.Key = keyGenerator.Next();
            newObj.ClientOwnerID = DistributionSession.ClientID;
            // Becomes true here when the server's echo of the CreateNew is deserialized.
            newObj.IsDistributed = false;             //Distribution Session set this flag to the other side on serialization

            DistributableObjects.Add(newObj.Key, newObj);

            NetBuffer buffer = Client.CreateBuffer();
            // Only CreateNew is sent, with no values; later property writes travel through the
            // client send buffers on ClientUpdate.
            DistributionSerializer.Serialize(buffer, DistributionType.CreateNew, newObj, DistributionSerializer.AllDistributedProperties[typeof(T)][0], null, NetChannel.ReliableInOrder1);

            Client.SendMessage(buffer, NetChannel.ReliableInOrder1);

            return newObj;
        }

        /// <summary>
        /// <para>
        /// Distributes new object to client for Distribution session
        /// </para>
        /// </summary>
        /// <param name="obj">DistributableObject for client distribution</param>
        public static void DistributeObject(DistributableObject obj)
        {
            // Unlike CreateObject, this sends the current value of every distributed property in
            // the same message as the CreateNew.
            if (Client == null)
                throw new DistributableObjectException("DistributionSession.Client is null. Attach it to an existing client first.");

            if (!DistributionSerializer.AllDistributedProperties.ContainsKey(obj.GetType()))
                throw new DistributableObjectException("The type '" + obj.GetType().FullName + "' is not registred in the distribution type dictionary OR the distributed property has not the 'Distribute' attribute.");
            
            obj.Key = keyGenerator.Next();
            obj.ClientOwnerID = DistributionSession.ClientID;
            obj.IsDistributed = false;             //Distribution Session set this flag to the other side on serialization

            DistributableObjects.Add(obj.Key, obj);

            NetBuffer buffer = Client.CreateBuffer();
            DistributionSerializer.Serialize(buffer, DistributionType.CreateNew, obj, DistributionSerializer.AllDistributedProperties[obj.GetType()][0], null, NetChannel.ReliableInOrder1);
            
            // Each getter of a DistributableProperty returns the locally stored value.
            foreach (PropertyInfo pi in DistributionSerializer.AllDistributedProperties[obj.GetType()])
                DistributionSerializer.Serialize(buffer, DistributionType.Update, obj, pi, pi.GetValue(obj, null), NetChannel.ReliableInOrder1);

            Client.SendMessage(buffer, NetChannel.ReliableInOrder1);
        }

        /// <summary>
        /// <para>
        /// Need to be on the client side to recieve and update distributable object Instances again sending various requists.
        /// </para>
        /// </summary>
        public static void ClientUpdate()
        {
            if (Client == null)
                throw new DistributableObjectException("DistributionSession.Client is null. Attach it to an existing client first.");

            clientReadBuffer.Reset();
            NetMessageType messageType;

            while (DistributionSession.Client.ReadMessage(clientReadBuffer, out messageType))
            {
                // Data messages also reach ClientDataRecieved below, after their contents have
                // been read.
                if (messageType == NetMessageType.Data)
                {
                    // The client passes no resend buffers and no sender, so nothing is forwarded.
                    while (clientReadBuffer.Position < clientReadBuffer.LengthBits)
                        DistributionSerializer.Deserialize(clientReadBuffer, DistributableObjects, null, null);

                }

                //Connected complete
                if (messageType == NetMessageType.StatusChanged && DistributionSession.Client.Status == NetConnectionStatus.Connected)
                {
                    // On connect, queue the two-byte request for all objects the server holds; it
                    // goes out in the flush below. This status message is not passed to
                    // ClientDataRecieved.
                    clientSendBuffer[(int)NetChannel.ReliableInOrder1].Write((byte)NetChannel.ReliableInOrder1);
                    clientSendBuffer[(int)NetChannel.ReliableInOrder1].Write((byte)DistributionType.GetAllDistributedObjects);
                }
                else if (ClientDataRecievedEvent != null)
                    ClientDataRecievedEvent(null, new NetworkDataRecievedEventArgs(messageType, clientReadBuffer, null));
            }

            //Send all update, delete, create messages
            for (int i = 0; i < MAX_CHANNELS; i++)
            {
                // Sent buffers are replaced with fresh ones rather than reused.
                if (clientSendBuffer[i].LengthBits > 0)
                {
                    Client.SendMessage(clientSendBuffer[i], (NetChannel)i);
                    clientSendBuffer[i] = Client.CreateBuffer();
                }
            }
        }

        /// <summary>
        /// <para>
        /// Dispose DistributableObject for this instance.
        /// </para>
        /// </summary>
        /// <param name="obj">Dispose DistributableObject</param>
        public static void Dispose(DistributableObject obj)
        {
            // Requires a client Initialize. The object leaves the local dictionary at once, so the
            // server's echoed Dispose finds nothing and is ignored.
            NetBuffer buffer = Client.CreateBuffer();
            DistributionSerializer.Serialize(buffer, DistributionType.Dispose, obj,DistributionSerializer.AllDistributedProperties[obj.GetType()][0], null, NetChannel.ReliableInOrder1);

            DistributableObjects.Remove(obj.Key);
            Client.SendMessage(buffer, NetChannel.ReliableInOrder1);
        }

        /// <summary>
        /// <para>
        /// Initializer for server DistributionSession
        /// </para>
        /// </summary>
        /// <param name="server">Local server instance.</param>
        /// <param name="typesToRegister">Type names to be registered for the distribution.</param>
        public static void Initialize(NetServer server, params Type[] typesToRegister)
        {
            // A server-only Initialize never assigns ClientID, which stays 0.
            Server = server;
            serverReadBuffer = Server.CreateBuffer();
            foreach (Type type in typesToRegister)
                DistributionSession.RegisterClass(type);

            LatencyTester = new LatencyTester();
            // Registered after the caller's types, so client and server must pass the same types
            // in the same order for the indices to match.
            RegisterClass(typeof(NetLatencyObject));

            // Indexer assignment, so calling Initialize again replaces the serializer instead of
            // throwing.
            DistributionSerializer.CustomTypesForSerialization[typeof(DistributableString)] = new DistributableStringSerializer();
        }

        /// <summary>
        /// <para>
        /// Initializer for client DistributionSession
        /// </para>
        /// </summary>
        /// <param name="client">Local client instance.</param>
        /// <param name="typesToRegister">Type names to be registered for the distribution.</param>
        public static void Initialize(NetClient client, params Type[] typesToRegister)
        {
            Client = client;
            // Must run before any DistributableProperty queues a send or ClientUpdate reads.
            CreateClientBuffers();

            foreach (Type type in typesToRegister)
                DistributionSession.RegisterClass(type);

            LatencyTester = new LatencyTester();
            RegisterClass(typeof(NetLatencyObject));

            DistributionSerializer.CustomTypesForSerialization[typeof(DistributableString)] = new DistributableStringSerializer();
            // Drawn after registration, from the same sequence as object keys.
            ClientID = keyGenerator.Next();
        }

        /// <summary>
        /// <para>
        /// Initializer for client and server DistributionSession. This works if client want's to process data from server from distribution objects.
        /// </para>
        /// </summary>
        /// <param name="client">Local Client instance</param>
        /// <param name="server">Local Server instance</param>
        /// <param name="typesToRegister">Type names to be registered for the distribution.</param>
        public static void Initialize(NetServer server, NetClient client, params Type[] typesToRegister)
        {
            Server = server;
            Client = client;
            CreateClientBuffers();
            serverReadBuffer = Server.CreateBuffer();

            foreach (Type type in typesToRegister)
                DistributionSession.RegisterClass(type);

            LatencyTester = new LatencyTester();
            RegisterClass(typeof(NetLatencyObject));
            DistributionSerializer.CustomTypesForSerialization[typeof(DistributableString)] = new DistributableStringSerializer();
            ClientID = keyGenerator.Next();
        }

        /// <summary>
        /// <para>
        /// Very important to use this call for every class that you wan't to be distributed. Distribute Attribute used on the property must be registered.
        /// </para>
        /// </summary>
        /// <param name="type">Type to be registered for distribution.</param>
        public static void RegisterClass(Type type)
        {
            DistributionSerializer.RegisterClass(type);
        }

        /// <summary>
        /// <para>
        /// Internal method for creating ClientSend and ClientRead buffers
        /// </para>
        /// </summary>
        private static void CreateClientBuffers()
        {
            // One buffer per channel index 0 to 31; a NetChannel value cast to 32 or more falls
            // outside the array.
            for (int i = 0; i < MAX_CHANNELS; i++)
                clientSendBuffer[i] = Client.CreateBuffer();

            clientReadBuffer = Client.CreateBuffer();
        }
    }
}
