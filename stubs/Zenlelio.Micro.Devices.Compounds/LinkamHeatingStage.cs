// Stand-in for the device host's Linkam heating stage (a compound device on the light path): carries its configuration.
namespace Zenlelio.Micro.Devices.Compounds
{
    public class LinkamHeatingStage : LightPathDevice
    {
        public LinkamHeatingStage()
        {
        }

        public LinkamHeatingStage(ComponentId componentId)
            : base(componentId)
        {
        }

        public new LinkamHeatingStageConfiguration Configuration
        {
            get { return base.Configuration as LinkamHeatingStageConfiguration; }
            set { base.Configuration = value; }
        }

        protected override DeviceConfiguration CreateConfiguration()
        {
            return new LinkamHeatingStageConfiguration();
        }
    }
}
