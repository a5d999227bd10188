/*
 * Marks a connector (ISubHardwareManagerConnector) that the hardware manager creates and
 * initializes with itself when it loads its sub hardware managers.
 */
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Hardware
{
    [System.AttributeUsage(System.AttributeTargets.Class, AllowMultiple = false)]
    public sealed class SubHardwareManagerConnectorAttribute : PlugInAttribute
    {
        public SubHardwareManagerConnectorAttribute()
            : base(typeof(SubHardwareManagerConnectorAttribute))
        {
        }
    }
}
