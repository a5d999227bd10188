/*
 * Extra setup data for an acquisition block: flags for real execution and image acquisition, set
 * up after loading and merged into before-setting and after-setting parameter groups.
 */
using Zenlelio.Micro.Devices;

namespace Zenlelio.Micro.AcquisitionEngine
{
    public interface IAdditionalSetupInformation
    {
        bool IsReallyExecuted { get; }
        bool IsReallyImageAcquired { get; }
        void RecalculateFlags();
        void InitializeAfterLoading(AcquisitionBlockData block, HardwareSettingCollection pool);
        ParameterCollectionGroup MergeIntoBeforeSetting(HardwareSettingCollection pool);
        ParameterCollectionGroup MergeIntoAfterSetting(HardwareSettingCollection pool);
    }

}
