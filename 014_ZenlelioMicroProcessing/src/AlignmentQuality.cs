/*
 * The quality, and so the effort, of an alignment.
 */
namespace Zenlelio.Micro.Processing
{
    public enum AlignmentQuality
    {
        None,
        Quick,
        Normal,
        High,
        Highest,
        Precise,
    }
}
