/*
 * User control that starts a quick calibration when it enters the visual tree and cancels it when
 * it leaves. It expects its DataContext to be an ObjectDataProvider whose Data is a
 * VivaTomeQuickCalibrationViewModel. With any other data context, both steps do nothing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;

namespace Zenlelio.Micro.Acquisition.Windows
{
    using Zenlelio.Micro.Acquisition.ViewModels;

    /// <summary>
    /// Interaction logic for VivaTomeQuickCalibration.xaml
    /// </summary>
    public partial class VivaTomeQuickCalibration : System.Windows.Controls.UserControl
    {
        #region Constructors and Destructors

        /// <summary>
        /// Class constructor
        /// </summary>
        public VivaTomeQuickCalibration()
        {
            InitializeComponent();

            // The view model is the named data context of the quick calibration (its provider).
            this.DataContext = ObjectNamespaceDictionary.Instance["VivaTomeQuickCalibrationViewModel"];

            // WPF can raise Loaded and Unloaded again each time the control is removed from a tree
            // and added back, so Run may be called more than once over the control's life.
            this.Loaded += OnLoaded;
            this.Unloaded += OnUnloaded;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Cancel the asynchronous process
        /// </summary>
        public void CancelAsync()
        {
            // The view model is reached the same way as in OnLoaded, through the provider's Data.
            ObjectDataProvider dataProvider = this.DataContext as ObjectDataProvider;
            if (dataProvider != null)
            {
                VivaTomeQuickCalibrationViewModel viewModel = dataProvider.Data as VivaTomeQuickCalibrationViewModel;
                if (viewModel != null)
                {
                    viewModel.CancelCalibration();
                }
            }
        }

        #endregion

        #region Event handling

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            ObjectDataProvider dataProvider = this.DataContext as ObjectDataProvider;
            if (dataProvider != null)
            {
                VivaTomeQuickCalibrationViewModel viewModel = dataProvider.Data as VivaTomeQuickCalibrationViewModel;
                if (viewModel != null)
                {
                    viewModel.Run();
                }
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Leaving the tree requests cancellation whether or not the run has already ended.
            this.CancelAsync();
        }

        #endregion

    }
}
