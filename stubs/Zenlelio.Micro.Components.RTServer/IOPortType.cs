// Stand-in for the real-time server client's kinds of IO ports: digital lines and generic (analog) channels.
namespace Zenlelio.Micro.Components.RTServer
{
    public enum IOPortType
    {
        Digital,
        Generic,
    }
}
