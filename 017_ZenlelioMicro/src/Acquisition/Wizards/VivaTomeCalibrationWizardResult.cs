/*
 * Holds a wizard outcome in a MetadataListItem, storing the status as the item's Value and a
 * message as its Text. It exposes both as read-only Status and Message.
 */
using System.Linq;

using CyriTix;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    /// <summary>
    /// Result record from the VivaTome calibration wizard.
    /// </summary>
    internal class VivaTomeCalibrationWizardResult
    {
        /// <summary>
        /// Content
        /// </summary>
        private MetadataListItem content;

        #region Constructors
        /// <summary>
        /// Default Constructor, used for Creation of normal result with no further informations
        /// </summary>
        public VivaTomeCalibrationWizardResult()
        {
            // The default result has status Normal and an empty message and localizer ID.
            content = new MetadataListItem(VivaTomeCalibrationWizardStatus.Normal, string.Empty, string.Empty);
        }

        /// <summary>
        /// Creates a new VivaTomeCalibrationWizardResult.
        /// </summary>
        /// <param name="localizerId">The localizer ID.</param>
        /// <param name="status">The status.</param>
        /// <param name="message">The localized message to display.</param>
        public VivaTomeCalibrationWizardResult(VivaTomeCalibrationWizardStatus status, string localizerId, string message)
        {
            // MetadataListItem receives the message before the localizer ID, the reverse of this
            // constructor's parameter order.
            content = new MetadataListItem(status, message, localizerId);
        }
        #endregion

        /// <summary>
        /// Gets the status of the result.
        /// </summary>
        public VivaTomeCalibrationWizardStatus Status { get { return (VivaTomeCalibrationWizardStatus)content.Value; } }

        /// <summary>
        /// Gets the message.
        /// </summary>
        public string Message { get { return content.Text; } }
    }
}
