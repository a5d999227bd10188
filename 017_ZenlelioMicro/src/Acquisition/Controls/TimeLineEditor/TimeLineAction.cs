// What a mouse drag on a time line item does: move it, or stretch its start or its end.
namespace Zenlelio.Micro.Acquisition.Controls.TimeLineEditor
{
    public enum TimeLineAction
    {
        Move,
        StretchStart,
        StretchEnd
    }
}
