namespace Zenlelio.Micro.Cameras
{
    /// <summary>
    /// Progress of a camera task.
    /// </summary>
    public interface ITaskProgress
    {
        /// <summary>
        /// Text that describes the current state.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Percent done (0 to 100), or -1 when the progress cannot be measured.
        /// </summary>
        int Progress { get; }

        /// <summary>
        /// Whether the progress changes by itself (and is to be read again).
        /// </summary>
        bool NeedsUpdate { get; }
    }
}
