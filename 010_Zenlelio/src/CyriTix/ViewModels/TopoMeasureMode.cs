namespace CyriTix.ViewModels
{
    /// <summary>
    /// The measuring tool active in the topography view.
    /// </summary>
    public enum TopoMeasureMode
    {
        None,
        Rotate,
        Distance,
        Angle,
        Profile,
        Cross,
        Volume
    }
}
