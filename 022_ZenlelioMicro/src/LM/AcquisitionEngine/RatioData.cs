using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    /// <summary>
    /// The wavelength dimension parameter set. 
    /// See MHscanIntManager::fetchRatio() for details.
    /// </summary>
    [HelperSetup("RatioSetup", ExperimentBlockAttribute.ContextMode.Acquisition)]
    public sealed class RatioData : Acquisition.RatioSetup
    {
    }
}
