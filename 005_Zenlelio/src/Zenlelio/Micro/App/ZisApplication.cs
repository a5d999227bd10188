namespace Zenlelio.Micro.App
{
    /// <summary>
    /// The application object under its earlier name: it is an ObbevikApplication and shares its
    /// one instance (the protected static application), so ZisApplication.Current and
    /// ObbevikApplication.Current are the same object.
    /// </summary>
    public class ZisApplication : ObbevikApplication
    {
        protected ZisApplication() : base() { }

        public static new ObbevikApplication Current
        {
            get
            {
                return ObbevikApplication.Current;
            }
        }
    }
}
