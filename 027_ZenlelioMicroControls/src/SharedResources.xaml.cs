/*
 * Keeps one shared ResourceDictionary: the first SharedResources built, from XAML or on first
 * access to Instance, is what Instance returns afterwards.
 */
using System.Windows;

namespace Zenlelio.Micro.Controls
{
    public partial class SharedResources : ResourceDictionary
    {
        private static ResourceDictionary sharedInstance = null;

        public SharedResources()
        {
            InitializeComponent();

            // Later instances still load their own content but do not replace the shared one.
            if (sharedInstance == null)
            {
                sharedInstance = this;
            }
        }

        public static ResourceDictionary Instance
        {
            get
            {
                if (sharedInstance == null)
                {
                    sharedInstance = new SharedResources();
                }
                
                return sharedInstance;
            }
        } 
    }
}
