/*
 * Holds an acquisition block of a hardware experiment together with the hardware settings applied
 * before and after it runs. After XML loading, InitializeAfterLoading walks the block's helper and
 * dimension setups that carry extra setup information, initializes each one, and merges their
 * before and after settings into this block's groups. RecalculateFlags derives from the run mode
 * whether the block truly executes and acquires images, and the owning experiment reads these
 * values. HasSetupOrder checks whether the chain of activated dimension setups matches a given
 * sequence of types.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Acquisition.Processing;
using Zenlelio.Micro.Reflection;


namespace Zenlelio.Micro.AcquisitionEngine
{
    [ExperimentBlock("AcquisitionBlock", ExperimentBlockAttribute.ContextMode.Acquisition)]
    public sealed class AcquisitionBlockData : AcquisitionBlock, IAdditionalSetupInformation
    {
        #region ILog

        private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(AcquisitionBlockData));

        #endregion

        #region Properties

        /// <summary>
        /// Never null after InitializeAfterLoading, which falls back to an empty group.
        /// </summary>
        public ParameterCollectionGroup BeforeSetting { get; internal set; }

        public ParameterCollectionGroup AfterSetting { get; internal set; }

        public AcquisitionBlockContext Context { get; private set; }

        public bool IsReallyExecuted { get; private set; }

        public bool IsReallyImageAcquired { get; private set; }

        #endregion

        /// <remarks> 
        /// Used for loading via XML-serialization. 
        /// </remarks>
        public AcquisitionBlockData()
        {
            // ProcessingGraph stays null unless the loaded XML contains a "ProcessingGraph"
            // element.
            Context = new AcquisitionBlockContext();
            ProcessingGraph = null;
         }

        #region Methods

        /// <summary>
        /// With a hardware context, both flags are true only when Execute is set and neither
        /// DisableImageTransfer nor Simulate is. Without a hardware context, both are always true.
        /// Example: Execute with Simulate gives false.
        /// </summary>
        public void RecalculateFlags()
        {
            this.IsReallyExecuted = false;
            this.IsReallyImageAcquired = false;

            if (this.RunMode.HasFlag(AcquisitionBlockRunMode.UseHardwareContext))
            {
                if (!this.RunMode.HasFlag(AcquisitionBlockRunMode.DisableImageTransfer) &&
                    this.RunMode.HasFlag(AcquisitionBlockRunMode.Execute) &&
                    !this.RunMode.HasFlag(AcquisitionBlockRunMode.Simulate))
                {
                    this.IsReallyExecuted = true;
                    this.IsReallyImageAcquired = true;
                }
            }
            else
            {
                this.IsReallyExecuted = true;
                this.IsReallyImageAcquired = true;
            }

			Log.DebugFormat("RecalculateFlags(): IsReallyExecuted: {0}", this.IsReallyExecuted);
			Log.DebugFormat("RecalculateFlags(): IsReallyImageAcquired: {0}", this.IsReallyImageAcquired);
        }

        /// <summary>
        /// Initialize all hardware setting parameter collections, which are based on their hardware settings used in the hardware experiment.
        /// </summary>
        /// <param name="block">Hardware experiment block referencing this acquisition block.</param>
        /// <param name="pool">Global hardware setting pool</param>
        public void InitializeAfterLoading(AcquisitionBlockData block, HardwareSettingCollection pool)
        {
            // Only setups that implement the interface take part. Helper setups come first, then
            // dimension setups, and the merge follows that order.
            IEnumerable<IAdditionalSetupInformation> additionalSetups =
                this.HelperSetups.OfType<IAdditionalSetupInformation>().Concat(
                this.GetDimensionSetups().OfType<IAdditionalSetupInformation>());

            foreach (IAdditionalSetupInformation info in additionalSetups)
            {
                // The setup is initialized before its settings are merged, so the merge sees its
                // loaded state.
                info.InitializeAfterLoading(this, pool);

                ParameterCollectionGroup before = info.MergeIntoBeforeSetting(pool);
                ParameterCollectionGroup after = info.MergeIntoAfterSetting(pool);

                // The first non-null group is adopted as it is, and later groups are merged into
                // that same object. A setup that returns null adds nothing.
                if (this.BeforeSetting == null)
                {
                    this.BeforeSetting = before;
                }
                else
                {
                    if (before != null)
                    {
                        this.BeforeSetting.Merge(before);
                    }
                }

                if (this.AfterSetting == null)
                {
                    this.AfterSetting = after;
                }
                else
                {
                    if (after != null)
                    {
                        this.AfterSetting.Merge(after);
                    }
                }
            }

            // Guarantees non-null groups even when no setup contributed anything.
            if (this.BeforeSetting == null)
            {
                this.BeforeSetting = new ParameterCollectionGroup();
            }

            if (this.AfterSetting == null)
            {
                this.AfterSetting = new ParameterCollectionGroup();
            }
        }

        /// <summary>
        /// This block adds nothing of its own, and callers skip a null result.
        /// </summary>
        public ParameterCollectionGroup MergeIntoBeforeSetting(HardwareSettingCollection pool)
        {
            return null;
        }

        public ParameterCollectionGroup MergeIntoAfterSetting(HardwareSettingCollection pool)
        {
            return null;
        }

        /// <summary>
        /// Throws when setupOrder is null and returns false when it is empty. Otherwise it compares
        /// the types against the chain of activated sub-dimension setups.
        /// </summary>
        public bool HasSetupOrder(Type[] setupOrder, bool exactMatch)
        {
            if (setupOrder == null)
            {
                throw new NullReferenceException();
            }

            if (setupOrder.Length == 0)
            {
                return false;
            }

            return HasSetupOrder(this.SubDimensionSetups, setupOrder, exactMatch);
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// At each level only the first activated setup counts, and its runtime type must equal the
        /// expected type exactly. Once the order is used up, the result is true if nothing further
        /// is activated and otherwise !exactMatch. Example: order [A, B] against the chain A→B→C
        /// gives true when exactMatch is false and false when it is true.
        /// </summary>
        private static bool HasSetupOrder(IEnumerable<DimensionSetup> setups, Type[] setupOrder, bool exactMatch)
        {
            DimensionSetup activatedSetup = setups.FirstOrDefault(s => s.IsActivated);
            if (setupOrder.Length == 0 && activatedSetup == null)
            {
                return true;
            }
            else if (setupOrder.Length == 0 && activatedSetup != null)
            {
                return !exactMatch;
            }
            else if (setupOrder.Length > 0 && activatedSetup == null)
            {
                return false;
            }
            else if (activatedSetup != null && setupOrder[0] == activatedSetup.GetType())
            {
                // Copies all types but the first, shortening the order by one for the next level
                // down.
                Type[] nextSetupOrder = new Type[setupOrder.Length - 1];

                for (int index = 1; index < setupOrder.Length; index++)
                {
                    nextSetupOrder[index - 1] = setupOrder[index];
                }

                return HasSetupOrder(activatedSetup.SubDimensionSetups, nextSetupOrder, exactMatch);
            }

            return false;
        }

        #endregion

        #region ExperimentBlockBase - overrides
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

            // A static flag shared by every user of AcquisitionBlockHelper, cleared before the
            // base load runs.
            AcquisitionBlockHelper.IsUsedByClient = false;
            base.LoadFromXmlCore(st);
            IXStorage xStorageProcessingGraph = st.GetElement("ProcessingGraph");
            if (xStorageProcessingGraph != null)
            {
                this.ProcessingGraph = new ProcessingGraph();
                this.ProcessingGraph.LoadFromXml(xStorageProcessingGraph);
            }
        }
        #endregion
    }
}
