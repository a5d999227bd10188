/*
 * Decides whether a changer can run from a preloaded trigger buffer or must be driven online.
 * NoTrigger is chosen only when three things hold: the template file has a template whose name
 * contains the changer's template name, the changer has a trigger, and the collected parameter
 * groups fit its trigger position list. If any of these fails, Online is chosen, but validation
 * still returns true. GetTemplateName is shared with the executer, so both look up the same
 * template names.
 */
using System;
using System.Linq;

using Zenlelio.Micro.Components.Mtb;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Hardware;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    /// <summary>
    /// Validator for MtbChanger MTB component.
    /// </summary>
    [LowLevelProtocolValidator(typeof(MtbChanger))]
    public class MtbChangerLowLevelProtocolValidator : LowLevelProtocolValidatorBase
    {
        /// <summary>
        /// Initializes a new instance of the  <see cref="T:Zenlelio.Micro.LM.AcquisitionEngine.MtbChangerLowLevelProtocolValidator" />.
        /// </summary>
        /// <param name="component">The component.</param>
        public MtbChangerLowLevelProtocolValidator(IHardwareComponent component)
            : base(component)
        {
            // Uses the executer's loader and the same file, so validator and executer see the same
            // templates.
            ProtocolTemplate = LowLevelProtocolExecuterBase.GetTemplateFromFile("Changer.xml", Component);
        }

        /// <summary>
        /// Gets the protocol template maintained in "MicroscopeConfiguration/ProtocolTemplates/Changer.xml".
        /// </summary>
        ///<returns>The protocol template.</returns>
        protected TemplateProvider ProtocolTemplate
        {
            get;
            private set;
        }

        /// <summary>
        /// returns the correct TemplateName in dependence of uniqueName
        /// </summary>
        /// <param name="uniqueName"></param>
        /// <returns></returns>
        public static string GetTemplateName(string uniqueName)
        {
            // Every changer whose unique name contains FastBeamPathSwitch shares one base name, to
            // which the executer appends an Observation or Bleaching suffix. All other changers
            // use their unique name unchanged.
            if (uniqueName.Contains("FastBeamPathSwitch"))
            {
                return "FastBeamPathSwitch";
            }
            return uniqueName;
        }


        /// <summary>
        /// Validate the list of setup commands of all components.
        /// According to the overall command list of all components the method
        /// sets the validation information for each component in a shared 
        /// validation information structure.
        /// </summary>
        /// <param name="validationInformation">The shared validation structure.</param>
        /// <returns>True in case of success else false.</returns>
        public override bool Validate(ref ILowLevelProtocolComponentValidationInformation validationInformation)
        {
            if (!base.Validate(ref validationInformation))
                return false;

            bool isTemplateExisting = false;
            if (ProtocolTemplate != null)
            {
                foreach (string templateName in ProtocolTemplate.TemplateNames)
                {
                    // A substring match, so the suffixed FastBeamPathSwitch templates are found
                    // through their shared base name.
                    if (templateName.Contains(GetTemplateName(Component.Configuration.UniqueName)))
                    {
                        isTemplateExisting = true;
                        break;
                    }
                }
            }

            if (ProtocolTemplate == null || isTemplateExisting == false)
            {
                // ReasonForTriggerMode is left untouched on this and the next Online path.
                validationInformation.CalculatedTriggerMode = ExperimentTriggerMode.Online;
                return true;
            }

            MtbChanger changer = (Component as MtbChanger);
            int parameterGroupListCount = this.Parameters.GetParameterCollectionGroupList().Count;
            // Example: a list length of 8 with 9 parameter groups forces Online, while 8 groups
            // still fit.
            if (!changer.HasTrigger || changer.MaxTriggerPositionListLength < parameterGroupListCount)
            {
                validationInformation.CalculatedTriggerMode = ExperimentTriggerMode.Online;
                return true;
            }

            Parameters.Debug(Component.ComponentId, true);
            validationInformation.CalculatedTriggerMode = ExperimentTriggerMode.NoTrigger;
            validationInformation.ReasonForTriggerMode = string.Empty;
            return true;
        }
    }
}
