/*
 * Carries the wizard's outcome as a status and a message, both kept in one MetadataListItem and
 * read back through the two properties.
 */
using Zenlelio.Micro;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    /// <summary>
    /// Contains the result of the succeeded/failed ApoTome wizard.
    /// </summary>
    public class ApoTomeWizardResult
    {
        /// <summary>
        /// Holds the content of the message to be displayed
        /// </summary>
        private readonly MetadataListItem content;

        #region Constructors
        /// <summary>
        /// ApoTomeWizardResult Constructor
        /// </summary>
        public ApoTomeWizardResult()
        {
            // The parameterless form means a normal outcome with an empty message and an empty
            // localizer ID.
            content = new MetadataListItem(ApoTomeWizardStatus.Normal, string.Empty, string.Empty);
        }

        /// <summary>
        /// ApoTomeWizardResult Constructor
        /// </summary>
        /// <param name="status">status status of the wizard</param>
        /// <param name="localizerId">id of the message</param>
        /// <param name="message">the message to be displayed</param>
        public ApoTomeWizardResult(ApoTomeWizardStatus status, string localizerId, string message)
        {
            // The item receives the message before the localizer ID, the reverse of this
            // constructor's parameter order.
            content = new MetadataListItem(status, message, localizerId);
        }
        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the status
        /// </summary>
        public ApoTomeWizardStatus Status
        {
            // The status is recovered by casting the item's Value back to ApoTomeWizardStatus.
            get { return (ApoTomeWizardStatus)content.Value; }
        }

        /// <summary>
        /// Gets the message
        /// </summary>
        public string Message
        {
            get { return content.Text; }
        }
        
        #endregion Properties
    }
}
