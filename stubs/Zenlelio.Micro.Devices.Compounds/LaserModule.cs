// Stand-in for the device host's laser module (lasers, AOTFs and beam combiners as one compound): keeps the values it is sent to.
namespace Zenlelio.Micro.Devices.Compounds
{
    public class LaserModule : LightPathDevice
    {
        public LaserModule()
        {
        }

        public LaserModule(ComponentId componentId)
            : base(componentId)
        {
        }

        public new LaserModuleConfiguration Configuration
        {
            get { return base.Configuration as LaserModuleConfiguration; }
        }

        /// <summary>
        /// Target state of the module's main shutter (all laser lines); reached on Apply.
        /// </summary>
        public bool ShutterIsClosed
        {
            get { return GetParameterValue(TargetParameters, "ShutterIsClosed", ActualShutterIsClosed); }
            set { SetParameterValue(TargetParameters, "ShutterIsClosed", value); }
        }

        public bool ActualShutterIsClosed
        {
            get { return GetParameterValue(ActualParameters, "ShutterIsClosed", true); }
        }

        protected override DeviceConfiguration CreateConfiguration()
        {
            return new LaserModuleConfiguration();
        }
    }
}
