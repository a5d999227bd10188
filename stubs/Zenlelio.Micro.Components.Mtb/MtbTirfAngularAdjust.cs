// Stand-in for the service's MTB TIRF angle adjuster: the TIRF slider of the microscope stand-in, with its angle range and a calculator over the slider's refractive indices.
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Hardware;

namespace Zenlelio.Micro.Components.Mtb
{
    public class MtbTirfAngularAdjust : MtbComponent
    {
        /// <summary>
        /// The angle of incidence reaches at most this many degrees to either side.
        /// </summary>
        private const double MaxAngle = 90.0;

        public MtbTirfAngularAdjust(string componentId, TIRFSlider device, SubHardwareManager manager)
            : base(componentId, device, manager)
        {
        }

        /// <summary>
        /// The names and the angle range (degrees) of the adjuster.
        /// </summary>
        public new TirfAngularAdjustConfiguration Configuration
        {
            get { return new TirfAngularAdjustConfiguration(Device.Configuration, -MaxAngle, MaxAngle); }
        }

        /// <summary>
        /// A calculator for the slider's actual refractive indices of cover slip and specimen.
        /// </summary>
        public TIRFCalculator Calculator
        {
            get
            {
                TIRFSlider slider = (TIRFSlider)Device;
                return new TIRFCalculator { RefractiveIndexCoverSlip = slider.ActualGlassRefractiveIndex, RefractiveIndexObject = slider.ActualRefractiveIndex };
            }
        }
    }
}
