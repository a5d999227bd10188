// Stand-in for the real-time server client's polling frequency of an input/output port: how often the client reads the port to report changes of its value.
namespace Zenlelio.Micro.Components.RTServer
{
    public enum PollingFrequency
    {
        Off = 0,
        Slow,
        _1Hz,
        _3Hz
    }
}
