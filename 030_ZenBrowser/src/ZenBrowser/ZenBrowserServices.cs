using Zenlelio.Micro;

namespace ZenBrowser
{
    /// <summary>
    /// The services of the ZenBrowser process. As the ZEN service does at its start, the program sets its
    /// service provider before its application context starts, so that the codecs and writers of the
    /// library find their class factory (IClassFactoryService) and the other registered services.
    /// </summary>
    public static class ZenBrowserServices
    {
        public static void Initialize()
        {
            ApplicationServiceProvider.InjectApplicationServiceProvider(new ApplicationServiceContainer());
        }
    }
}
