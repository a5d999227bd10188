/*
 * Declares the calls a UI service provider answers, each addressed by service id and instance
 * number: single values of several types, entries of a list by index, lookup of a sub-service by
 * name, and running the service or one of its list entries. Colors are the WPF media Color type,
 * which is why the using is needed.
 */
using System.Windows.Media;

namespace Zenlelio.Micro.Interface
{
    /// <summary>
    /// A provider of UI services: values, lists and commands that a service proxy reads and sets by
    /// service id and instance. Every call reports its outcome in <c>status</c>.
    /// </summary>
    public interface IZisUIServiceProvider
    {
        void RequestForProvider(int serviceId, int instance, string service, out ServiceStatus status);

        bool IsVisible(int serviceId, int instance, out ServiceStatus status);

        bool IsEnabled(int serviceId, int instance, out ServiceStatus status);

        bool IsSelected(int serviceId, int instance, out ServiceStatus status);

        /// <summary>
        /// The range bounds come back as double, whether the value itself is read as a double, an
        /// int or a string.
        /// </summary>
        double GetMinimum(int serviceId, int instance, out ServiceStatus status);

        double GetMaximum(int serviceId, int instance, out ServiceStatus status);

        double GetDoubleValue(int serviceId, int instance, out ServiceStatus status);

        int GetIntValue(int serviceId, int instance, out ServiceStatus status);

        string GetStringValue(int serviceId, int instance, out ServiceStatus status);

        Color GetColor(int serviceId, int instance, out ServiceStatus status);

        /// <summary>
        /// Returns an untyped object that the caller must cast; only the status tells whether the
        /// object is usable.
        /// </summary>
        object GetInterface(int serviceId, int instance, out ServiceStatus status);

        void SetDoubleValue(int serviceId, int instance, double newval, out ServiceStatus status);

        void SetIntValue(int serviceId, int instance, int newval, out ServiceStatus status);

        void SetStringValue(int serviceId, int instance, string newval, out ServiceStatus status);

        /// <summary>
        /// The list calls below take the entry index as a separate parameter, and ServiceStatus has
        /// SE_InvalidIndex for reporting an index that is out of range.
        /// </summary>
        int GetListCount(int serviceId, int instance, out ServiceStatus status);

        /// <summary>
        /// Writing an integer list entry takes a long, while reading one through GetListIntValue
        /// yields an int.
        /// </summary>
        void SetListLongValue(int serviceId, int instance, int index, long value, out ServiceStatus status);

        double GetListDoubleValue(int serviceId, int instance, int index, out ServiceStatus status);

        void SetListDoubleValue(int serviceId, int instance, int index, double value, out ServiceStatus status);

        int GetListItem(int serviceId, int instance, int index, out ServiceStatus status);

        int GetSubService(int serviceId, int instance, string serviceSubName, out ServiceStatus status);

        int GetListIntValue(int serviceId, int instance, int index, out ServiceStatus status);

        string GetListStringValue(int serviceId, int instance, int index, out ServiceStatus status);

        Color GetListColor(int serviceId, int instance, int index, out ServiceStatus status);

        /// <summary>
        /// Runs the service itself; ExecuteListService runs it for the single list entry at the
        /// given index instead.
        /// </summary>
        void ExecuteService(int serviceId, int instance, out ServiceStatus status);

        void ExecuteListService(int serviceId, int instance, int index, out ServiceStatus status);

        void SetListEntrySelected(int serviceId, int instance, int index, out ServiceStatus status);
    }
}
