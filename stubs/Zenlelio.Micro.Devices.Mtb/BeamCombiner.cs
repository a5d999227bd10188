// Stand-in for the device host's laser beam combiner: keeps the values it is sent to.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class BeamCombiner : LightPathDevice
    {
        public BeamCombiner()
        {
        }

        public BeamCombiner(ComponentId componentId)
            : base(componentId)
        {
        }

        public new BeamCombinerConfiguration Configuration
        {
            get { return base.Configuration as BeamCombinerConfiguration; }
        }

        protected override DeviceConfiguration CreateConfiguration()
        {
            return new BeamCombinerConfiguration();
        }
    }
}
