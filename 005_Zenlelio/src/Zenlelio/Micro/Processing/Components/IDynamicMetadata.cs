namespace Zenlelio.Micro.Processing.Components
{
    /// <summary>
    /// Defines a component whose metadata can be updated on demand.
    /// </summary>
    public interface IDynamicMetadata
    {
        /// <summary>
        /// Updates the metadata.
        /// </summary>
        void UpdateMetadata();
    }
}
