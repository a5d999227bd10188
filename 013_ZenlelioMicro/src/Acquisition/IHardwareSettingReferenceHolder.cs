/*
 * Something that refers by name to the hardware settings applied before and after it runs: the
 * experiment, a track, the time series. The experiment designer edits these names through it.
 */
namespace Zenlelio.Micro.Acquisition
{
    public interface IHardwareSettingReferenceHolder
    {
        string BeforeHardwareSettingName { get; set; }

        string AfterHardwareSettingName { get; set; }
    }
}
