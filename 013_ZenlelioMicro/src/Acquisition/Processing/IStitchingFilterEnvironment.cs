/*
 * Lets a stitching transform filter ask its environment how many processing items it may hold.
 */
namespace Zenlelio.Micro.Acquisition.Processing
{
    public interface IStitchingFilterEnvironment
    {
        int DetermineMaxNumberOfProcessingItemsHeld(ITransformProcessingFilter self);
    }
}
