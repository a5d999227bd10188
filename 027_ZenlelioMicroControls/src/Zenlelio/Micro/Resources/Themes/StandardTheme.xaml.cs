using System.Windows;

namespace Zenlelio.Micro.Resources.Themes
{
    /// <summary>
    /// Standard theme.
    /// </summary>
    public partial class StandardTheme : ResourceDictionary
    {
        /// <summary>
        /// Shared theme instance.
        /// </summary>
        private static ResourceDictionary sharedInstance;

        /// <summary>
        /// Standard theme constructor.
        /// </summary>
        public StandardTheme()
        {
            // InitializeComponent loads the XAML resources first, so the instance stored as shared
            // is already populated.
            InitializeComponent();
            // Only the first StandardTheme created becomes the shared instance; later instances
            // are not stored.
            if (sharedInstance is null)
            {
                sharedInstance = this;
            }
        }

        /// <summary>
        /// Gets shared theme instance.
        /// </summary>
        public static ResourceDictionary Instance
        {
            get
            {
                // Created lazily on first access when no theme has been constructed yet; the
                // constructor then stores it.
                if (sharedInstance is null)
                {
                    // Set it if it does not exist.
                    sharedInstance = new StandardTheme();
                }

                return sharedInstance;
            }
        }
    }
}
