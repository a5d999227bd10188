namespace Zenlelio.Micro.Interfaces
{
    /// <summary>
    /// This service is provided for resolving paths.
    /// </summary>
    public interface IResolvePath
    {
        /// <summary>
        /// Resolves the path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="remainingPath">The remaining path.</param>
        /// <returns>
        /// The resolved object.
        /// </returns>
        object ResolvePath(string path, out string remainingPath);
    }
}
