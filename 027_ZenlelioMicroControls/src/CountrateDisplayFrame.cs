using System.Windows.Controls;

namespace Zenlelio.Micro.Controls
{
    public partial class CountrateDisplayFrame : Grid
    {
        public CountrateDisplayFrame()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// This method should be called by main of the GUI module when the main window is closed.
        /// </summary>
        public void WindowClosed()
        {
            // Only the first child is forwarded the close notification, and only when it is an
            // AimCountrateControl.
            if (this.Children.Count > 0 && this.Children[0] is AimCountrateControl)
            {
                (this.Children[0] as AimCountrateControl).WindowClosed();
            }
        }
        
    }
}
