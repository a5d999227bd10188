namespace Zenlelio.Micro.Interfaces
{
    /// <summary>
    /// Interface for closable objects
    /// </summary>
    public interface ICloseable
    {
        /// <summary>
        /// Concrete closing
        /// </summary>
        bool Close ();
    }
}
