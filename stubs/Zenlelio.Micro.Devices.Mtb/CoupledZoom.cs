// Stand-in for the device host's coupled zoom (the zoom that follows the objective): keeps whether the coupling is on.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class CoupledZoom : LightPathDevice
    {
        public CoupledZoom()
        {
        }

        public CoupledZoom(ComponentId componentId)
            : base(componentId)
        {
        }

        public bool IsEnabled
        {
            get { return GetParameterValue(TargetParameters, "IsEnabled", GetParameterValue(ActualParameters, "IsEnabled", false)); }
            set { SetParameterValue(TargetParameters, "IsEnabled", value); }
        }
    }
}
