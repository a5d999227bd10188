/*
 * Exception for a missing module license. The ZENLicenseID constructor builds its message from a
 * localized format string filled with the enum's display text.
 */
using System;

namespace Zenlelio.Micro
{
    [Serializable]
    public class ZENLicenseException : Exception
    {
        public ZENLicenseException()
            : base()
        {
        }

        public ZENLicenseException(string message)
            : base(message)
        {
        }

        public ZENLicenseException(string message, Exception inner)
            : base(message, inner)
        {
        }

        public ZENLicenseException(ZENLicenseID licenseID)
            : this(BuildMessage(licenseID))
        {
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1502:AvoidExcessiveComplexity")]
        private static string BuildMessage(ZENLicenseID licenseID)
        {
            // The second argument is the default text passed with the resource key. Its {0}
            // placeholder receives the display Text of the license's metadata item.
            string message = Localizer.Instance.GetString("LicenseException_MissingLicenseID", "You do not have a license for the {0} module.");
            string licenseInfoName = MetadataListItem.ForEnum(licenseID).Text;
            return String.Format(message, licenseInfoName);
        }
    }
}
