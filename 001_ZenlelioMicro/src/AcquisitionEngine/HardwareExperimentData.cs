/*
 * Holds a whole hardware experiment read from XML, together with the hardware settings applied
 * before and after it runs. LoadFromXmlCore keeps the storage, marks its user state, and loads the
 * base data. It then recalculates the execution flags of every block and of the experiment, and
 * afterwards resolves the before and after settings and initializes every block with the settings
 * pool. IsReallyExecuted and IsReallyImageAcquired summarize whether any activated block truly
 * runs or acquires images.
 */
using System;
using System.Linq;

using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Hardware;

namespace Zenlelio.Micro.AcquisitionEngine
{
	/// <summary>
	/// Representation of an experiment description using hardware and calculated context.
	/// </summary>
	/// <remarks>This class used for loading an experiment description using the XML serialization.</remarks>
	public sealed class HardwareExperimentData : HardwareExperiment
	{
		#region ILog

		private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(HardwareExperimentData));
		#endregion

		#region Properties

		public ParameterCollectionGroup BeforeSetting { get; internal set; }

		public ParameterCollectionGroup AfterSetting { get; internal set; }

		public bool IsReallyExecuted { get; private set; }

		public bool IsReallyImageAcquired { get; private set; }

		/// <summary>
		/// The storage this experiment was loaded from, kept so that it can be used after loading.
		/// </summary>
		public IXStorage Storage { get; private set; }

		public ActionManager.Mode ExecutionMode
		{
			get
			{
				if(this.RunMode.HasFlag(ExperimentRunMode.Now))
				{
					return ActionManager.Mode.Delayed;
				}

				return ActionManager.Mode.Now;
			}
		}


		#endregion

		#region Constructors
		public HardwareExperimentData()
		{
		}
		#endregion

		#region Methods

		/// <summary>
		/// Each block recalculates its own flags first, so the summary below reads fresh values.
		/// The experiment flag becomes true as soon as one activated block that implements the
		/// interface has it set, and blocks without the interface never count.
		/// </summary>
		public void RecalculateFlags()
		{
			this.IsReallyExecuted = false;
			this.IsReallyImageAcquired = false;

			foreach (IAdditionalSetupInformation block in this.ExperimentBlocks.OfType<IAdditionalSetupInformation>())
			{
				block.RecalculateFlags();
			}

			foreach (ExperimentBlockBase experimentBlock in this.ExperimentBlocks)
			{
				ExperimentBlockBase abstractBlock = experimentBlock;

				IAdditionalSetupInformation block = abstractBlock as IAdditionalSetupInformation;
				if (block != null)
				{
					if (block.IsReallyExecuted && abstractBlock.IsActivated)
					{
						this.IsReallyExecuted = true;
						break;
					}
				}
			}

			foreach (ExperimentBlockBase experimentBlock in this.ExperimentBlocks)
			{
				ExperimentBlockBase abstractBlock = experimentBlock;

				IAdditionalSetupInformation block = abstractBlock as IAdditionalSetupInformation;
				if (block != null)
				{
					if (block.IsReallyImageAcquired && abstractBlock.IsActivated)
					{
						this.IsReallyImageAcquired = true;
						break;
					}
				}
			}

			Log.DebugFormat("RecalculateFlags(): IsReallyExecuted: {0}", this.IsReallyExecuted);
			Log.DebugFormat("RecalculateFlags(): IsReallyImageAcquired: {0}", this.IsReallyImageAcquired);
		}
		#endregion

		#region Methods.independent

		/// <summary>
		/// This method returns version information for backward compatibility.
		/// </summary>
		internal static double GetVersionFromUserState(IXStorage st)
		{
			// A storage without a UserState of the expected type counts as version 1.0.
			double version = 1.0d;

			UserState state = st.UserState as UserState;
			if (state != null)
			{
				version = state.Version;
			}

			return version;
		}

		#endregion

		#region ExperimentBase - overrides
		/// <summary>
		/// Read the property from the IXStorage object.
		/// </summary>
		/// <param name="st">The IXStorage object to read from.</param>
		protected override void LoadFromXmlCore(IXStorage st)
		{
			if (st == null)
			{
				throw new NullReferenceException();
			}

			// Kept before loading so it is set even if the base load throws.
			this.Storage = st;

			// Replaces a missing or foreign UserState with a new UserState, so AddState always has
			// an object of the right type.
			if ((st.UserState == null) || (!(st.UserState is UserState)))
			{
				st.UserState = new UserState();
			}
			(st.UserState as UserState).AddState("Service");

			base.LoadFromXmlCore(st);

			// Flags are computed before the settings, and the settings come after the base load,
			// which supplies ExperimentBlocks and HardwareSettingsPool.
			RecalculateFlags();

			this.InitializeBeforeAfterSettings();

		}

		private void InitializeBeforeAfterSettings()
		{
			this.BeforeSetting = this.GetParameterCollectionsFromHardwareSetting(this.BeforeHardwareSettingName);
			this.AfterSetting = this.GetParameterCollectionsFromHardwareSetting(this.AfterHardwareSettingName);

			foreach (IAdditionalSetupInformation block in this.ExperimentBlocks.OfType<IAdditionalSetupInformation>())
			{
				// Acquisition blocks receive themselves as the block argument, and every other
				// block receives null.
				block.InitializeAfterLoading(block as AcquisitionBlockData, this.HardwareSettingsPool);
			}
		}

		/// <summary>
		///	Creates copy of hardware setting param collections
		/// </summary>
		/// <param name="name">The hardware setting to get the param collections of.</param>
		/// <returns>Either a parameter collections group containing copies of hardware setting param collections or an empty param collection group.</returns>
		private ParameterCollectionGroup GetParameterCollectionsFromHardwareSetting(string name)
		{
			// Returns a clone, so later merges into BeforeSetting or AfterSetting leave the pool
			// untouched. An unknown name gives an empty group instead of null.
			if (this.HardwareSettingsPool.TryFindItemByName(name) != null)
			{
				return this.HardwareSettingsPool.TryFindItemByName(name).ParameterCollections.Clone();
			}
			else
			{
				return new ParameterCollectionGroup();
			}
		}

		#endregion
	}
}
