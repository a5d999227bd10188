/*
 * Shows bead proximity and threshold spin boxes above a 2D image preview. The Image dependency
 * property is bound to the DataContext's Image, and each new value refreshes the preview viewer:
 * it is activated, its ruler is hidden and it is fitted to view. A checkable context menu item on
 * the preview switches the viewer between picking pixel values and plain selection.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Zenlelio.Micro.CoreControls;
using CyriTix.Controls;
using CyriTix.ViewModels;
using Zenlelio.Micro.Processing.ViewModels;

namespace Zenlelio.Micro.Processing.Controls
{
    /// <summary>
    /// Interaction logic for PSFBeadAverageControl.xaml
    /// </summary>
    public partial class PSFBeadAverageControl
    {
        /// <summary>
        /// Typed as object and bound to the data context's Image in the constructor; its change
        /// callback is what refreshes the preview.
        /// </summary>
        public static readonly DependencyProperty ImageProperty =
        DependencyProperty.Register("Image", typeof(object), typeof(PSFBeadAverageControl),
        new UIPropertyMetadata(null, ImageChanged));

        public PSFBeadAverageControl()
        {
            InitializeComponent();
            SetBinding(ImageProperty, "Image");
        }
        static void ImageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as PSFBeadAverageControl;
            control.OnImageChanged(e.NewValue);
        }

        private void Context_Click(object sender, RoutedEventArgs e)
        {
            // Only the first context menu item is handled. A checkable MenuItem toggles IsChecked
            // before raising Click, so a checked item here means pixel picking was just turned on.
            if (sender == image2dViewControl2.ContextMenu.Items[0])
            {
                var image2DViewModel = image2dViewControl2.Viewer as Image2dViewModel;
                if (image2DViewModel != null)
                {
                    if ((image2dViewControl2.ContextMenu.Items[0] as MenuItem).IsChecked)
                    {
                        image2DViewModel.SetModePickPixelValues();
                    }
                    else
                    {
                        image2DViewModel.SetModeSelect();
                    }
                }
            }
        }

        private void OnImageChanged(object p)
        {
            UpdatePreView();
        }

        private void UpdatePreView()
        {
            var viewModel = this.image2dViewControl2.Viewer as Image2dViewModel;
            if (viewModel != null)
            {
                viewModel.Activate();
                viewModel.IsRulerVisible = false;
                viewModel.FitToView();
            }
        }
        /// <summary>
        /// Accepts a DataContext that is either the view model itself or an ObjectDataProvider
        /// wrapping it, and returns null for anything else.
        /// </summary>
        PSFBeadAverageViewModel GetViewModel()
        {
            if (DataContext is System.Windows.Data.ObjectDataProvider)
            {
                System.Windows.Data.ObjectDataProvider dataProvider = DataContext as System.Windows.Data.ObjectDataProvider;
                return dataProvider.ObjectInstance as PSFBeadAverageViewModel;
            }
            if (DataContext is PSFBeadAverageViewModel)
            {
               return DataContext as PSFBeadAverageViewModel;
            }
            return null;
        }
    }
}
