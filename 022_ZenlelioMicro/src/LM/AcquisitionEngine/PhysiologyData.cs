using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    /// <summary>
    /// The physiology parameter set.
    /// See MHscanIntManager::fetchPhysiologySteps() for details.
    /// </summary>
    [HelperSetup("PhysiologyROISetup", ExperimentBlockAttribute.ContextMode.Acquisition)]
    public sealed class PhysiologyData : Acquisition.PhysiologyROISetup
    {
    }
}
