// Stand-in for the device model's experiment trigger mode: how a component is triggered during a low-level protocol run, requested by the experiment and calculated by the component's validator. Order matters: the experiment's mode is the lowest of its components' (Unknown, NotApplicable and NotFulfilled are markers, not modes), and the run mode caps it at Reading, Fast or Normal. Names that callers of other versions use for the same mode are aliases.
namespace Zenlelio.Micro.Devices
{
    public enum ExperimentTriggerMode
    {
        Unknown = 0,
        NotApplicable,
        NotFulfilled,
        None,
        Reading,
        Fast,
        Normal,
        NoTrigger,
        FreeRunning,
        Online,
        Slave,
        Exposure,
        LowLevelProtocol,
        Hardware,
        Software,
        External,
        AuxTrigger,
        SyncClock,
        Classic,
        Any,
        Impossible,
        FastAcquisition,
        ControlledAcquisition,
        SoftwareStart,
        Continuous,
        ModeFixedWavelengthEnabled,
        ModeSimultaneousMultiWavelength,
        MixedResolution,
        DataConfirmedOnline,
        AcquisitionHardwareSieve,
        AcquisitionSoftwareSieve
    }
}
