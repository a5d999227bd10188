/*
 * The default validator for hardware components, which subclasses build on. AddCommand collects
 * the parameters of triggered apply-parameters commands into Parameters. Validate reports software
 * triggering and prepares the collected entries for the low-level protocol. Whether they may be
 * merged during that preparation depends on the component's place in the merge exclusion list.
 * Reset empties the collection between runs.
 */
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Hardware;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    /// <summary>
    /// Default protocol validator for hardware components
    /// </summary>
    [LowLevelProtocolValidator(typeof(HardwareComponent))]
    public class LowLevelProtocolValidatorBase : ILowLevelProtocolValidator
    {
        #region Member

        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(LowLevelProtocolValidatorBase));

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the low level protocol validator.
        /// </summary>
        /// <param name="component">The component.</param>
        public LowLevelProtocolValidatorBase(IHardwareComponent component)
        { 
            // The component is fixed for the validator's lifetime; the parameter list is created
            // here so subclasses can always add to it or read it.
            this.Component = component;
            this.Parameters = new LowLevelProtocolParameterEntryList();
        }

        #endregion

        #region Properties

        /// <summary>
        /// ExperimentContext
        /// </summary>
        public ExperimentContext Context
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the component.
        /// </summary>
        /// <value>
        /// The component.
        /// </value>
        protected IHardwareComponent Component
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the parameters.
        /// </summary>
        /// <value>
        /// The parameters.
        /// </value>
        protected LowLevelProtocolParameterEntryList Parameters
        {
            get;
            set;
        }

        #endregion


        #region ILowLevelProtocolValidator

        /// <summary>
        /// Reset the execution to its initial state.
        /// </summary>
        public virtual void Reset()
        {
            log.DebugFormat(this.ToString() + "Reset()");

            // Only the collected entries are cleared, and the Context property keeps its value.
            this.Parameters.Clear();
        }

        /// <summary>
        /// Add marker to the protocol.
        /// </summary>
        /// <param name="marker">Information about protocol section.</param>
        public virtual void AddMarker(HighLevelProtocolMarker marker)
        {
            // Nothing to do here         
        }

        /// <summary>
        /// Add a high-level protocol command to the protocol.
        /// Return false on error.
        /// </summary>
        /// <param name="command">Command to add.</param>
        /// <param name="data">Additional data needed to add the command.</param>
        /// <returns>True on success, false on error.</returns>
        public virtual bool AddCommand(HighLevelProtocolCommandBase command, params object[] data)
        {
            var hlCommand = command as HighLevelProtocolApplyParameters;
            // Only apply-parameters commands with parameters and UseTrigger true are recorded;
            // everything else is skipped without error.
            if (hlCommand != null && hlCommand.Parameters != null)
            {
                if (hlCommand.UseTrigger)
                {
                    // Add parameter object with experimentStateObject to protocol list
                    this.Parameters.Add(new LowLevelProtocolParameterEntry(new ParameterCollectionGroup(hlCommand.Parameters), command.ExperimentState));
                }
            }
            // The result is true for every command, so a command is never rejected here.
            return true;
        }

        /// <summary>
        /// Validates the low level protocol for this component.
        /// </summary>
        /// <param name="validationInformation"></param>
        /// <returns>True if validation done successfully else false.</returns>
        public virtual bool Validate(ref ILowLevelProtocolComponentValidationInformation validationInformation)
        {
            log.Debug(this.ToString() + "Validate()");

            // These are defaults that subclasses overwrite after calling this method, as the MDS
            // validator does.
            validationInformation.CalculatedTriggerMode = ExperimentTriggerMode.Software;
            validationInformation.ReasonForTriggerMode = "Component does not support hardware trigger.";

            // Merging is allowed unless the component's id is in the action manager's merge
            // exclusion list.
            this.Parameters.PrepareParametersForLowLevelProtocol(!ActionManager.Instance.IsInMergeExclusionList(this.Component.ComponentId));

            return true;
        }

        #endregion ILowLevelProtocolValidator
        /// <summary>
        /// Returns a user friendly component name itself.
        /// </summary>
        /// <returns>A user friendly component name</returns>
        public override string ToString()
        {
            return this.Component.ToString();
        }
    } // LowLevelProtocolValidatorBase
} // Zenlelio.Micro.LM.AcquisitionEngine
