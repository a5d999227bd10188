using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    /// <summary>
    /// The focus map parameter set.
    /// See MHscanIntManager::fetchAfCurve() for details.
    /// </summary>
    // Bug 4782 - the focus map must be an experiment element so that acqutisition has a
    // change to figure out where to acquire! The counter intuitive constant 'DimensionSetupAttribute.DimensionIndex.Tile'
    // cannot be used because that dimension is located in an extra setup. Stupid!
    [DimensionSetup("FocusMapSetup", ExperimentBlockAttribute.ContextMode.Acquisition, DimensionSetupAttribute.DimensionIndex.None)]
    public class FocusMapData : Acquisition.FocusMapSetup
    {
    }
}
