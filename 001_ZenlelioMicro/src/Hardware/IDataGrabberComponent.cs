/*
 * Contract for data-grabbing components: reports magnification and acquisition mode, and validates
 * parameters into a separate out collection.
 */
using Zenlelio.Micro.Devices;

namespace Zenlelio.Micro.Hardware
{
	public interface IDataGrabberComponent : IHardwareComponent
	{
		double TotalMagnification { get; }
		void ValidateParameters(ParameterCollection parameters, out ParameterCollection parametersAfterValidation);
        
		string AcquisitionMode { get; }

	}
}
