/*
 * Wraps another validator, set through ParentValidator, and forwards reset, command collection and
 * validation to it. Only apply-parameters, image-acquisition and focus commands are passed on, and
 * any other command is accepted without being stored. Forwarded commands are also recorded in this
 * object's own Parameters. Validate hands the shared validation structure straight to the wrapped
 * validator without running the base checks on this object.
 */
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Hardware;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    /// <summary>
    /// Decorator class to focus and stabilize. It is processed decorating a LowLevelProtocolValidatorBase.
    /// </summary>
    public abstract class LowLevelProtocolCompoundValidator : LowLevelProtocolValidatorBase
    {
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(LowLevelProtocolCompoundValidator));

        /// <summary>
        /// Initializes a new instance of the LowLevelProtocolCompoundValidator class.
        /// </summary>
        protected LowLevelProtocolCompoundValidator(IHardwareComponent component)
            : base(component)
        {
        }

        /// <summary>
        /// Gets/sets the Validator to decorate
        /// </summary>
        public ILowLevelProtocolValidator ParentValidator { get; set; }

        /// <summary>
        /// Resets additional data to the first state.
        /// </summary>
        public override void Reset()
        {
            log.DebugFormat("{0}Reset()", this);
            // Without a wrapped validator nothing is cleared, not even this object's own
            // Parameters.
            if (null == ParentValidator)
                return;

            Parameters.Clear();
            ParentValidator.Reset();
        }

        /// <summary>
        /// Adds the current command to the end.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="data">The data.</param>
        /// <returns>True in case of success else false.</returns>
        public override bool AddCommand(HighLevelProtocolCommandBase command, params object[] data)
        {
            // forward status change and execute commands
            if (command is HighLevelProtocolApplyParameters || command is HighLevelProtocolAcquireImage ||
                command is HighLevelProtocolRunAutofocus || command is HighLevelProtocolInitDefiniteFocus ||
                command is HighLevelProtocolStopPeriodicStabilizationDefiniteFocus ||
                command is HighLevelProtocolStartPeriodicStabilizationDefiniteFocus ||
                command is HighLevelProtocolRunDefiniteFocus)
            {
                // A forwarded command type without an experiment state, or a missing wrapped
                // validator, is rejected with false and nothing is recorded.
                if (command.ExperimentState == null)
                    return false;

                if (null == ParentValidator)
                    return false;

                // The base result is ignored; only the wrapped validator's answer is returned.
                base.AddCommand(command, data);

                return ParentValidator.AddCommand(command, data);
            }

            // Command types outside the list report success without being stored anywhere.
            return true;
        }

        /// <summary>
        /// Validate the list of setup commands of all components.
        /// According to the overall command list of all components the method
        /// sets the validation information for each component in a shared 
        /// validation information structure.
        /// </summary>
        /// <param name="validationInformation">The shared validation structure.</param>
        /// <returns>
        /// True in case of success else false.
        /// </returns>
        public override bool Validate(ref ILowLevelProtocolComponentValidationInformation validationInformation)
        {
            log.DebugFormat("{0}Validate()", this);
            if (null == ParentValidator)
                return false;

            // The structure is passed by reference, so whatever the wrapped validator writes into
            // it is what the caller gets back.
            return ParentValidator.Validate(ref validationInformation);
        }
    }
}
