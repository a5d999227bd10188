/*
 * The kind of carrier a sample holder template describes: a multiwell plate, a slide holder with
 * one or more slides, a dish or chamber, or a free set of single positions.
 */
namespace Zenlelio.Micro.Acquisition
{
    public enum SampleHolderTemplateCategory
    {
        Microplate,
        Slide,
        Dish,
        SingleTileRegions,
    }
}
