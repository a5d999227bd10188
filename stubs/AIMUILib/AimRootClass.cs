// Stand-in for the root object of the AIM user-interface COM library (AIMUILib, not here): the AIM application without its servers.
// It keeps what the host hands it; it has no VBA runtime and no LSM server to give back.
namespace AIMUILib
{
    public class AimRootClass : AimRoot
    {
        private string commandLine;
        private IAimCommandDistributor distributor;
        private int mainWindow;

        public void SetCommandLine(string commandLine)
        {
            this.commandLine = commandLine;
        }

        public void SetCommandDistributor(IAimCommandDistributor distributor)
        {
            this.distributor = distributor;
        }

        public void SetMainWindow(int windowHandle)
        {
            mainWindow = windowHandle;
        }

        public object GetIApc()
        {
            return null;
        }

        public object GetILsm()
        {
            return null;
        }

        public void Shutdown()
        {
            distributor = null;
        }
    }
}
