/*
 * Handles the dimensions panel of an image view: it steps through Z and T images from the
 * keyboard, reuses the experiment stored in the image, and turns off acquisition following when
 * the dimension index changes. Every handler reads an ImageViewModel from the DataContext and does
 * nothing when the context is null or some other type. The reuse path runs from the view model to
 * its ImageDocument, then to the stored Experiment element, and last to the acquisition service
 * looked up through ApplicationServiceProvider.
 */
namespace CyriTix.Controls
{
    using Zenlelio.Micro;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using Zenlelio.Micro.Controls;
    using Zenlelio.Micro.CoreControls;
    using Zenlelio.Micro.Diagnostics;

    using Diag = System.Diagnostics;

    /// <summary>
    /// Interaction logic for ImageGeneralDimensionsOptionsControl.xaml
    /// </summary>
    public partial class ImageGeneralDimensionsOptionsControl : ExtendedUserControl
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of ImageGeneralDimensionsOptionsControl
        /// </summary>
        public ImageGeneralDimensionsOptionsControl()
        {
            // The command is created before InitializeComponent so that it already exists when the
            // XAML bindings are set up. The command parameter is ignored.
            this.ReuseCommand = new RelayCommand(delegate(object command) { this.ReuseExecuted(); });

            this.InitializeComponent();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the reuse command
        /// </summary>
        public RelayCommand ReuseCommand { get; private set; }

        #endregion
        #region Private Methods
        /// <summary>
        /// Steps through the Z and T images when an arrow key is pressed together with Ctrl
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">Key event args</param>
        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            var imageModel = this.DataContext as ViewModels.ImageViewModel;
            if (imageModel == null)
            {
                return;
            }

            // Nothing happens unless either Ctrl key is held, so plain arrow keys still reach the
            // focused control. The event is never marked handled, so it keeps routing after a
            // step.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                // Down and Up step backwards and forwards through Z, Left and Right through T, and
                // any other key is ignored.
                switch (e.Key)
                {
                    case Key.Down:
                        imageModel.SetPreviousZImage();
                        break;
                    case Key.Up:
                        imageModel.SetNextZImage();
                        break;
                    case Key.Left:
                        imageModel.SetPreviousTImage();
                        break;
                    case Key.Right:
                        imageModel.SetNextTImage();
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Executes the reuse command for the experiment stored in the current image document
        /// </summary>
        private void ReuseExecuted()
        {
            var imageModel = this.DataContext as ViewModels.ImageViewModel;
            if (imageModel == null)
            {
                return;
            }

            // Reuse needs the view model's data to be an ImageDocument. Other data is ignored and
            // no message is shown.
            var imageData = imageModel.Data as ImageDocument;
            if (imageData == null)
            {
                return;
            }

            // Images whose metadata names AimApplication as the recording application are refused
            // with a message box titled like the main window, before the metadata storage is read.
            if (imageData.Metadata.Information.Application.Name == "AimApplication")
            {
                ExtendedMessageBox.Show(Localizer.Instance.GetGroupedString("ImageGeneralDimensionsOptionsControl", "ReuseAimApplicationWarning", "Confocal experiments cannot be reused currently"), System.Windows.Application.Current.MainWindow.Title);
                return;
            }

            // A missing Experiment element is reported as a warning in the local event log, not in
            // a dialog.
            var experimentStorage = imageData.Metadata.Storage.GetElement("Experiment");
            {
                if (experimentStorage == null)
                {
                    LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Warning, Localizer.Instance.GetGroupedString("ImageGeneralDimensionsOptionsControl", "ReuseNoExperimentInformation", "This image document does not contain any experiment information. A reuse is not possible.")));
                    return;
                }
            }

            // If no acquisition service is registered, the reuse does nothing and no message is
            // shown.
            Zenlelio.Micro.Interfaces.IAcquisitionService acquisitionService = ApplicationServiceProvider.Instance.GetService<Zenlelio.Micro.Interfaces.IAcquisitionService>();
            if (acquisitionService != null)
            {
                acquisitionService.ReuseExperiment(experimentStorage);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Stops following the acquisition when the current dimension index changes
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">Routed event args</param>
        private void OnCurrentDimensionIndexChanged(object sender, RoutedEventArgs e)
        {
            // Any change of the current dimension index clears FollowAcquisition on the view
            // model. A DataContext that is not an ImageViewModel is ignored.
            ViewModels.ImageViewModel modeliewModel = this.DataContext as ViewModels.ImageViewModel;
            if (modeliewModel != null)
            {
                modeliewModel.FollowAcquisition = false;
            }
        }

        #endregion
    }
}
