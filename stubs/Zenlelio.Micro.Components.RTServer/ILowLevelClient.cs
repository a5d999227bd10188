// Stand-in for the real-time server's low-level protocol client interface: connecting to the server and finding its log.
namespace Zenlelio.Micro.Components.RTServer
{
    public interface ILowLevelClient
    {
        bool IsConnected { get; }

        bool Initialize();

        void Uninitialize();

        /// <summary>
        /// The path of the real-time server's log file; false when the server keeps none.
        /// </summary>
        bool GetRTServerLogFilePath(out string path);
    }
}
