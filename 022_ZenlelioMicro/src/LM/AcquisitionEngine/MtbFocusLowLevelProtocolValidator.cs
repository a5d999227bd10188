/*
 * Chooses how the focus drive can run: with a triggered piezo focus, with the triggered continual
 * axis, or untriggered. It exposes the choice as Result, together with UsePiezoFocus and
 * PiezoFocusOffset, for the focus executer. Reset and AddCommand are forwarded to an inner
 * continual validator so that it sees the same commands. Validate compares the span of all
 * recorded focus positions with the piezo's travel range. It falls back to ValidateTriggeredFocus
 * when the piezo's range is too small or no piezo component exists.
 */
using Zenlelio.Micro.Components.Mtb;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Hardware;
using Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    [LowLevelProtocolValidator(typeof(MtbFocus))]
    public class MtbFocusLowLevelProtocolValidator : LowLevelProtocolValidatorBase
    {
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(MtbFocusLowLevelProtocolValidator));

        private MtbContinualLowLevelProtocolValidator continualValidator;

        /// <summary>
        /// Result starts as None and stays None until a Validate call assigns it.
        /// </summary>
        internal enum ValidationResult
        {
            None,
            UseTriggeredPiezoFoucs,
            UseTriggeredAxis,
            NoTrigger
        }

        internal double PiezoFocusOffset { get; private set; }
        internal bool UsePiezoFocus { get; private set; }
        internal ValidationResult Result { get; private set; }

        public MtbFocusLowLevelProtocolValidator(IHardwareComponent component) : base(component)
        {
            PiezoFocusOffset = 0;
            continualValidator = new MtbContinualLowLevelProtocolValidator(component);
        }

        public override void Reset()
        {
            continualValidator.Reset();
            base.Reset();
        }

        public override bool AddCommand(HighLevelProtocolCommandBase command, params object[] data)
        {
            continualValidator.AddCommand(command, data);
            base.AddCommand(command, data);
            // Always reports success; the results of the two forwarded calls are not checked.
            return true;
        }

        public override bool Validate(ref ILowLevelProtocolComponentValidationInformation validationInformation)
        {
            if (!base.Validate(ref validationInformation))
                return false;

            validationInformation.ReasonForTriggerMode = string.Empty;
            // Each run starts from free-running with cleared piezo flags, so a choice from an
            // earlier run does not carry over.
            validationInformation.CalculatedTriggerMode = ExperimentTriggerMode.FreeRunning;

            UsePiezoFocus = false;
            PiezoFocusOffset = 0;


            // Die zugehörige PiezoFocus-Komponente holen
            IHardwareComponent piezoFocusComp = HardwareManager.Instance.HardwareComponentById("MTBPiezoFocus");

            // Es hat ein Focus aber kein PiezoFocus
            if (piezoFocusComp == null)
                return ValidateTriggeredFocus(ref validationInformation);
            
            // Die Konfiguration des PiezoFocus holen. Wenn null, dann ist es
            // ein anderes Element, aber kein PiezoFocus, hätte im HardwareManager nicht initialisiert werden dürfen.
            Zenlelio.Micro.Devices.Mtb.PiezoFocusConfiguration pfc = piezoFocusComp.Configuration as Zenlelio.Micro.Devices.Mtb.PiezoFocusConfiguration;
            
            // When the piezo component's configuration is not a piezo configuration, the method
            // returns true with free-running but leaves Result unchanged.
            if (pfc != null)
            {
                // Configuration und Position lesen
                // Wenn der am PiezoFocus verfügbare Fahrbereich kleiner ist, als der
                // benötigte, dann müssen wir auf den möglicherweise auch triggerbaren Focus
                // zurückgreifen
                // Der Bereich der Position innerhalb einer Parameterkollection kann 0 sein,
                // muss aber berücksichtigt werden
                double pfRange = pfc.MaxPosition - pfc.MinPosition;

                // The infinite starting values let the first Position found set both bounds; if no
                // collection has a Position, they stay infinite.
                double minPosition = double.PositiveInfinity;
                double maxPosition = double.NegativeInfinity;

                foreach (LowLevelProtocolParameterEntry entry in Parameters)
                {
                    foreach (ParameterCollection pc in entry.ParameterGroup)
                    {
                        Parameter positionComponent = pc.Find("Position");

                        if (positionComponent != null)
                        {
                            double position = positionComponent.ToDoubleValue(0);

                            if (position > maxPosition)
                            {
                                maxPosition = position;
                            }

                            if (position < minPosition)
                            {
                                minPosition = position;
                            }
                        }
                    }
                }

                // Without any recorded position nothing needs moving, so no trigger is used.
                if (maxPosition == double.NegativeInfinity || minPosition == double.PositiveInfinity)
                {
                    validationInformation.CalculatedTriggerMode = ExperimentTriggerMode.FreeRunning;
                    Result = ValidationResult.NoTrigger;
                    return true;
                }

                // A single position gives a span of zero.
                double totalPositionsRange = maxPosition - minPosition;

                // The comparison is strict: with a piezo range of 250, positions from 1000 to 1100
                // span 100 and select the piezo, while a span of exactly 250 falls through.
                if (pfRange > totalPositionsRange)
                {
                    // PiezoFocus benutzen
                    UsePiezoFocus = true;
                    // The offset is the middle of the span, so for positions 1000 to 1100 it is
                    // 1050; the executer subtracts it from each focus position.
                    PiezoFocusOffset = minPosition + (totalPositionsRange / 2);
                    validationInformation.ReasonForTriggerMode = "Piezofocus is used.";
                    validationInformation.CalculatedTriggerMode = ExperimentTriggerMode.Hardware;
                    Result = ValidationResult.UseTriggeredPiezoFoucs;
                    return true;
                }

                validationInformation.ReasonForTriggerMode = "Focus drive isn't triggerable and the travel range (" + totalPositionsRange + ") is too big for piezofocus (" + pfRange + ").";
                validationInformation.CalculatedTriggerMode = ExperimentTriggerMode.FreeRunning;
                Result = ValidationResult.NoTrigger;

                // The reason and free-running mode set here may be replaced by the continual
                // validator's result.
                return ValidateTriggeredFocus(ref validationInformation);
            }

            validationInformation.ReasonForTriggerMode = "Focus drive isn't triggerable and no piezofocus found.";
            validationInformation.CalculatedTriggerMode = ExperimentTriggerMode.FreeRunning;

            return true;
        }

        private bool ValidateTriggeredFocus(ref ILowLevelProtocolComponentValidationInformation validationInformation)
        {
            // Each path below ends with NoTrigger unless every condition for the triggered axis
            // holds.
            Result = ValidationResult.NoTrigger;

            bool result = continualValidator.Validate(ref validationInformation);

            // The triggered axis is considered only when the continual validator succeeded and
            // reported Hardware.
            if (result && validationInformation.CalculatedTriggerMode == ExperimentTriggerMode.Hardware)
            {
                var abd = Context.ExperimentBlock as Zenlelio.Micro.AcquisitionEngine.AcquisitionBlockData;

                // The experiment block must be set up in Regions, Tiles, MultiTrack order, and a
                // missing block is rejected as well.
                if (abd != null && abd.HasSetupOrder(new[] { typeof(RegionsData), typeof(TilesData), typeof(MultiTrackData) }, true))
                {
                    // Only a local or global focus surface strategy allows the triggered axis.
                    if (abd.FocusData().FocusStrategy.StrategyMode == Zenlelio.Micro.Acquisition.FocusStrategyMode.LocalFocusSurface
                        || abd.FocusData().FocusStrategy.StrategyMode == Zenlelio.Micro.Acquisition.FocusStrategyMode.GlobalFocusSurface)
                    {
                        Result = ValidationResult.UseTriggeredAxis;
                        log.DebugFormat("ValidateTriggeredFocus(): Using triggered focus axis");
                    }
                    else
                    {
                        Result = ValidationResult.NoTrigger;
                        validationInformation.CalculatedTriggerMode = ExperimentTriggerMode.FreeRunning;
                        validationInformation.ReasonForTriggerMode = "Can use triggered focus axis only in case of LocalFocusSurface and GlobalFocusSurface strategy.";
                        log.DebugFormat("ValidateTriggeredFocus(): Can use triggered focus axis only in case of LocalFocusSurface and GlobalFocusSurface strategy.");
                    }
                }
                else
                {
                    Result = ValidationResult.NoTrigger;
                    validationInformation.CalculatedTriggerMode = ExperimentTriggerMode.FreeRunning;
                    validationInformation.ReasonForTriggerMode = "Can use triggered focus axis only in case of Region-Tiles-Channels dimension order.";
                    log.DebugFormat("ValidateTriggeredFocus(): Can use triggered focus axis only in case of Region-Tiles-Channels dimension order.");
                }
            }

            // The continual validator's success is returned even when the axis was rejected; the
            // rejection shows only in Result and in the validation information.
            return result;
        }
    }
}
