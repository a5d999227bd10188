/*
 * Holds a wait block that pauses a hardware experiment until the user resumes it. It counts as
 * executed when activated, never acquires images, and contributes no hardware settings to the
 * before and after groups.
 */
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.AcquisitionEngine;


namespace Zenlelio.Micro.AcquisitionEngine
{
	/// <summary>
	/// This block pauses <see cref="HardwareExperimentData">HardwareExperiment</see> execution and can be resumed by the user.
	/// </summary>
	[ExperimentBlock("WaitBlock", ExperimentBlockAttribute.ContextMode.Acquisition)]
	public sealed class WaitBlockData : WaitBlock, IAdditionalSetupInformation
	{
		#region ILog

		private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(WaitBlockData));

		#endregion

		#region Properties

		public bool IsReallyExecuted { get; private set; }

		public bool IsReallyImageAcquired { get; private set; }

		#endregion

		#region Methods

		public void RecalculateFlags()
		{
			// Execution follows activation, and a pause never produces images.
			this.IsReallyExecuted = this.IsActivated;
			this.IsReallyImageAcquired = false;

			Log.DebugFormat("RecalculateFlags(): IsReallyExecuted: {0}", this.IsReallyExecuted);
			Log.DebugFormat("RecalculateFlags(): IsReallyImageAcquired: {0}", this.IsReallyImageAcquired);
		}

		public void InitializeAfterLoading(AcquisitionBlockData block, HardwareSettingCollection pool)
		{
		}

		/// <summary>
		/// Returns null, so the caller skips this block when merging settings.
		/// </summary>
		public ParameterCollectionGroup MergeIntoBeforeSetting(HardwareSettingCollection pool)
		{
			return null;
		}

		public ParameterCollectionGroup MergeIntoAfterSetting(HardwareSettingCollection pool)
		{
			return null;
		}

		#endregion
	}
}
