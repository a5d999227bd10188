/*
 * A filter that takes processing items and hands its results on downstream.
 */
namespace Zenlelio.Micro.Acquisition.Processing
{
    public interface ITransformProcessingFilter : ISinkProcessingFilter, ISourceProcessingFilter
    {
    }
}
