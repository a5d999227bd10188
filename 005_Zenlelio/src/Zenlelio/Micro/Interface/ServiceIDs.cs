namespace Zenlelio.Micro.Interface
{
    /// <summary>
    /// Numbers of the UI service instances of the service distributor.
    /// </summary>
    public static class ServiceIDs
    {
        /// <summary>
        /// The instance that serves the active window: the first one, which command parameter
        /// bindings are executed against.
        /// </summary>
        public const int obbevikActiveWindow = 0;
    }
}
