using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    /// <summary>
    /// The auto focus parameter set.
    /// See MHscanIntManager::fetchAutofocus() for details.
    /// </summary>
    [HelperSetup("FocusSetup", ExperimentBlockAttribute.ContextMode.Acquisition)]
    public sealed class FocusData : Acquisition.FocusSetup
    {
    }
}
