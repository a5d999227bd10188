/*
 * What fills a time point that a time stitching finds no data for.
 */
namespace Zenlelio.Micro.Processing
{
    public enum FillMode
    {
        Black,
        Previous,
        PreviousState,
    }
}
