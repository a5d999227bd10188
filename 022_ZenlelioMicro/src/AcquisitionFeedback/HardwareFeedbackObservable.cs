/*
 * Describes one hardware-backed feedback observable: the component it refers to, the parameter its
 * value is read from, the parameter a value is written to, and a flag for forcing a script run. It
 * adds only plain stored properties to the base observable and does no checking of its own.
 */
namespace Zenlelio.Micro.AcquisitionFeedback
{
    using Zenlelio.Micro.Reflection;

    /// <summary>
    /// Holds hardware information that serves feedback during an acquisition.
    /// </summary>
    public sealed class HardwareFeedbackObservable : FeedbackObservable
    {
        private ComponentId deviceId;
        /// <summary>
        /// Reading and writing use separate parameter names, so a value may be read from one
        /// parameter and written to another.
        /// </summary>
        private string parameterNameGet;
        private string parameterNameSet;
        /// <summary>
        /// Defaults to false, so a new instance has no forced run unless the flag is set.
        /// </summary>
        private bool isImmediateScriptRunForced;

        /// <summary>
        /// Initializes a new instance of the <see cref="HardwareFeedbackObservable"/> class.
        /// </summary>
        /// <param name="observableId">Name of observable as in StarterKits file.</param>
        public HardwareFeedbackObservable(string observableId) : base(observableId)
        {
        }

        /// <summary>
        /// Gets or sets the device id that defines the component the observable refers to.
        /// </summary>
        public ComponentId DeviceId
        {
            // Stored as given, with no validation; until set it holds the default ComponentId.
            get { return this.deviceId; }
            set { this.deviceId = value; }
        }

        /// <summary>
        /// Gets or sets the name of the parameter a value can be read from.
        /// </summary>
        public string ParameterNameForValueGet
        {
            get { return this.parameterNameGet; }
            set { this.parameterNameGet = value; }
        }

        /// <summary>
        /// Gets or sets the name of the parameter a value can be set to.
        /// </summary>
        public string ParameterNameForValueSet
        {
            get { return this.parameterNameSet; }
            set { this.parameterNameSet = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the script will be run after something has changed.
        /// When the value has not changed, the script will NOT be run, except if this flag is set.
        /// </summary>
        public bool IsImmediateScriptRunForced
        {
            get { return this.isImmediateScriptRunForced; }
            set { this.isImmediateScriptRunForced = value; }
        }
    }
}
