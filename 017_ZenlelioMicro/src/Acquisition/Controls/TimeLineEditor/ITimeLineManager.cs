namespace Zenlelio.Micro.Acquisition.Controls.TimeLineEditor
{
    /// <summary>
    /// The owner of a time line control, asked whether a phase dragged onto the time line may be added there.
    /// </summary>
    public interface ITimeLineManager
    {
        /// <summary>
        /// Returns true when the phase may be added to the time line; false makes the drop effect None.
        /// </summary>
        bool CanAddToTimeLine(TimeLinePhaseDataType phase);
    }
}
