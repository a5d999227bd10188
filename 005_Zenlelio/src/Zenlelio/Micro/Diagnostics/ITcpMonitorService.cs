using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.Diagnostics;

/// <summary>
/// Forwards debug messages to a TCP listener. StartMessageForwarding reports success as a bool, and
/// StopMessageForwarding ends the forwarding.
/// </summary>
public interface ITcpMonitorService : IService
{
    /// <summary>
    /// Starts sending of debug messages to the listening debug socket.
    /// </summary>
    /// <param name="hostname">Name of the listening server.</param>
    /// <param name="port">The destination port number.</param>
    bool StartMessageForwarding(string hostname, int port);

    /// <summary>
    /// Stops sending messages to the listening debug socket.
    /// </summary>
    void StopMessageForwarding();

    /// <summary>
    /// Forwards a user info text directly to the user info service.
    /// </summary>
    /// <param name="category">Category of the user info.</param>
    /// <param name="text">Message to be emitted.</param>
    void ForwardUserInfo(UserInfoCategory category, string text);
}
