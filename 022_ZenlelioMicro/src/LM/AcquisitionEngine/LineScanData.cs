using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Acquisition;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    /// <summary>
    /// The line scan dimension parameter set. 
    /// See MHscanIntManager::fetchLline() for details.
    /// </summary>
    [DimensionSetup("LineScanSetup", ExperimentBlockAttribute.ContextMode.Acquisition, DimensionSetupAttribute.DimensionIndex.None)]
    public class LineScanData : Acquisition.LineScanSetup
    {
    }
}
