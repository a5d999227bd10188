/*
 * Added (absent from the first commit): reports why the VivaTome calibration wizard cannot go on.
 * It carries the localizer id of its text, so a caller can hand both on in a wizard result; the
 * message is the localized text of that id, the given text where the id has none.
 */
using System;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    [Serializable]
    public class VivaTomeCalibrationLocalizedException : Exception
    {
        public VivaTomeCalibrationLocalizedException(string message, string localizeId)
            : base(Localizer.Instance.GetString(localizeId, message))
        {
            this.LocalizeId = localizeId;
        }

        /// <summary>
        /// The localizer id of the message.
        /// </summary>
        public string LocalizeId { get; private set; }
    }
}
