namespace Zenlelio.Micro.Interfaces
{
    /// <summary>
    /// Defines an object which has an name property.
    /// </summary>
    public interface IGetName
    {
        /// <summary>
        /// Gets the name of the object
        /// </summary>
        string Name { get; }
    }
}
