/*
 * Holds an execute block that applies a named hardware setting. After loading, it resolves that
 * name against the experiment's setting pool into Setting. It executes when activated, never
 * acquires images, and adds nothing to the before and after settings.
 */
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Hardware;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.AcquisitionEngine
{
	/// <summary>
	/// This block executes a <see cref="HardwareSetting">HardwareSetting</see>.
	/// </summary>
	[ExperimentBlock("ExecuteBlock", ExperimentBlockAttribute.ContextMode.Acquisition)]
	public sealed class ExecuteBlockData : ExecuteBlock, IAdditionalSetupInformation
	{
		#region ILog

		private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(ExecuteBlockData));

		#endregion

		#region Properties

		/// <summary>
		/// Filled by InitializeAfterLoading from the pool entry named by HardwareSettingName.
		/// </summary>
		public ParameterCollectionGroup Setting { get; internal set; }

		public bool IsReallyExecuted { get; private set; }

		public bool IsReallyImageAcquired { get; private set; }

		#endregion

		#region Methods

		public void RecalculateFlags()
		{
			// Execution follows activation, and this block never produces images.
			this.IsReallyExecuted = this.IsActivated;
			this.IsReallyImageAcquired = false;

			Log.DebugFormat("RecalculateFlags(): IsReallyExecuted: {0}", this.IsReallyExecuted);
			Log.DebugFormat("RecalculateFlags(): IsReallyImageAcquired: {0}", this.IsReallyImageAcquired);
		}

		/// <summary>
		/// Initialize all hardware setting parameter collections, which are based on their hardware settings used in the hardware experiment.
		/// </summary>
		/// <param name="pool">Global hardware setting pool</param>
		public void InitializeAfterLoading(AcquisitionBlockData block, HardwareSettingCollection pool)
		{
			// The block argument is not used. Only the pool and this block's setting name matter.
			this.Setting = pool.GetParameterCollectionsByName(this.HardwareSettingName);
		}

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
