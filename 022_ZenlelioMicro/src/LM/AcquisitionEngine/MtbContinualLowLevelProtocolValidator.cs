/*
 * Checks the continual-axis template file for a template that matches the component and fills in
 * the validation information from that check. It loads the template the same way as the executer,
 * through GetTemplateFromFile.
 */
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Hardware;
using Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    [LowLevelProtocolValidator(typeof(Zenlelio.Micro.Components.Mtb.MtbContinual))]
    public class MtbContinualLowLevelProtocolValidator : LowLevelProtocolValidatorBase
    {
        protected TemplateProvider ProtocolTemplate { get; private set; }

        public MtbContinualLowLevelProtocolValidator(IHardwareComponent component)
            : base(component)
        {
            ProtocolTemplate = LowLevelProtocolExecuterBase.GetTemplateFromFile("Continual.xml", Component);
        }

        public override bool Validate(ref ILowLevelProtocolComponentValidationInformation validationInformation)
        {
            if (!base.Validate(ref validationInformation))
                return false;

            bool hasTemplateForComponentId = false;

            if (ProtocolTemplate != null)
            {
                // A template counts when its name contains the configuration's UniqueName as a
                // substring, so a longer name that includes it also matches.
                foreach (string templateName in ProtocolTemplate.TemplateNames)
                {
                    if (templateName.Contains(Component.Configuration.UniqueName))
                    {
                        hasTemplateForComponentId = true;
                        break;
                    }
                }
            }

            // Once base validation passes, the method always returns true. Without a matching
            // template the component runs free, with the reason text set by base validation; a
            // matching template gives the Hardware mode that the executer builds its tasks from.
            if (ProtocolTemplate == null || !hasTemplateForComponentId)
            {
                validationInformation.CalculatedTriggerMode = ExperimentTriggerMode.FreeRunning;
                return true;
            }

            validationInformation.ReasonForTriggerMode = string.Empty;
            validationInformation.CalculatedTriggerMode = ExperimentTriggerMode.Hardware;
            
            return true;
        }
    }
}
