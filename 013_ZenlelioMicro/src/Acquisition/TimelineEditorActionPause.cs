/*
 * Marks a timeline phase as a pause; it carries no settings beyond its localized name.
 */
namespace Zenlelio.Micro.Acquisition
{
    public class TimelineEditorActionPause : TimelineEditorAction
    {
        public TimelineEditorActionPause()
        {
            DisplayName = Localizer.Instance.GetString("TimelineEditorWindow_PhaseActionPause",
                                                                "Pause");
        }

        /// <summary>
        /// A new instance already equals the source, since the constructor sets everything it
        /// holds.
        /// </summary>
        public override object Clone()
        {
            var clone = new TimelineEditorActionPause();

            return clone;
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
        }
    }
}
