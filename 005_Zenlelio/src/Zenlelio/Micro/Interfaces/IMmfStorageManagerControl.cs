namespace Zenlelio.Micro.Interfaces
{
    /// <summary>
    /// This interface is implemented by <see cref="Zenlelio.Micro.MmfStorageManager"/>.
    /// The <see cref="Zenlelio.Micro.DevicesPartService"/> controls the storage manager.
    /// </summary>
    public interface IMmfStorageManagerControl
    {
        /// <summary>
        /// Initialize and Shutdown are meant to be called as a pair by the code that controls the
        /// storage manager.
        /// </summary>
        void Initialize(MmfStorageManagerInitializeOptions options);

        void Shutdown();
    }
}
