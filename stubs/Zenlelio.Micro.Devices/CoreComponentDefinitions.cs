// Stand-in for the device host's definitions of the core components (the stand, the stage axes and the focus) that the service treats apart from the other devices.
namespace Zenlelio.Micro.Devices
{
    public static class CoreComponentDefinitions
    {
        public static readonly ComponentId MicroscopeId = ComponentIds.Microscope;

        public static readonly ComponentId StageAxisXId = ComponentIds.StageAxisX;

        public static readonly ComponentId StageAxisYId = ComponentIds.StageAxisY;

        public static readonly ComponentId FocusId = ComponentIds.Focus;
    }
}
