/*
 * Viewing-angle and Z-scale options panel. Once loaded, it swaps an inherited ImageTopoViewModel
 * context for its TopoViewModel, so the slider and spin box bindings reach the 3D view's settings.
 */
using System;
using System.Windows;
using System.Windows.Media.Media3D;

using HelixToolkit.Wpf;

using CyriTix.ViewModels;
using Zenlelio.Micro.CoreControls;

namespace CyriTix.Controls
{
    /// <summary>
    /// Interaction logic for ImageTopoSettingsOptionsControl.xaml.
    /// </summary>
    public partial class ImageTopoSettingsOptionsControl : ExtendedUserControl
    {
        public ImageTopoSettingsOptionsControl()
        {
            this.InitializeComponent();
        }

        private void ExtendedUserControlLoaded(Object sender, RoutedEventArgs e)
        {
            if (this.DataContext != null)
            {
                ImageTopoViewModel viewModel = this.DataContext as ImageTopoViewModel;
                if (viewModel != null)
                {
                    // Runs only on Loaded, so a context assigned after loading stays the
                    // ImageTopoViewModel.
                    this.DataContext = viewModel.TopoViewModel;
                }
            }
        }
    }
}
