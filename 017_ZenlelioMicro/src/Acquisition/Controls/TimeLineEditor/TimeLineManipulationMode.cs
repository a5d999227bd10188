// Whether stretching a time line item leaves its neighbours alone (Free) or moves the adjacent edge with it (Linked).
namespace Zenlelio.Micro.Acquisition.Controls.TimeLineEditor
{
    public enum TimeLineManipulationMode
    {
        Free,
        Linked
    }
}
