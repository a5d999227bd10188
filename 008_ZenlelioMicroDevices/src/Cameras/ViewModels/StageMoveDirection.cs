// The direction in which the live view moves the stage by a part of the viewport.
namespace Zenlelio.Micro.Devices.Cameras.ViewModels
{
    public enum StageMoveDirection
    {
        Left,
        Right,
        Top,
        Bottom,
        LeftTop,
        RightTop,
        LeftBottom,
        RightBottom
    }
}
