/*
 * On load, swaps a DataContext that is an ImageTopoViewModel for its TopoViewModel, so the
 * render-mode buttons, azimuth slider and width-factor box bind to that.
 */
using System.Windows;

using Zenlelio.Micro.CoreControls;
using CyriTix.ViewModels;

namespace CyriTix.Controls
{
    public partial class ImageTopoViewOptionsControl : ExtendedUserControl
    {
        public ImageTopoViewOptionsControl()
        {
            InitializeComponent();  
        }

        private void ExtendedUserControlLoaded(object sender, RoutedEventArgs e)
        {
            if (DataContext != null)
            {
                var imageTopoViewModel = DataContext as ImageTopoViewModel;
                if (imageTopoViewModel != null)
                {
                    // Setting this local value stops DataContext inheritance from the parent from
                    // then on.
                    DataContext = imageTopoViewModel.TopoViewModel;
                }                
            }
        }
    }
}
