/*
 * Holds the focus working position and persists it as an XML element whose IsActivated attribute
 * says whether a value is set. A null position stands for deactivated.
 */
using System.Diagnostics.CodeAnalysis;
using Zenlelio.Micro;

namespace Zenlelio.Micro.Acquisition
{
    public sealed class DeviceCalibrationData : IXPersistable
    {
        /// <summary>
        /// Serves both as the value of a new instance and as the fallback when a stored element has
        /// no Value attribute.
        /// </summary>
        private const double DefaultFocusWorkingPosition = 4100;
        public DeviceCalibrationData()
        {
            this.FocusWorkingPosition = DefaultFocusWorkingPosition;
        }

        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "double", Justification = "Because of the double property attacks are checked prior to usage")]
        public double? FocusWorkingPosition { get; set; }

        #region IPersistable Members

        void IXPersistable.LoadFromXml(IXStorage st)
        {
            this.FocusWorkingPosition = GetDoubleValueIfActivated(st, "FocusWorkingPosition");
        }


        void IXPersistable.SaveToXml(IXStorage st)
        {
            SetDoubleValueIfActivated(st, "FocusWorkingPosition", this.FocusWorkingPosition);
        }

        #endregion IPersistable Members

        /// <summary>
        /// Returns null when the element is missing or IsActivated is false; a missing IsActivated
        /// attribute counts as true. Loading therefore never restores the constructor default for
        /// an absent element.
        /// </summary>
        private static double? GetDoubleValueIfActivated(IXStorage st, string name)
        {
            IXStorage element = st.GetElement(name);
            if (element != null)
            {
                bool activated = element.GetAttributeValue("IsActivated", true);
                if (activated)
                {
                    return element.GetAttributeValue("Value", DefaultFocusWorkingPosition);
                }
            }

            return null;
        }

        /// <summary>
        /// The element is always written, so a null value is saved as IsActivated false with no
        /// Value and reloads as null.
        /// </summary>
        private static void SetDoubleValueIfActivated(IXStorage st, string name, double? value)
        {
            IXStorage element = st.AddElement(name);
            bool activated = value != null;
            element.SetAttributeValue("IsActivated", activated);

            if (activated)
            {
                element.SetAttributeValue("Value", value.Value);
            }
        }
    }
}
