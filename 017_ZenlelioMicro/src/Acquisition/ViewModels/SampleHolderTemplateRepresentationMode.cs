namespace Zenlelio.Micro.Acquisition.ViewModels
{
    /// <summary>
    /// How a sample carrier template is drawn: the whole carrier, or only its shapes.
    /// </summary>
    public enum SampleHolderTemplateRepresentationMode
    {
        SampleHolder,
        ShapesOnly
    }
}
