// Stand-in for Lidgren.Network's enums: only the values Pellarel names, and the states the
// stand-in's connection goes through. Channels are below 32, the number of buffers that
// DistributionSession keeps by channel.
namespace Lidgren.Network
{
    public enum NetChannel : byte
    {
        Unreliable = 0,
        ReliableUnordered = 1,
        ReliableInOrder1 = 2
    }

    public enum NetMessageType
    {
        Data,
        StatusChanged,
        ServerDiscovered
    }

    public enum NetConnectionStatus
    {
        Disconnected,
        Connecting,
        Connected
    }
}
