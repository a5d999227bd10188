namespace Zenlelio.Micro.ViewModels
{
    /// <summary>
    /// How an overlay follows a change of the image's scaling.
    /// </summary>
    public enum ScalingChangeMode
    {
        DoNotChange,
        PixelSize,
        KeepView,
        Percentage,
        DryRun,
        MeasureOnFrameOnly,
        ShowInScalingInformation
    }
}
