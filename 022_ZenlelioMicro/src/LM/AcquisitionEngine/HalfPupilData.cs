using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    /// <summary>
    /// The half pupil dimension parameter set.
    /// See MHscanIntManager::fetchHalfPupilSettings() for details.
    /// </summary>
    [DimensionSetup("HalfPupilSetup", ExperimentBlockAttribute.ContextMode.Acquisition, DimensionSetupAttribute.DimensionIndex.None)]
    public sealed class HalfPupilData : Acquisition.HalfPupilSetup
    {
    }
}
