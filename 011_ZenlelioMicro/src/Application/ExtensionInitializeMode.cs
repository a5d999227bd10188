namespace Zenlelio.Micro.Application
{
    /// <summary>
    /// The stage of the application's start at which an extension is initialized.
    /// </summary>
    public enum ExtensionInitializeMode
    {
        /// <summary>
        /// The application starts, before any document is loaded.
        /// </summary>
        ApplicationStart,

        /// <summary>
        /// The user interface is being configured.
        /// </summary>
        InitializeUI,
    }
}
