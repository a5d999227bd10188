/*
 * ApoTome phase dimension setup. When activated, it asks through MergeIntoBeforeSetting for the
 * phase count to be set on the ApoTome component. From a hardware state it then turns the full
 * phase value into per-phase angles and positions via ApoTomePhaseCalculator, and writes the
 * angles into the phase dimension metadata. No post-load initialisation is needed.
 */
using System.Collections.Generic;
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Metadata;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    /// <summary>
    /// The apotome phase dimension parameter set.
    /// See MHscanIntManager::fetchApoTomePhaseSettings() for details.
    /// </summary>
    [DimensionSetup("ApoTomePhaseSetup", ExperimentBlockAttribute.ContextMode.Acquisition, DimensionSetupAttribute.DimensionIndex.Phase)]
    public class ApoTomePhaseData : Acquisition.ApoTomePhaseSetup, IAdditionalSetupInformation
    {
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(ApoTomePhaseData));

        public ApoTomePhaseData()
        {
            Angles = new List<double>();
            Positions = new List<double>();
        }

        public List<double> Angles { get; private set; }

        public List<double> Positions { get; private set; }

        public bool IsReallyExecuted { get; private set; }

        public bool IsReallyImageAcquired { get; private set; }

        public void FillPhaseDimensionMetadata(DimensionsHMetadata dimensionsMetadata, ParameterCollectionGroup hardwareState)
        {
            log.Debug("FillPhaseDimensionMetadata()");

            // Determine the current ApoTome position in µm.
            Parameter fullPhaseParameter = hardwareState.Find(ComponentIds.ApoTome, "ApoTomeFullPhase");
            // Without ApoTomeFullPhase in the hardware state, the metadata is left untouched and
            // only an error is logged.
            if (fullPhaseParameter == null)
            {
                log.ErrorFormat("Cannot write phase dimension metadata because the full phase parameter is missing");
                return;
            }

            double fullPhase = fullPhaseParameter.ToDoubleValue(0.0);
            // Recomputes both lists from PhaseCount and the full phase before they are written
            // out.
            CalculateAnglesAndPositions(fullPhase);

            // Write the phase information back to the dimension metadata.
            dimensionsMetadata.Positions.Clear();
            // The dimension's position list is emptied and then set to the phase angles, not to
            // the Positions list.
            dimensionsMetadata.Positions.List.SetValues(Angles);
        }

        public void CalculateAnglesAndPositions(double fullPhase)
        {
            // Both lists are cleared first, so repeated calls replace the previous result instead
            // of appending to it.
            Angles.Clear();
            Positions.Clear();

            double[] angles;
            double[] pos;
            Zenlelio.Micro.Devices.ApoTome.ApoTomePhaseCalculator.GetPhaseInfo(PhaseCount, fullPhase, out angles, out pos);
            Angles.AddRange(angles);
            Positions.AddRange(pos);
        }

        public void RecalculateFlags()
        {
            // Execution follows IsActivated; this dimension never reports image acquisition.
            IsReallyExecuted = IsActivated;
            IsReallyImageAcquired = false;
        }

        public void InitializeAfterLoading(AcquisitionBlockData block, HardwareSettingCollection pool)
        {
            // Nothing.
        }

        public ParameterCollectionGroup MergeIntoBeforeSetting(HardwareSettingCollection pool)
        {
            // When active, the before-group holds one ApoTome collection with ApoTomePhaseCount
            // set to PhaseCount, so 5 phases give ApoTomePhaseCount = 5; when inactive, nothing is
            // merged.
            if (IsActivated)
            {
                return new ParameterCollectionGroup(new ParameterCollection(Zenlelio.Micro.Devices.ComponentIds.ApoTome,
                    new Parameter("ApoTomePhaseCount", PhaseCount)));
            }
            else
            {
                return null;
            }
        }

        public ParameterCollectionGroup MergeIntoAfterSetting(HardwareSettingCollection pool)
        {
            return null;
        }
    }
}
