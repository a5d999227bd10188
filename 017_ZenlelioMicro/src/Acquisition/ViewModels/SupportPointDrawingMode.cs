namespace Zenlelio.Micro.Acquisition.ViewModels
{
    /// <summary>
    /// How support points are placed on the template: not at all, or one a click.
    /// </summary>
    public enum SupportPointDrawingMode
    {
        None,
        SingleClick
    }
}
