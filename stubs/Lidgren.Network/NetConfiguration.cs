// Stand-in for Lidgren.Network's NetConfiguration: the application identifier that peers must
// share, the port to listen on (0 takes any free one) and how many clients a server accepts.
namespace Lidgren.Network
{
    public class NetConfiguration
    {
        internal string ApplicationIdentifier { get; private set; }

        public int Port { get; set; }

        public int MaxConnections { get; set; }

        public NetConfiguration(string applicationIdentifier)
        {
            ApplicationIdentifier = applicationIdentifier;
            MaxConnections = 32;
        }
    }
}
