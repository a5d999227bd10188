// Stand-in for one connection of the real-time server's low-level protocol client (its name, kind, details and state).
namespace Zenlelio.Micro.Components.RTServer
{
    public class LowLevelProtocolConnection
    {
        public LowLevelProtocolConnection(string name, string connectionType, string info)
        {
            Name = name;
            ConnectionType = connectionType;
            Info = info;
        }

        public string Name { get; private set; }

        public string ConnectionType { get; private set; }

        public string Info { get; private set; }

        public bool Connected { get; set; }
    }
}
