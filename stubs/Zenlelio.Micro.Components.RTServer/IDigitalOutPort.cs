// Stand-in for the real-time server client's digital output port: the level it is driven to (true for high).
namespace Zenlelio.Micro.Components.RTServer
{
    public interface IDigitalOutPort : IIOPort
    {
        bool Value { get; set; }
    }
}
