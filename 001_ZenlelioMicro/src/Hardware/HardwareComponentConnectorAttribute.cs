/*
 * Marks a connector (IHardwareComponentConnector) that the hardware manager creates and
 * initializes with itself once all hardware components are registered.
 */
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Hardware
{
    [System.AttributeUsage(System.AttributeTargets.Class, AllowMultiple = false)]
    public sealed class HardwareComponentConnectorAttribute : PlugInAttribute
    {
        public HardwareComponentConnectorAttribute()
            : base(typeof(HardwareComponentConnectorAttribute))
        {
        }
    }
}
