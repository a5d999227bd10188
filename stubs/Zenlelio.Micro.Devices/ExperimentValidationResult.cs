// Stand-in for the device model's experiment validation result: the outcome of checking an experiment block for a low-level protocol run. Order matters: the block's result is the smallest of its own and its components' results, so Error dominates and None (not validated) yields to every outcome. Names that callers of other versions use for the same outcome are aliases.
namespace Zenlelio.Micro.Devices
{
    public enum ExperimentValidationResult
    {
        Error = 0,
        FastAcqImpossible,
        Fallback,
        Classic,
        Valid,
        None
    }
}
