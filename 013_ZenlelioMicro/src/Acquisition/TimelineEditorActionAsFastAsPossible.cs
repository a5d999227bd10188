/*
 * Marks a timeline phase to run as fast as possible; it has no settings, so nothing is stored.
 */
namespace Zenlelio.Micro.Acquisition
{
    public class TimelineEditorActionAsFastAsPossible : TimelineEditorAction
    {
        public TimelineEditorActionAsFastAsPossible()
        {
            DisplayName = Localizer.Instance.GetString("TimelineEditorWindow_PhaseActionAsFastAsPossible",
                                                                "As fast as possible");
        }

        /// <summary>
        /// The constructor sets the only value, the localized name, so a new instance is a full
        /// copy.
        /// </summary>
        public override object Clone()
        {
            var clone = new TimelineEditorActionAsFastAsPossible();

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
