/*
 * A filter that hands its results on to the filters connected to it.
 */
namespace Zenlelio.Micro.Acquisition.Processing
{
    public interface ISourceProcessingFilter : IProcessingFilter
    {
        void ConnectTo(ISinkProcessingFilter sink);
    }
}
