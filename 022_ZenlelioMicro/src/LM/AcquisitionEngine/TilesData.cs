using System.Diagnostics.CodeAnalysis;
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    /// <summary>
    /// The tiles dimension parameter set. 
    /// See MHscanIntManager::fetchTiles for details.
    /// </summary>
    [DimensionSetup("TilesSetup", ExperimentBlockAttribute.ContextMode.Acquisition, DimensionSetupAttribute.DimensionIndex.Tile)]
    public sealed class TilesData : Acquisition.TilesSetup
    {
    }
}
