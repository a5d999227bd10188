/*
 * Keeps one shared application context: the first read of Current creates it, and every later read
 * returns that same instance.
 */
namespace Zenlelio.Micro.App
{
    public class ObbevikApplication : ZisApplicationContext
    {
        protected static ObbevikApplication application;

        /// <summary>
        /// Protected, so code outside the class and its subclasses reaches the instance only
        /// through Current.
        /// </summary>
        protected ObbevikApplication() : base() { }

        public static ObbevikApplication Current
        {
            get
            {
                if (application == null)
                {
                    application = new ObbevikApplication();
                }
                return application;
            }
        }
    }
}
