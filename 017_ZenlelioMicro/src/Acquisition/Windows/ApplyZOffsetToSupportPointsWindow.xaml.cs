/*
 * Modal choice between applying a focus offset to all support points or only to the selected ones.
 * Each apply command sets DialogResult and ApplyZOffsetMode before closing, and Cancel sets only
 * DialogResult, so a caller checks for a true result before reading the mode.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition.Windows
{
    /// <summary>
    /// Interaction logic for ApplyZOffsetToSupportPointsWindow.xaml
    /// </summary>
    [Window("ApplyZOffsetToSupportPoints", true)]
    public partial class ApplyZOffsetToSupportPointsWindow : Window
    {
        #region members

        private System.Windows.Input.ICommand cancelCommand;
        private System.Windows.Input.ICommand applyToAllCommand;
        private System.Windows.Input.ICommand applyToAllSelectedCommand;

        #endregion


        #region public methods

        public ApplyZOffsetToSupportPointsWindow()
        {
            InitializeComponent();

            // The mode starts as ApplyToAllPoints and Cancel never changes it, so its value after
            // a cancel is not a choice made by the user.
            this.ApplyZOffsetMode = VerifySupportPointsViewModel.ApplyZOffsetMode.ApplyToAllPoints;
        }

        #endregion


        #region public properties

        public VerifySupportPointsViewModel.ApplyZOffsetMode ApplyZOffsetMode { get; set; }

        public System.Windows.Input.ICommand CancelCommand
        {
            get
            {
                // Each command is created on first access and then cached, so every binding gets
                // the same instance.
                if (this.cancelCommand == null)
                {
                    this.cancelCommand = new RelayCommand((o) => this.Cancel());
                }

                return this.cancelCommand;
            }
        }

        public System.Windows.Input.ICommand ApplyToAllCommand
        {
            get
            {
                if (this.applyToAllCommand == null)
                {
                    this.applyToAllCommand = new RelayCommand((o) => this.ApplyToAll());
                }

                return this.applyToAllCommand;
            }
        }

        public System.Windows.Input.ICommand ApplyToAllSelectedCommand
        {
            get
            {
                if (this.applyToAllSelectedCommand == null)
                {
                    this.applyToAllSelectedCommand = new RelayCommand((o) => this.ApplyToAllSelected());
                }

                return this.applyToAllSelectedCommand;
            }
        }

        #endregion


        #region private methods

        private void Cancel()
        {
            // WPF allows setting DialogResult only on a window opened with ShowDialog and throws
            // InvalidOperationException otherwise; false here makes ShowDialog return false.
            this.DialogResult = false;
            this.Close();
        }

        private void ApplyToAll()
        {
            this.DialogResult = true;
            // The mode is a plain property, so it can still be read after the window has closed.
            this.ApplyZOffsetMode = VerifySupportPointsViewModel.ApplyZOffsetMode.ApplyToAllPoints;
            this.Close();
        }

        private void ApplyToAllSelected()
        {
            this.DialogResult = true;
            this.ApplyZOffsetMode = VerifySupportPointsViewModel.ApplyZOffsetMode.ApplyToSelectedPoints;
            this.Close();
        }

        #endregion
    }
}
