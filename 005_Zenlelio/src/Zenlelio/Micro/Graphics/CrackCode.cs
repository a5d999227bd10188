namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// Direction of a single crack step.
    /// </summary>
    internal enum CrackCode : byte
    {
        /// <summary>
        /// The byte values 0 to 3 follow counterclockwise order from east.
        /// </summary>
        E = 0,
        N = 1,
        W = 2,
        S = 3,

        /// <summary>
        /// No crack yet (before the first step of a contour).
        /// </summary>
        Dummy = 4
    }
}
