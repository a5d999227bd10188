namespace Zenlelio.Micro.Interfaces
{
    /// <summary>
    /// This service is provided for resolving paths.
    /// </summary>
    public interface IResolveQuery
    {
        /// <summary>
        /// Resolves the path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>
        /// The resolved object path.
        /// </returns>
        object ResolveQueryPath(string path);
    }
}
