namespace Zenlelio.Micro.Localization
{
    using System.Diagnostics;
    using System.Reflection;
    using System.Resources;

    /// <summary>
    /// Keeps information for resource management. Stores resource manager, calling assembly
    /// and an order number.
    /// </summary>
    [DebuggerDisplay("{OrderNr},{ResourceManager.BaseName},{RegistrationMode}")]
    public class ResourceManagerInfo
    {
        /// <summary>
        /// Initializes an instance of ResourceManagerData.
        /// </summary>
        public ResourceManagerInfo(ResourceManager resourceManager, Assembly callingAssembly, int orderNr, RegistrationMode registrationMode)
        {
            // Nothing is validated here; null values are stored as given.
            this.ResourceManager = resourceManager;
            this.CallingAssembly = callingAssembly;
            this.OrderNr = orderNr;
            this.RegistrationMode = registrationMode;
        }

        /// <summary>
        /// Gets the calling assembly.
        /// </summary>
        public Assembly CallingAssembly { get; }

        /// <summary>
        /// Gets whether to register resource manager as fallback or as primary translation source.
        /// </summary>
        public RegistrationMode RegistrationMode { get; }

        /// <summary>
        /// Gets the order number.
        /// </summary>
        public int OrderNr { get; }

        /// <summary>
        /// Gets the resource manager.
        /// </summary>
        public ResourceManager ResourceManager { get; }
    }
}
