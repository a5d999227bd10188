namespace Zenlelio.Micro.Interface
{
    /// <summary>
    /// An element of the UI configuration that is read from a configuration node.
    /// </summary>
    public interface IZisConfigure
    {
        /// <summary>
        /// Gets the configuration node the element has been initialized from.
        /// </summary>
        object GetConfigNode();

        /// <summary>
        /// Initializes the element from a configuration node.
        /// </summary>
        /// <param name="configNode">The configuration node.</param>
        void Initialize(object configNode);
    }
}
