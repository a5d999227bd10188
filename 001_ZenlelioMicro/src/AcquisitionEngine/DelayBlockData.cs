/*
 * Holds a delay block of a hardware experiment and turns its duration and time unit into seconds
 * when the block is read from XML. RecalculateFlags reports that the block executes when activated
 * and never acquires images. Its setup methods contribute no hardware settings.
 */
using System;

using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.AcquisitionEngine
{
	/// <summary>
	/// This block delays <see cref="HardwareExperimentData">HardwareExperiment</see> execution and expects a time unit and a duration.
	/// </summary>
	[ExperimentBlock("DelayBlock", ExperimentBlockAttribute.ContextMode.Acquisition)]
	public sealed class DelayBlockData : DelayBlock, IAdditionalSetupInformation
	{
		#region ILog

		private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(DelayBlockData));

		#endregion

		#region Properties

		/// <summary>
		/// Set only by LoadFromXmlCore. It stays 0 for a block that was not loaded from XML or
		/// whose unit matches none of the handled cases.
		/// </summary>
		public double DurationInSeconds{ get; private set; }

		public bool IsReallyExecuted{ get; private set; }

		public bool IsReallyImageAcquired{ get; private set; }

		#endregion

		#region Methods

		public void RecalculateFlags()
		{
			// Execution follows activation, and a delay never produces images.
			this.IsReallyExecuted = this.IsActivated;
			this.IsReallyImageAcquired = false;

			Log.DebugFormat("RecalculateFlags(): IsReallyExecuted: {0}", this.IsReallyExecuted);
			Log.DebugFormat("RecalculateFlags(): IsReallyImageAcquired: {0}", this.IsReallyImageAcquired);
		}

		public void InitializeAfterLoading(AcquisitionBlockData block, HardwareSettingCollection pool)
		{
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

		#region ExperimentBlockBase - overrides

		protected override void LoadFromXmlCore(IXStorage st)
		{
			base.LoadFromXmlCore(st);

			// Runs after the base load, so Duration and Unit are already read.
			SetDurationInSeconds();
		}

		/// <summary>
		/// Converts Duration to seconds for the millisecond to day units. Example: 1.5 with Minute
		/// gives 90, and 250 with Millisecond gives 0.25.
		/// </summary>
		private void SetDurationInSeconds()
		{
			if (this.Unit == TimeUnit.ms)
			{
				this.DurationInSeconds = TimeSpan.FromMilliseconds(this.Duration).TotalSeconds;
			}
			else if (this.Unit == TimeUnit.s)
			{
				this.DurationInSeconds = this.Duration;
			}
			else if (this.Unit == TimeUnit.min)
			{
				this.DurationInSeconds = TimeSpan.FromMinutes(this.Duration).TotalSeconds;
			}
			else if (this.Unit == TimeUnit.h)
			{
				this.DurationInSeconds = TimeSpan.FromHours(this.Duration).TotalSeconds;
			}
			else if (this.Unit == TimeUnit.days)
			{
				this.DurationInSeconds = TimeSpan.FromDays(this.Duration).TotalSeconds;
			}
		}

		#endregion
	}
}
