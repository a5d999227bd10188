/*
 * Decides whether the AOTF settings of an experiment allow hardware triggering, and if so keeps
 * the per-line states, intensities and output channel map that the AOTF executer applies. Validate
 * walks every recorded parameter entry and merges each laser line across all tracks. It falls back
 * to Slave, with a reason, when intensities differ, too many lines are on, or the device rejects
 * the line combination. That fallback still returns true; only a failed base validation returns
 * false.
 */
using System.Collections.Generic;


using ZENLELIO.MTB.Api;


using Zenlelio.Micro.Components.Mtb;

using Zenlelio.Micro.Devices;

using Zenlelio.Micro.Diagnostics;

using Zenlelio.Micro.Hardware;

using Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol;

using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    [LowLevelProtocolValidator(typeof (MtbMultiChannelAOTF))]
    public class MtbMultiChannelAOTFLowLevelProtocolValidator :
        LowLevelProtocolValidatorBase
    {
        public MtbMultiChannelAOTFLowLevelProtocolValidator(IHardwareComponent component)
            : base(component)
        {
            // The mode stays Any until Validate runs, and Reset returns it there, so a later run
            // never sees a stale decision.
            CalculatedTriggerMode = ExperimentTriggerMode.Any;
        }

        /// <summary>
        /// LineIntensities, LineStates and OutputChannelIds are null unless the last Validate ended
        /// in Hardware mode.
        /// </summary>
        internal double[] LineIntensities { get; private set; }

        internal MTBOnOff[] LineStates { get; private set; }

        internal int[] OutputChannelIds { get; private set; }

        internal ExperimentTriggerMode CalculatedTriggerMode { get; private set; }

        internal string ReasonForTriggerMode { get; private set; }

        public override void Reset()
        {
            base.Reset();

            CalculatedTriggerMode = ExperimentTriggerMode.Any;
        }

        public override bool Validate(ref ILowLevelProtocolComponentValidationInformation validationInformation)
        {
            if (!base.Validate(ref validationInformation))
            {
                return false;
            }

            Parameters.Debug(Component.ComponentId, true);

            // Cleared first, so a Slave outcome never leaves arrays from an earlier validation for
            // the executer to use.
            LineIntensities = null;
            LineStates = null;
            OutputChannelIds = null;

            // Hardware is assumed until a check below downgrades it; the shared validation
            // information and this object's copies are kept in step at every exit.
            validationInformation.CalculatedTriggerMode = ExperimentTriggerMode.Hardware;
            validationInformation.ReasonForTriggerMode = string.Empty;
            this.CalculatedTriggerMode = validationInformation.CalculatedTriggerMode;
            this.ReasonForTriggerMode = validationInformation.ReasonForTriggerMode;

            MtbMultiChannelAOTF aotf = Component as MtbMultiChannelAOTF;
            ComponentId aotfId = Zenlelio.Micro.ComponentId.FromString(aotf.ComponentId);
            int availableLineCount = aotf.Component.NumberOfLaserLines;
            int availableOutputChannels = aotf.Component.NumberOfOutputChannels;
            // NaN marks a line whose intensity has not been seen yet, and every line starts Off.
            double[] intensities = new double[availableLineCount];
            MTBOnOff[] states = new MTBOnOff[availableLineCount];
            for (int i = 0; i < availableLineCount; ++i)
            {
                intensities[i] = double.NaN;
                states[i] = MTBOnOff.Off;
            }

            // Check the line setup for each experiment state
            foreach (LowLevelProtocolParameterEntry entry in Parameters)
            {
                ParameterCollectionGroup group = entry.ParameterGroup;

                // Relevant information?
                for (int i = 0; i < availableLineCount; ++i)
                {
                    // Line ids are 1-based, so index 0 looks up "<aotf id>LaserLine1".
                    ComponentId laserLineId = Zenlelio.Micro.ComponentId.FromString(string.Format("{0}LaserLine{1}", aotfId.ToString(), i+1));
                    ParameterCollection parameters = group.Find(laserLineId);

                    if (parameters != null)
                    {
                        bool? isEnabled = null;

                        Parameter isEnabledParameter = parameters.Find("IsEnabled");
                        if (isEnabledParameter != null)
                        {
                            isEnabled = isEnabledParameter.ToBooleanValue();
                            // A line is On if any track enables it; a later track that disables it
                            // never switches it back Off.
                            if (isEnabled.GetValueOrDefault())
                            {
                                states[i] = MTBOnOff.On;
                            }
                        }

                        Parameter intensityParameter = parameters.Find("Intensity");
                        if (intensityParameter != null)
                        {
                            // An intensity counts when the line is enabled or has no IsEnabled
                            // parameter; the intensity of an explicitly disabled line is ignored.
                            if (isEnabled.GetValueOrDefault() || !isEnabled.HasValue)
                            {
                                double intensity = intensityParameter.ToDoubleValue();

                                double channelIntensity = intensities[i];
                                if (double.IsNaN(channelIntensity))
                                {
                                    intensities[i] = intensity;
                                }
                                else if (channelIntensity != intensity)
                                {
                                    validationInformation.ReasonForTriggerMode = string.Format("The intensity for laser line {0} must be identical for all tracks.", i + 1);
                                    validationInformation.CalculatedTriggerMode = ExperimentTriggerMode.Slave;
                                    this.CalculatedTriggerMode = validationInformation.CalculatedTriggerMode;
                                    this.ReasonForTriggerMode = validationInformation.ReasonForTriggerMode;
                                    return true;
                                }
                            }
                        }
                    }
                }
            }

            // Make sure that enabled lines exceed not the count of output channels
            int requestedLineCount = 0;
            for (int i = 0; i < availableLineCount; ++i)
            {
                if (states[i] == MTBOnOff.On)
                {
                    ++requestedLineCount;
                }
            }
            // Example: five lines On with four output channels falls back to Slave.
            if (requestedLineCount > availableOutputChannels)
            {
                validationInformation.ReasonForTriggerMode = "The number of laser lines used in this experiment is greater than the number of available AOTF channels.";
                validationInformation.CalculatedTriggerMode = ExperimentTriggerMode.Slave;
                this.CalculatedTriggerMode = validationInformation.CalculatedTriggerMode;
                this.ReasonForTriggerMode = validationInformation.ReasonForTriggerMode;
                return true;
            }
            
            // Make sure that the combination of required lines is possible with the number of existing channels
            int[] outputChannelIds = null;
            // CanSwitchOnLines also fills outputChannelIds by ref, and the executer later indexes
            // that array by zero-based line number.
            if (!aotf.Component.CanSwitchOnLines(states, ref outputChannelIds)){
                validationInformation.ReasonForTriggerMode = "The combination of laser lines used in this experiment is invalid for the available AOTF channels.";
                validationInformation.CalculatedTriggerMode = ExperimentTriggerMode.Slave;
                this.CalculatedTriggerMode = validationInformation.CalculatedTriggerMode;
                this.ReasonForTriggerMode = validationInformation.ReasonForTriggerMode;
                return true;
            }

            // These arrays are published only after every check has passed.
            this.LineIntensities = intensities;
            this.LineStates = states;
            this.OutputChannelIds = outputChannelIds;

            return true;
        }
    }
}
