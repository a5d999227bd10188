/*
 * Code-behind for a XAML resource dictionary that keeps one shared instance in a static field. The
 * first instance constructed, whether by XAML loading or by the Instance getter, is stored and
 * then returned by Instance on every later call; instances built afterwards still load their
 * resources but are not stored.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.AIM.GUI
{
    /// <summary>
    /// Interaction logic for PathOfLightRes.xaml
    /// </summary>
    public partial class PathOfLightRes : ResourceDictionary
    {
        #region Ctor
        public PathOfLightRes()
        {
            this.InitializeComponent();
            if (sharedInstance == null)
            {
                sharedInstance = this;
            }
        }
        #endregion // Ctor

        #region Public Properties
        public static ResourceDictionary Instance
        {
            get
            {
                if (sharedInstance == null)
                {
                    // The constructor has already stored this new object in the field before this
                    // assignment runs, so both steps set the same reference.
                    sharedInstance = new PathOfLightRes();
                }
                return sharedInstance;
            }
        }
        #endregion // Public Properties

        #region Private Field
        private static ResourceDictionary sharedInstance = null;
        #endregion // Private Field
    }
}
