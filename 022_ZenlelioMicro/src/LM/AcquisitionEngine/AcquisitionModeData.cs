/*
 * Acquisition mode setup for a block, following the same protocol as the other setup classes:
 * flags are recalculated, InitializeAfterLoading runs after loading, and the two merge methods
 * hand over hardware settings to merge in before and after the setting. Its only contribution is
 * the additional devices setting, which MergeIntoBeforeSetting returns as the before-group. It
 * adds nothing afterwards and needs no post-load initialisation. ChannelData reads its
 * DetectorsParameterGroup to build each channel's camera parameters.
 */
using System.Diagnostics.CodeAnalysis;
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    /// <summary>
    /// Holds the acquisition mode setup data.
    /// See MHscanIntManager::fetchAcquisitionMode for details.
    /// </summary>
    [HelperSetup("AcquisitionModeSetup", ExperimentBlockAttribute.ContextMode.Acquisition)]
    public sealed class AcquisitionModeData : Acquisition.AcquisitionModeSetup, IAdditionalSetupInformation
    {
        /// <summary>
        /// Hides the base property and exposes only its ParameterCollections part, so callers of
        /// this class get the group form directly.
        /// </summary>
        public ParameterCollectionGroup AdditionalDevicesSetting
        {
            get { return base.AdditionalDevicesSetting.ParameterCollections; }
        }

        public bool IsReallyExecuted { get; private set; }

        public bool IsReallyImageAcquired { get; private set; }

        /// <summary>
        /// Both flags stay false after this call whatever the activation state, unlike the other
        /// setups here, whose IsReallyExecuted mirrors IsActivated.
        /// </summary>
        public void RecalculateFlags()
        {
            IsReallyExecuted = false;
            IsReallyImageAcquired = false;
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Yes, must safe-guard against that possibility.")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Yes, must safe-guard against that possibility.")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "block", Justification = "Yes, must safe-guard against that possibility.")]
        public void InitializeAfterLoading(AcquisitionBlockData block, HardwareSettingCollection pool)
        {
            // Nothing.
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Yes, must safe-guard against that possibility.")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Yes, must safe-guard against that possibility.")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "pool", Justification = "Yes, must safe-guard against that possibility.")]
        public ParameterCollectionGroup MergeIntoBeforeSetting(HardwareSettingCollection pool)
        {
            // The pool is not consulted; the result is whatever AdditionalDevicesSetting yields.
            return AdditionalDevicesSetting;
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Yes, must safe-guard against that possibility.")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Yes, must safe-guard against that possibility.")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "pool", Justification = "Yes, must safe-guard against that possibility.")]
        public ParameterCollectionGroup MergeIntoAfterSetting(HardwareSettingCollection pool)
        {
            // Null means there is nothing to merge after the setting.
            return null;
        }
    }
}
