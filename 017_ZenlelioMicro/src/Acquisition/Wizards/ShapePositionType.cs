namespace Zenlelio.Micro.Acquisition.Wizards
{
    /// <summary>
    /// Which point of a sample holder shape a calibration position marks: its center or one of its edges.
    /// </summary>
    public enum ShapePositionType
    {
        Center,
        Left,
        Right,
        Top,
        Bottom,
    }
}
