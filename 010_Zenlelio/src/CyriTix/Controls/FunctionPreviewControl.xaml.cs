/*
 * Hosts a PreviewWindow in a canvas and exposes it through a read-only property. The instance is
 * the one named previewWindow in the XAML, created by InitializeComponent.
 */
namespace CyriTix.Controls
{
    using System.Windows.Controls;

    using Zenlelio.Micro.CoreControls;

    /// <summary>
    ///   Interaction logic for FunctionPreviewControl.xaml
    /// </summary>
    public partial class FunctionPreviewControl
    {
        #region Constructors and Destructors

        /// <summary>
        ///   Initializes a new instance of the <see cref = "FunctionPreviewControl" /> class.
        /// </summary>
        public FunctionPreviewControl()
        {
            InitializeComponent();
        }

        #endregion Constructors and Destructors

        #region Public Properties

        /// <summary>
        /// Gets the preview window.
        /// </summary>
        /// <value>The preview window.</value>
        public PreviewWindow PreviewWindow
        {
            get
            {
                // Callers get the XAML-created instance itself, so changes they make appear in
                // this canvas.
                return this.previewWindow;
            }
        }

        #endregion Public Properties
    }
}
