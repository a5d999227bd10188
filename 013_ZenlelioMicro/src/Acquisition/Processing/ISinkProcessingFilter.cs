/*
 * A filter that takes processing items. IsOverLoaded and ProposedWaitTime tell the producer to
 * slow down.
 */
namespace Zenlelio.Micro.Acquisition.Processing
{
    public interface ISinkProcessingFilter : IProcessingFilter
    {
        int ProposedWaitTime { get; }

        bool IsOverLoaded { get; }

        void AddProcessingItem(IProcessingItem dataItem);
    }
}
