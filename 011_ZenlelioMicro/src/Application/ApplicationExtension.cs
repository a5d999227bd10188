namespace Zenlelio.Micro.Application
{
    /// <summary>
    /// An extension of the application (a module that the application loads): it sets itself up
    /// when the application initializes it and tidies up when it is uninitialized.
    /// </summary>
    public abstract class ApplicationExtension
    {
        /// <summary>
        /// Gets the extension's name.
        /// </summary>
        public string Name { get; protected set; }

        /// <summary>
        /// Gets what the extension does.
        /// </summary>
        public string Description { get; protected set; }

        /// <summary>
        /// Initializes the extension for the given stage of the application's start.
        /// </summary>
        public void Initialize(object application, ExtensionInitializeMode extensionInitializeMode, object parameters)
        {
            InitializeCore(application, extensionInitializeMode, parameters);
        }

        /// <summary>
        /// Uninitializes the extension.
        /// </summary>
        public void Uninitialize(ExtensionUninitializeMode extensionUninitializeMode)
        {
            UninitializeCore(extensionUninitializeMode);
        }

        protected abstract void InitializeCore(object application, ExtensionInitializeMode extensionInitializeMode, object parameters);

        protected abstract void UninitializeCore(ExtensionUninitializeMode extensionUninitializeMode);
    }
}
