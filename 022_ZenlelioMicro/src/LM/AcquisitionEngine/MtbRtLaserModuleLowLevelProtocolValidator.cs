/*
 * Decides whether the laser module part of an experiment can run in hardware-triggered mode, and
 * prepares the settings the laser executer needs later. AddCommand files every triggered parameter
 * set under acquisition or bleaching, according to the bleaching markers seen so far. Validate
 * deserializes each recorded laser setting, has the device check them all together, and publishes
 * the two arrays only if the device did not reject them. Reset clears everything between
 * experiments.
 */
namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    using Zenlelio.Micro.Components.MtbRt;
    using Zenlelio.Micro.Devices;
    using Zenlelio.Micro.Diagnostics;
    using Zenlelio.Micro.Hardware;
    using Zenlelio.Micro.Reflection;
    using System.Collections.Generic;
    using System.Linq;

    [LowLevelProtocolValidator(typeof(MtbRtLaserModule))]
    public class MtbRtLaserModuleLowLevelProtocolValidator : LowLevelProtocolValidatorBase
    {
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(MtbRtLaserModuleLowLevelProtocolValidator));

        /// <summary>
        /// Both lists hold the same entry objects that are added to Parameters, which lets Validate
        /// sort entries back into their part by membership.
        /// </summary>
        private LowLevelProtocolParameterEntryList acquisitionParameters = new LowLevelProtocolParameterEntryList();
        private LowLevelProtocolParameterEntryList bleachingParameters = new LowLevelProtocolParameterEntryList();
        private bool isBleaching;

        public MtbRtLaserModuleLowLevelProtocolValidator(IHardwareComponent component) : base(component)
        {
        }

        internal ZENLELIO.MTB.Api.IMTBRTLaserModuleSetting[] AcquisitionSettings { get; private set; }
        internal ZENLELIO.MTB.Api.IMTBRTLaserModuleSetting[] BleachingSettings { get; private set; }

        public override void Reset()
        {
            base.Reset();
            this.isBleaching = false;
            this.acquisitionParameters.Clear();
            this.bleachingParameters.Clear();
            this.AcquisitionSettings = null;
            this.BleachingSettings = null;
        }

        public override void AddMarker(HighLevelProtocolMarker marker)
        {
            if (marker.Marker == HighLevelProtocolMarker.MarkerType.BeginBleaching)
            {
                this.isBleaching = true;
            }
            else if (marker.Marker == HighLevelProtocolMarker.MarkerType.EndBleaching)
            {
                this.isBleaching = false;
            }
        }

        /// <summary>
        /// Only apply-parameter commands that carry parameters and request triggering are recorded.
        /// The method returns true in every case, so adding a command never fails here.
        /// </summary>
        public override bool AddCommand(HighLevelProtocolCommandBase command, params object[] data)
        {
            var cmd = command as HighLevelProtocolApplyParameters;

            if (cmd != null && cmd.Parameters != null && cmd.UseTrigger)
            {
                var pe = new LowLevelProtocolParameterEntry(new ParameterCollectionGroup(cmd.Parameters), command.ExperimentState);
                this.Parameters.Add(pe);

                if (this.isBleaching)
                {
                    this.bleachingParameters.Add(pe);
                }
                else
                {
                    this.acquisitionParameters.Add(pe);
                }
            }

            return true;
        }

        /// <summary>
        /// Starts from low-level protocol mode with an empty reason and both published arrays
        /// cleared. The mode is lowered only when the device reports a problem, and the arrays stay
        /// null on every path except the accepted one.
        /// </summary>
        public override bool Validate(ref ILowLevelProtocolComponentValidationInformation validationInformation)
        {
            if (!base.Validate(ref validationInformation))
            {
                return false;
            }

            this.Parameters.Debug(this.Component.ComponentId, true);

            this.AcquisitionSettings = null;
            this.BleachingSettings = null;

            validationInformation.CalculatedTriggerMode = ExperimentTriggerMode.LowLevelProtocol;
            validationInformation.ReasonForTriggerMode = string.Empty;

            int numberOfStates = this.Parameters.Count;
            List<ZENLELIO.MTB.Api.IMTBRTLaserModuleSetting> acquisitionSettings = new List<ZENLELIO.MTB.Api.IMTBRTLaserModuleSetting>();
            List<ZENLELIO.MTB.Api.IMTBRTLaserModuleSetting> bleachingSettings = new List<ZENLELIO.MTB.Api.IMTBRTLaserModuleSetting>();

            for (int taskIndex = 0; taskIndex < numberOfStates; taskIndex++)
            {
                LowLevelProtocolParameterEntry pe = this.Parameters[taskIndex];

                ParameterCollectionGroup pcg = pe.ParameterGroup;

                // Entries without a laser module parameter collection, or without its setting
                // parameter, are skipped, so steps that do not touch the laser add nothing to
                // either array.
                ParameterCollection pc = pcg.Find(ComponentIds.RTLaserModule);

                if (pc == null)
                {
                    continue;
                }

                var parameter = pc.Find("LaserModuleSetting");

                if (parameter == null)
                {
                    continue;
                }

                var laserModuleSetting = MtbRtLaserModuleSetting.DeserializeSetting(parameter.Value);

                // The order of Parameters is kept within each part, so the nth recorded
                // acquisition entry becomes the nth acquisition setting.
                if (this.acquisitionParameters.Contains(pe))
                {
                    acquisitionSettings.Add(laserModuleSetting);
                }
                else if (this.bleachingParameters.Contains(pe))
                {
                    bleachingSettings.Add(laserModuleSetting);
                }
                else
                {
                    log.WarnFormat("Invalid laser module parameters");
                }
            }

            ZENLELIO.MTB.Api.IMTBRTLaserModuleSetting[] acquisitionArray = acquisitionSettings.ToArray();
            ZENLELIO.MTB.Api.IMTBRTLaserModuleSetting[] bleachingArray = bleachingSettings.ToArray();
            int numberOfSettings = acquisitionArray.Length + bleachingArray.Length;
            // With no laser settings at all, the method returns true in low-level protocol mode
            // without asking the device, and both arrays stay null.
            if (numberOfSettings == 0)
            {
                return true;
            }

            // Acquisition settings come first in the combined array, the same order in which the
            // executer later passes the two parts to the device.
            var allSettings = acquisitionArray.Concat(bleachingArray).ToArray();

            var validation = ((MtbRtLaserModule)this.Component).Component.Validate(allSettings);

            // NotExecutable and Ambiguous make triggering impossible, and NonRealtimeExecutable
            // falls back to untriggered, each with a reason. Any other result, including Ok, keeps
            // low-level protocol mode and publishes the arrays for the executer.
            switch (validation)
            {
                case ZENLELIO.MTB.Api.MTBRTValidationResult.NotExecutable:
                    validationInformation.ReasonForTriggerMode = "The laser module settings used in this experiment cannot be executed by the hardware.";
                    validationInformation.CalculatedTriggerMode = ExperimentTriggerMode.Impossible;
                    break;
                case ZENLELIO.MTB.Api.MTBRTValidationResult.Ambiguous:
                    validationInformation.ReasonForTriggerMode = "The laser module settings used in this experiment are ambiguous and would lead to nondeterministic results.";
                    validationInformation.CalculatedTriggerMode = ExperimentTriggerMode.Impossible;
                    break;
                case ZENLELIO.MTB.Api.MTBRTValidationResult.NonRealtimeExecutable:
                    validationInformation.ReasonForTriggerMode = "The laser module settings used in this experiment cannot be executed in triggered mode.";
                    validationInformation.CalculatedTriggerMode = ExperimentTriggerMode.NoTrigger;
                    break;
                default:
                    this.AcquisitionSettings = acquisitionArray;
                    this.BleachingSettings = bleachingArray;
                    break;
            }

            return true;
        }
    }
}
