/*
 * Presents an image document in a user control whose dependency properties are passed, one at a
 * time, to a private GenericImageDocument2dViewModel, the DataContext of the canvas declared in
 * the XAML. Each property's static change callback casts the sender back to this control and calls
 * an instance helper. The helper reads the new value through the getter and assigns it to the view
 * model. Data flows one way: nothing copies view model changes back into these properties, and
 * Activate and Deactivate go straight through.
 */
using System.Windows;
using CyriTix;
using CyriTix.View;
using Zenlelio.Micro.ViewModels;

#pragma warning disable 1591

namespace CyriTix.Controls
{
    public partial class GenericImageDocument2dViewControl
        : System.Windows.Controls.UserControl
    {
        #region dependency properties
        /// <summary>
        /// Callbacks run only when a value actually changes, so the registered defaults (null,
        /// default(Rect), Zoom 1.0, ShowLayers true, FollowAcquisition false) are never pushed. The
        /// view model keeps its own initial values until a property is set to something different.
        /// </summary>
        public static readonly DependencyProperty ImageDocumentProperty
            = DependencyProperty.Register(nameof(ImageDocument), typeof(ImageDocument), typeof(GenericImageDocument2dViewControl), new PropertyMetadata(null, ImageDocumentChanged));

        public static readonly DependencyProperty DisplaySettingProperty
            = DependencyProperty.Register(nameof(DisplaySetting), typeof(DisplaySetting), typeof(GenericImageDocument2dViewControl), new PropertyMetadata(null, DisplaySettingChanged));

        public static readonly DependencyProperty ViewAspectProperty
            = DependencyProperty.Register(nameof(ViewAspect), typeof(DimensionViewAspect), typeof(GenericImageDocument2dViewControl), new PropertyMetadata(null, ViewAspectChanged));

        public static readonly DependencyProperty ViewportProperty
            = DependencyProperty.Register(nameof(Viewport), typeof(Rect), typeof(GenericImageDocument2dViewControl), new PropertyMetadata(default(Rect), ViewportChanged));

        public static readonly DependencyProperty ZoomProperty
            = DependencyProperty.Register(nameof(Zoom), typeof(double), typeof(GenericImageDocument2dViewControl), new PropertyMetadata(1.0, ZoomChanged));

        public static readonly DependencyProperty ShowLayersProperty
            = DependencyProperty.Register(nameof(ShowLayers), typeof(bool), typeof(GenericImageDocument2dViewControl), new PropertyMetadata(true, ShowLayersChanged));

        public static readonly DependencyProperty FollowAcquisitionProperty
            = DependencyProperty.Register(nameof(FollowAcquisition), typeof(bool), typeof(GenericImageDocument2dViewControl), new PropertyMetadata(false, FollowAcquisitionChanged));

        public static readonly DependencyProperty ImageAccessorBoundsProperty
            = DependencyProperty.Register(nameof(ImageAccessorBounds), typeof(SubsetBounds), typeof(GenericImageDocument2dViewControl), new PropertyMetadata(null, ImageAccessorBoundsChanged));

        #endregion
        /// <summary>
        /// Created with the control and never replaced, so the canvas keeps one DataContext for the
        /// control's lifetime.
        /// </summary>
        private GenericImageDocument2dViewModel viewModel = new GenericImageDocument2dViewModel();

        public GenericImageDocument2dViewControl()
        {
            // This runs before InitializeComponent and copies the view model's own aspect into the
            // property. If that aspect is not null, the change callback fires and assigns the same
            // object back, so the two start in step.
            ViewAspect = viewModel.ViewAspect;            
            InitializeComponent();
            // canvas exists only after InitializeComponent, so the DataContext has to be set after
            // it.
            canvas.DataContext = viewModel;
        }
        #region dependency property accessors
        /// <summary>
        /// Bindings and XAML call SetValue directly and bypass these wrappers, so any extra logic
        /// belongs in the change callbacks, not in the setters.
        /// </summary>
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
        public Rect Viewport
        {
            get { return (Rect)GetValue(ViewportProperty); }
            set { SetValue(ViewportProperty, value); }
        }
        public bool ShowLayers
        {
            get { return (bool)GetValue(ShowLayersProperty); }
            set { SetValue(ShowLayersProperty, value); }
        }
        public bool FollowAcquisition
        {
            get { return (bool)GetValue(FollowAcquisitionProperty); }
            set { SetValue(FollowAcquisitionProperty, value); }
        }
        public SubsetBounds ImageAccessorBounds
        {
            get { return (SubsetBounds)GetValue(ImageAccessorBoundsProperty); }
            set { SetValue(ImageAccessorBoundsProperty, value); }
        }
        #endregion
        #region methods
        public void Activate()
        {
            if (viewModel != null)
                viewModel.Activate();
        }
        public void Deactivate()
        {
            if (viewModel != null)
                viewModel.Deactivate();
        }

        #endregion
        #region callback methods
        /// <summary>
        /// The callbacks ignore the event args, because the helpers re-read the property, which
        /// already returns the new value at that point. The cast holds because every property is
        /// registered with this control as its owner.
        /// </summary>
        private static void ImageDocumentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GenericImageDocument2dViewControl)d).ImageDocumentChanged();
        }
        private static void DisplaySettingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GenericImageDocument2dViewControl)d).DisplaySettingChanged();
        }
        private static void ViewAspectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GenericImageDocument2dViewControl)d).ViewAspectChanged();
        }
        private static void ViewportChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GenericImageDocument2dViewControl)d).ViewportChanged();
        }
        private static void ZoomChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GenericImageDocument2dViewControl)d).ZoomChanged();
        }
        private static void ShowLayersChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GenericImageDocument2dViewControl)d).ShowLayersChanged();
        }
        private static void FollowAcquisitionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GenericImageDocument2dViewControl)d).FollowAcquisitionChanged();
        }
        private static void ImageAccessorBoundsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GenericImageDocument2dViewControl)d).ImageAccessorBoundsChanged();
        }
        #endregion
        #region helper methods
        private void ImageDocumentChanged()
        {              
            viewModel.ImageDocument = ImageDocument;
        }
        private void ViewAspectChanged()
        {
            viewModel.ViewAspect = ViewAspect;
        }
        private void ViewportChanged()
        {
            // Rect is a struct, so the view model gets a copy, and changing that copy does not
            // touch this property.
            viewModel.Viewport = Viewport;
        }
        private void DisplaySettingChanged()
        {
            viewModel.DisplaySetting = DisplaySetting;
        }
        private void ZoomChanged()
        {
            viewModel.Zoom = Zoom;
        }
        private void ShowLayersChanged()
        {
            viewModel.ShowLayers = ShowLayers;
        }
        private void FollowAcquisitionChanged()
        {
            // Both flags are passed on as they are; what they change on the canvas is decided by
            // the view model.
            viewModel.FollowAcquisition = FollowAcquisition;
        }
        private void ImageAccessorBoundsChanged()
        {
            // SubsetBounds is passed by reference, so the view model sees later changes made
            // inside the same object, but such changes raise no callback here.
            viewModel.ImageAccessorBounds = ImageAccessorBounds;
        }
        #endregion


    }
}
