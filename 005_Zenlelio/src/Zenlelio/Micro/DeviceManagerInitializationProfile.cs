#region Using Directives


#endregion

namespace Zenlelio.Micro
{
    /// <summary>
    /// The properties are plain strings with no parsing or checking here.
    /// </summary>
    public class DeviceManagerInitializationProfile
    {
        #region Public Properties

        /// <summary>
        /// Gets the Hardware managers initialized for this device manager
        /// </summary>
        public string SubHardwareManagers { get; set; }

        /// <summary>
        /// Gets the experiment controllers initialized for this device manager
        /// </summary>
        public string ExperimentControllers { get; set; }

        /// <summary>
        /// Gets or sets the name of the application type.
        /// </summary>
        /// <value>
        /// The name of the application type.
        /// </value>
        public string ApplicationTypeName { get; set; }

        /// <summary>
        /// Gets or sets the application key.
        /// </summary>
        /// <value>
        /// The application key.
        /// </value>
        public string ServiceApplicationKey { get; set; }

        #endregion
    }
}
