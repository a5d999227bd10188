// Stand-in for the real-time server's low-level protocol client: no real-time server runs here, so the client offers one simulated connection on this machine, connects to it and keeps no server log.
using System.Collections.Generic;

namespace Zenlelio.Micro.Components.RTServer
{
    public class LowLevelProtocolClient : ILowLevelClient
    {
        private static readonly LowLevelProtocolClient SharedInstance = new LowLevelProtocolClient();

        private readonly object locker = new object();

        private LowLevelProtocolClient()
        {
            AvailableSlowConnections = new List<string> { "localhost" };
        }

        /// <summary>
        /// The client that the acquisition engine uses.
        /// </summary>
        public static ILowLevelClient Instance
        {
            get { return SharedInstance; }
        }

        /// <summary>
        /// The same client, for the diagnostic window.
        /// </summary>
        public static LowLevelProtocolClient DebuggingInstance
        {
            get { return SharedInstance; }
        }

        public List<string> AvailableSlowConnections { get; private set; }

        /// <summary>
        /// The connection in use; null while not connected.
        /// </summary>
        public LowLevelProtocolConnection UsedSlowConnection { get; private set; }

        public bool IsConnected
        {
            get
            {
                lock (locker)
                {
                    return UsedSlowConnection != null && UsedSlowConnection.Connected;
                }
            }
        }

        /// <summary>
        /// Connects over the first available connection.
        /// </summary>
        public bool Initialize()
        {
            lock (locker)
            {
                if (UsedSlowConnection == null || !UsedSlowConnection.Connected)
                {
                    string name = AvailableSlowConnections[0];
                    UsedSlowConnection = new LowLevelProtocolConnection(name, "Simulated", "Simulated real-time server on " + name);
                    UsedSlowConnection.Connected = true;
                }

                return true;
            }
        }

        public void Uninitialize()
        {
            lock (locker)
            {
                if (UsedSlowConnection != null)
                {
                    UsedSlowConnection.Connected = false;
                    UsedSlowConnection = null;
                }
            }
        }

        public bool GetRTServerLogFilePath(out string path)
        {
            path = null;
            return false;
        }
    }
}
