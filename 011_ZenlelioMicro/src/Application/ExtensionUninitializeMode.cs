namespace Zenlelio.Micro.Application
{
    /// <summary>
    /// Why an extension is uninitialized.
    /// </summary>
    public enum ExtensionUninitializeMode
    {
        /// <summary>
        /// The application shuts down.
        /// </summary>
        ApplicationShutdown,
    }
}
