/*
 * Shows an image document on a zooming canvas declared in the XAML, with a private
 * GenericImageDocument2dViewModel as its DataContext. Four dependency properties, for the
 * document, display setting, view aspect and zoom, each pass a changed value to the view model
 * through a static callback and an instance helper. Viewport, layer, acquisition-following and
 * accessor bounds settings are not exposed, and nothing here sets them on the view model.
 */
using System.Windows;
using CyriTix;
using CyriTix.View;
using Zenlelio.Micro.ViewModels;

#pragma warning disable 1591

namespace CyriTix.Controls
{
    public partial class ImageDocument2dViewControl
        : System.Windows.Controls.UserControl
    {
        #region dependency properties
        public static readonly DependencyProperty ImageDocumentProperty
            = DependencyProperty.Register(nameof(ImageDocument), typeof(ImageDocument), typeof(ImageDocument2dViewControl), new PropertyMetadata(null, ImageDocumentChanged));

        public static readonly DependencyProperty DisplaySettingProperty
            = DependencyProperty.Register(nameof(DisplaySetting), typeof(DisplaySetting), typeof(ImageDocument2dViewControl), new PropertyMetadata(null, DisplaySettingChanged));

        public static readonly DependencyProperty ViewAspectProperty
            = DependencyProperty.Register(nameof(ViewAspect), typeof(DimensionViewAspect), typeof(ImageDocument2dViewControl), new PropertyMetadata(null, ViewAspectChanged));

        /// <summary>
        /// Zoom defaults to 1.0, but the callback fires only on a change, so this default is never
        /// sent to the view model.
        /// </summary>
        public static readonly DependencyProperty ZoomProperty
            = DependencyProperty.Register(nameof(Zoom), typeof(double), typeof(ImageDocument2dViewControl), new PropertyMetadata(1.0, ZoomChanged));
        #endregion
        private GenericImageDocument2dViewModel viewModel = new GenericImageDocument2dViewModel();
        public ImageDocument2dViewControl()
        {
            // Runs before InitializeComponent; a non-null aspect from the view model fires the
            // callback, which assigns the same object back.
            ViewAspect = viewModel.ViewAspect;            
            InitializeComponent();
            // canvas is created by InitializeComponent, so this must follow it.
            canvas.DataContext = viewModel;
        }
        #region dependency property accessors
        public ImageDocument ImageDocument
        {
            get { return (ImageDocument)GetValue(ImageDocumentProperty); }
            set { SetValue(ImageDocumentProperty, value); }
        }
        public double Zoom
        {
            get { return (double)GetValue(ZoomProperty); }
            set { SetValue(ZoomProperty, value); }
        }
        public DisplaySetting DisplaySetting
        {
            get { return (DisplaySetting)GetValue(DisplaySettingProperty); }
            set { SetValue(DisplaySettingProperty, value); }
        }
        public DimensionViewAspect ViewAspect
        {
            get { return (DimensionViewAspect)GetValue(ViewAspectProperty); }
            set { SetValue(ViewAspectProperty, value); }
        }
        #endregion
        #region callback methods
        /// <summary>
        /// Each callback casts the sender to this control, which holds because the properties are
        /// registered with it as owner, and the helper re-reads the new value through the getter.
        /// </summary>
        private static void ImageDocumentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ImageDocument2dViewControl)d).ImageDocumentChanged();
        }
        private static void DisplaySettingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ImageDocument2dViewControl)d).DisplaySettingChanged();
        }
        private static void ViewAspectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ImageDocument2dViewControl)d).ViewAspectChanged();
        }
        private static void ZoomChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ImageDocument2dViewControl)d).ZoomChanged();
        }
        #endregion
        #region helper methods
        /// <summary>
        /// Only the control writes to the view model, and changes made inside the view model are
        /// not reflected back into these properties.
        /// </summary>
        private void ImageDocumentChanged()
        {
            viewModel.ImageDocument = ImageDocument;
        }
        private void ViewAspectChanged()
        {
            viewModel.ViewAspect = ViewAspect;
        }
        private void DisplaySettingChanged()
        {
            viewModel.DisplaySetting = DisplaySetting;
        }
        private void ZoomChanged()
        {
            viewModel.Zoom = Zoom;
        }
        #endregion
    }
}
