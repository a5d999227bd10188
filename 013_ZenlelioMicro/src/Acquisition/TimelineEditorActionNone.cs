/*
 * Describes a phase with no action, carrying only a free text that is copied and saved as the Text
 * element.
 */
namespace Zenlelio.Micro.Acquisition
{
    public class TimelineEditorActionNone : TimelineEditorAction
    {
        private string text;

        public TimelineEditorActionNone()
        {
            DisplayName = Localizer.Instance.GetString("TimelineEditorWindow_PhaseActionNone", "None");
        }

        public string Text
        {
            get
            {
                return text;
            }
            // Every assignment is reported, even when the value is unchanged.
            set
            {
                text = value;
                OnRoutedPropertyChanged("Text", this);
            }
        }

        public override object Clone()
        {
            return new TimelineEditorActionNone { Text = text };
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            st.AddElementValue("Text", text);
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            // The stored text is restored through the setter, with String.Empty passed as the
            // default.
            Text = st.GetElementValue("Text", string.Empty);
        }
    }
}
