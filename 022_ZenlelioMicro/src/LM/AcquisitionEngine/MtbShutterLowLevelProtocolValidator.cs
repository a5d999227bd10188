/*
 * Decides whether a shutter can be switched by hardware triggers. That needs a known template for
 * the shutter's name and a mount on the reflected or transmitted light path; otherwise the run
 * falls back to untriggered mode. The template name mapping is shared with the executer.
 */
namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    using System.Linq;
    using Zenlelio.Micro.Components.Mtb;
    using Zenlelio.Micro.Components.RTServer;
    using Zenlelio.Micro.Devices;
    using Zenlelio.Micro.Hardware;
    using Zenlelio.Micro.Reflection;

    [LowLevelProtocolValidator(typeof(MtbShutter))]
    public class MtbShutterLowLevelProtocolValidator : LowLevelProtocolValidatorBase
    {
        public MtbShutterLowLevelProtocolValidator(IHardwareComponent component) : base(component)
        {
            ProtocolTemplate = LowLevelProtocolExecuterBase.GetTemplateFromFile("Shutter.xml", Component);
        }

        protected TemplateProvider ProtocolTemplate { get; private set; }

        /// <summary>
        /// A typed proxy from Component.
        /// </summary>
        private MtbShutter Shutter
        {
            get { return this.Component as MtbShutter; }
        }

        /// <summary>
        /// A unique name containing the module substring maps to the shared shutter template name,
        /// so both device variants use one template. Every other name is returned unchanged and
        /// must match a template name exactly.
        /// </summary>
        public static string GetTemplateName(string uniqueName)
        {
            // Differentiate Ludl.Shutter and Ludl.Module
            if (uniqueName.Contains("Ludl.Module"))
            {
                return "Ludl.Shutter";
            }

            return uniqueName;
        }

        public override bool Validate(ref ILowLevelProtocolComponentValidationInformation validationInformation)
        {
            if (!base.Validate(ref validationInformation))
            {
                return false;
            }

            // No ProtocolTemplate
            // No known template
            if (ProtocolTemplate == null || !ProtocolTemplate.TemplateNames.Contains(GetTemplateName(Shutter.Configuration.UniqueName)))
            {
                // An unknown template gives untriggered mode without a reason text, unlike the
                // mounting check below.
                validationInformation.CalculatedTriggerMode = ExperimentTriggerMode.NoTrigger;
                return true;
            }

            // No return port can be determined
            if ((Shutter.Component.ReflectedLightPathNode.Predecessor == null) && (Shutter.Component.TransmittedLightPathNode.Predecessor == null))
            {
                // Without a predecessor on either node the executer could not choose a port, so
                // triggering is refused and the reason names the shutter by its configured name.
                validationInformation.CalculatedTriggerMode = ExperimentTriggerMode.NoTrigger;
                validationInformation.ReasonForTriggerMode = string.Format("{0} is mounted on unknown position.", this.Shutter.Configuration.Name);
                return true;
            }

            this.Parameters.Debug(this.Component.ComponentId, true);

            // Low-level protocol mode is reported only when both checks pass, with the reason
            // cleared.
            validationInformation.CalculatedTriggerMode = ExperimentTriggerMode.LowLevelProtocol;
            validationInformation.ReasonForTriggerMode = string.Empty;
            return true;
        }
    }
}
