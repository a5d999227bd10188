namespace Zenlelio.Micro.Application
{
    /// <summary>
    /// Keeps the edition of the application that is enabled.
    /// </summary>
    public sealed class ApplicationTypeManager
    {
        private static readonly ApplicationTypeManager instance = new ApplicationTypeManager();

        private ApplicationTypeManager()
        {
        }

        public static ApplicationTypeManager Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Gets or sets the enabled edition; null while none is enabled.
        /// </summary>
        public ApplicationType EnabledApplication { get; set; }
    }
}
