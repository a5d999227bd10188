/*
 * A list of experiment blocks (e.g. the blocks that HardwareExperimentFactory removes from an
 * experiment after walking its ExperimentBlocks).
 */
using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Acquisition
{
    public class ExperimentBlockCollection : Collection<ExperimentBlockBase>
    {
    }
}
