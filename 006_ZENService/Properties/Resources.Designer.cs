/*
 * Strongly typed access to the resources of the ZEN service (Properties/Resources.resx): the tray
 * icon "ApplicationService".
 */
namespace ZENService.Properties
{
    using System.ComponentModel;
    using System.Globalization;
    using System.Resources;

    internal class Resources
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new ResourceManager("ZENService.Properties.Resources", typeof(Resources).Assembly);
                }

                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static System.Drawing.Icon ApplicationService
        {
            get { return (System.Drawing.Icon)ResourceManager.GetObject("ApplicationService", resourceCulture); }
        }
    }
}
