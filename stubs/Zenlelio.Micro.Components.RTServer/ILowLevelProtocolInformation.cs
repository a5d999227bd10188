// Stand-in for the real-time server's information interface: the overall level and text of a low-level protocol's messages, and the code and text at a level.
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Components.RTServer
{
    public interface ILowLevelProtocolInformation
    {
        UserInformationType Level { get; }

        string Description { get; }

        long GetCode(UserInformationType level);

        string GetDescription(UserInformationType level);
    }
}
