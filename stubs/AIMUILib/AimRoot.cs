// Stand-in for the root object interface of the AIM user-interface COM library (AIMUILib, not here): what the host hands the AIM application.
namespace AIMUILib
{
    public interface AimRoot
    {
        void SetCommandLine(string commandLine);

        void SetCommandDistributor(IAimCommandDistributor distributor);

        void SetMainWindow(int windowHandle);

        object GetIApc();

        object GetILsm();

        void Shutdown();
    }
}
