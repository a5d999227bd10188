namespace Zenlelio.Micro.Interface
{
    /// <summary>
    /// A subscriber of a UI service; the distributor tells it when the service's value or list
    /// has changed.
    /// </summary>
    public interface IZisUIServiceSubscriber
    {
        /// <summary>
        /// The value of the service has changed.
        /// </summary>
        void Changed();

        /// <summary>
        /// The list of the service has changed.
        /// </summary>
        void ListChanged();
    }
}
