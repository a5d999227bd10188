/*
 * Code-behind for the ImageJ options control; the public constructor gives every instance its own
 * ImageJOptionViewModel, whose values come from shared static settings.
 */
namespace Zenlelio.Micro.Extensions.ImageJ
{
    /// <summary>
    /// Interaction logic for ImageJOptionControl.xaml
    /// </summary>
    public partial class ImageJOptionControl
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageJOptionControl"/> class.
        /// </summary>
        /// <param name="viewModel">The view model.</param>
        private ImageJOptionControl(ImageJOptionViewModel viewModel)
        {
            // DataContext is set before InitializeComponent so the XAML bindings resolve against
            // the view model from the start.
            this.DataContext = viewModel;

            this.InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageJOptionControl"/> class.
        /// </summary>
        public ImageJOptionControl()
            : this(new ImageJOptionViewModel())
        {
        }
        #endregion
    }
}
