/*
 * Runs a server and a client in one process, has the client find the server at localhost and
 * connect, then creates a distributed ExampleObject and sets its two properties from the
 * command-line arguments. All traffic moves only inside Pump, which calls the session's server and
 * client updates in turn. Connect is not called directly: it runs from the ClientDataRecieved
 * handler when the discovery answer arrives. The object is created only after the client reports
 * Connected, and is disposed before both peers shut down.
 */
using System;
using System.Linq;
using System.Threading;
using Lidgren.Network;
using Pellarel.Network;
using Pellarel.Network.Serialization.Types;

namespace Pellarel.Network.Example
{
    /// <summary>
    /// <para>
    /// Small object with two distributed properties.
    /// </para>
    /// </summary>
    public class ExampleObject : DistributableObject
    {
        private DistributableProperty<int> _number;
        private DistributableProperty<DistributableString> _text;

        public ExampleObject() : base()
        {
            _number = DistributableProperty<int>.Register("Number", this, NetChannel.ReliableInOrder1);
            _text = DistributableProperty<DistributableString>.Register("Text", this, NetChannel.ReliableInOrder1);
        }

        [Distribute]
        public int Number
        {
            get { return _number.GetValue(); }
            set { _number.SetValue(value); }
        }

        [Distribute]
        public DistributableString Text
        {
            get { return _text.GetValue(); }
            set { _text.SetValue(value); }
        }
    }

    /// <summary>
    /// <para>
    /// Distributes an ExampleObject through a server and a client on this machine: dotnet run -- number text
    /// </para>
    /// </summary>
    public class Program
    {
        const int Port = 14240;

        public static void Main(string[] args)
        {
            NetServer server = new NetServer(new NetConfiguration("Pellarel.Network.Example") { Port = Port });
            server.Start();
            NetClient client = new NetClient(new NetConfiguration("Pellarel.Network.Example"));
            client.Start();

            // The session is given both peers and ExampleObject's type before anything is pumped;
            // every later step goes through DistributionSession.
            DistributionSession.Initialize(server, client, typeof(ExampleObject));
            DistributionSession.ClientDataRecieved += (sender, e) =>
            {
                // The discovery answer arrives as a ServerDiscovered message whose buffer holds
                // the endpoint that answered.
                if (e.NetMessageType == NetMessageType.ServerDiscovered)
                    client.Connect(e.ReadBuffer.ReadIPEndPoint());
            };
            client.DiscoverKnownServer("localhost", Port);
            // Ends as soon as Status is Connected, or after 200 rounds if no connection is made.
            Pump(() => client.Status == NetConnectionStatus.Connected);

            ExampleObject example = DistributionSession.CreateObject<ExampleObject>();
            // args[0] must parse as an int, or int.Parse throws; fewer than two arguments throws
            // on the index.
            example.Number = int.Parse(args[0]);
            example.Text = new DistributableString(args[1]);
            DistributionSession.LatencyTester.RunTest();
            // Waits for both Text to have characters and a measured latency; if either never
            // happens, the lines below still run after two seconds.
            Pump(() => example.Text.Characters != null && DistributionSession.LatencyTester.GetLatency() > 0);

            Console.WriteLine("Number from server: " + example.Number);
            Console.WriteLine("Text from server: " + example.Text);
            Console.WriteLine("Roundtrip latency: " + DistributionSession.LatencyTester.GetLatency() + " ms");

            DistributionSession.Dispose(example);
            // A condition that is never true runs all 200 rounds, giving the dispose about two
            // seconds to be handled before counting.
            Pump(() => false);
            Console.WriteLine("ExampleObjects left on the client: " + DistributionSession.DistributableObjects.Values.OfType<ExampleObject>().Count());

            client.Shutdown("Example done");
            server.Shutdown("Example done");
        }

        /// <summary>
        /// <para>
        /// Runs the server and the client until done, or for at most two seconds.
        /// </para>
        /// </summary>
        private static void Pump(Func<bool> done)
        {
            // done is checked before each round, so a condition already true runs no round; 200
            // rounds of 10 ms sleep are about two seconds.
            for (int i = 0; i < 200 && !done(); i++)
            {
                DistributionSession.ServerUpdate();
                DistributionSession.ClientUpdate();
                Thread.Sleep(10);
            }
        }
    }
}
