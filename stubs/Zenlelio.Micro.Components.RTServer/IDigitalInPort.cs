// Stand-in for the real-time server client's digital input port: its level (true for high).
namespace Zenlelio.Micro.Components.RTServer
{
    public interface IDigitalInPort : IIOPort
    {
        bool Value { get; }
    }
}
