namespace Zenlelio.Micro.Scripting.Enumerations
{
    /// <summary>
    /// The data sources of a frequent-annotation graphic that scripts can name: the member name is
    /// the data source string that the graphic stores.
    /// </summary>
    public enum FrequentAnnotationDataSource
    {
        AcquisitionTime,
        FocusPosition,
        ExposureTime,
        MultiChannelName,
        ImageRelativeTime,
        ImageRelFocusPosition,
    }
}
