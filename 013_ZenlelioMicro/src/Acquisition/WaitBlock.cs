/*
 * A block that holds the experiment until the user lets it continue (or stops it), showing
 * MessageText.
 */
namespace Zenlelio.Micro.Acquisition
{
    /// <summary>
    /// Holds the text this block shows, raises a routed change notification when it changes, and
    /// stores it as a MessageText element after the base block's data.
    /// </summary>
    public class WaitBlock : ExperimentBlockBase
    {
        private string messageText = string.Empty;

        public string MessageText
        {
            get
            {
                return this.messageText;
            }

            set
            {
                if (this.messageText != value)
                {
                    // Null is stored as an empty string, so MessageText never returns null.
                    this.messageText = value ?? string.Empty;
                    this.OnRoutedPropertyChanged("MessageText", this);
                }
            }
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            // Loading goes through the property, so a changed text raises the notification, and a
            // missing element gives an empty text.
            this.MessageText = st.GetElementValue("MessageText", string.Empty);
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            st.SetElementValue("MessageText", this.messageText);
        }
    }
}
