// Stand-in for the AIM user-interface COM library (AIMUILib, not here): the host side that AIM servers register their command servers with and notify.
namespace AIMUILib
{
    public interface IAimCommandDistributor
    {
        void FireChanged(int lHandle);
        void FireListChanged(int lHandle);
        int RegisterCommandServer(string Command, IAimCommandServer pHandler, int instance, int lHandle);
        void UnregisterCommandServer(int lHandle);
        int CreateInstance(string InstanceType, int lHandle);
        void DestroyInstance(int lHandle);
    }
}
