using System.Windows;
using CyriTix.ViewModels;

namespace CyriTix.Controls
{
    public partial class Image2dViewControl
    {
        /// <summary>
        /// The image document shown (bound in XAML, e.g. by FunctionDemoControl).
        /// </summary>
        public static readonly DependencyProperty ImageProperty = DependencyProperty.Register(
            "Image",
            typeof(ImageDocument),
            typeof(Image2dViewControl),
            new PropertyMetadata(null, OnImageChanged));

        /// <summary>
        /// Gets or sets the image document shown. It becomes the Data of the view's image view
        /// model; a view without one gets a new <see cref="Image2dViewModel"/>.
        /// </summary>
        public ImageDocument Image
        {
            get
            {
                return (ImageDocument)this.GetValue(ImageProperty);
            }

            set
            {
                this.SetValue(ImageProperty, value);
            }
        }

        private static void OnImageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Image2dViewControl control = (Image2dViewControl)d;
            Image2dViewModel viewer = control.Viewer as Image2dViewModel;
            if (viewer != null)
            {
                viewer.Data = e.NewValue;
                return;
            }

            // The data is set before the viewer, so OnViewerChanged already sees the image.
            viewer = new Image2dViewModel();
            viewer.Data = e.NewValue;
            control.Viewer = viewer;
        }
    }
}
