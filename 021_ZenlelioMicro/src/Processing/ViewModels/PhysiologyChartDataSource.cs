namespace Zenlelio.Micro.Processing.ViewModels
{
    /// <summary>
    /// The sources a physiology time line can plot; each name is the Id of its source selector.
    /// </summary>
    public enum PhysiologyChartDataSource
    {
        Chart,
        Temperature,
        Focus,
        EventMarker,
        PureValue,
        FWHM,
        AUC
    }
}
