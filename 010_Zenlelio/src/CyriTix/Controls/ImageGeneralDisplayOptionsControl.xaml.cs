/*
 * Display options panel that owns a HistogramViewModel and keeps its Viewer pointed at the
 * ImageViewModel in the DataContext. The histogram model is exposed as a dependency property so
 * the XAML can bind to it. It is created once in the constructor, and its Viewer is updated each
 * time the DataContext changes.
 */
namespace CyriTix.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    using Zenlelio.Micro.CoreControls;
    using Zenlelio.Micro.Controls;
    using CyriTix.ViewModels;

    using Zenlelio.Micro.Diagnostics;

    using Diag = System.Diagnostics;

    /// <summary>
    /// Interaction logic for ImageGeneralDisplayOptionsControl.xaml
    /// </summary>
    public partial class ImageGeneralDisplayOptionsControl : ExtendedUserControl
    {
        #region Fields

        /// <summary>
        /// Dependency Property Identifier
        /// </summary>
        public static readonly DependencyProperty HistogramViewModelProperty = DependencyProperty.Register("HistogramViewModel", typeof(HistogramViewModel), typeof(ImageGeneralDisplayOptionsControl), new UIPropertyMetadata(null));


        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of ImageGeneralDisplayOptionsControl
        /// </summary>
        public ImageGeneralDisplayOptionsControl()
        {
            this.InitializeComponent();

            // The subscription stays in place for the life of the control, so every later
            // DataContext change reaches the histogram model.
            this.DataContextChanged += this.ImageGeneralDisplayOptionsControl_DataContextChanged;

            // The handler dereferences HistogramViewModel, so it must stay non-null. If it is
            // replaced through the setter, the new model has no Viewer until the DataContext
            // changes again.
            this.HistogramViewModel = new HistogramViewModel();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the HistogramViewModel
        /// </summary>
        public HistogramViewModel HistogramViewModel
        {
            get { return (HistogramViewModel)this.GetValue(HistogramViewModelProperty); }
            set { this.SetValue(HistogramViewModelProperty, value); }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Occurrs when data context changes
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">Data contxt event args</param>
        private void ImageGeneralDisplayOptionsControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A DataContext that is null or not an ImageViewModel sets Viewer to null, which
            // detaches the histogram from the previous image.
            var imageModel = this.DataContext as ViewModels.ImageViewModel;
            this.HistogramViewModel.Viewer = imageModel;
        }

        #endregion
    }
}
