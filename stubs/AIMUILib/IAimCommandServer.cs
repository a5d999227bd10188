// Stand-in for the AIM user-interface COM library (AIMUILib, not here): a command server of the AIM host, whose commands the host's service distributor reaches.
namespace AIMUILib
{
    public interface IAimCommandServer
    {
        void RequestForServer(int serviceId, int instance, string service, out bool success);
        bool IsVisible(int serviceId, int instance);
        bool IsEnabled(int serviceId, int instance);
        bool IsChecked(int serviceId, int instance);
        double GetMinimum(int serviceId, int instance);
        double GetMaximum(int serviceId, int instance);
        double GetDoubleValue(int serviceId, int instance, out bool success);
        int GetLongValue(int serviceId, int instance, out bool success);
        string GetStringValue(int serviceId, int instance, out bool success);
        uint GetColor(int serviceId, int instance, out bool success);
        object GetInterface(int serviceId, int instance, out bool success);
        void SetDoubleValue(int serviceId, int instance, double value, out bool success);
        void SetLongValue(int serviceId, int instance, int value, out bool success);
        void SetStringValue(int serviceId, int instance, string value, out bool success);
        void SetColor(int serviceId, int instance, uint value, out bool success);
        int GetListSize(int serviceId, int instance, out bool success);
        int GetListItem(int serviceId, int instance, int index, out bool success);
        int GetListLongValue(int serviceId, int instance, int index, out bool success);
        void SetListLongValue(int serviceId, int instance, int index, int value, out bool success);
        double GetListDoubleValue(int serviceId, int instance, int index, out bool success);
        void SetListDoubleValue(int serviceId, int instance, int index, double value, out bool success);
        string GetListString(int serviceId, int instance, int index, out bool success);
        uint GetListColor(int serviceId, int instance, int index, out bool success);
        int GetSubCommand(int serviceId, int instance, string subCommand, out bool success);
        void ExecuteCommand(int serviceId, int instance, out bool success);
        void ExecuteListCommand(int serviceId, int instance, int index, out bool success);
        void ExecuteListSelection(int serviceId, int instance, int index, out bool success);
    }
}
