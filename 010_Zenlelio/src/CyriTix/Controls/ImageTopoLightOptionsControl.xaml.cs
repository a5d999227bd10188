/*
 * Lighting options panel (azimuth, elongation, ambient, specular and shininess sliders) whose
 * bindings target the TopoViewModel rather than the ImageTopoViewModel it receives.
 */
using System;
using System.Windows;

using CyriTix.ViewModels;
using Zenlelio.Micro.CoreControls;

namespace CyriTix.Controls
{
    /// <summary>
    /// Interaction logic for ImageTopoLightOptionsControl.xaml.
    /// </summary>
    public partial class ImageTopoLightOptionsControl : ExtendedUserControl
    {
        public ImageTopoLightOptionsControl()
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
                    // Replacing the DataContext on load retargets every binding in the panel; a
                    // context of any other type is left in place.
                    this.DataContext = viewModel.TopoViewModel;
                }
            }
        }
    }
}
