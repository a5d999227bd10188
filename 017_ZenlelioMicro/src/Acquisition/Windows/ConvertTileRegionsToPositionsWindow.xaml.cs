/*
 * Confirmation dialog for converting tile regions. It reports only confirm or cancel through
 * DialogResult, while ConvertTileRegionsPositionsViewModel, set as its DataContext, holds the mode
 * and performs the conversion.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition.Windows
{
    /// <summary>
    /// Interaction logic for ConvertTileRegionsToPositionsWindow.xaml
    /// </summary>
    [Window("ConvertTileRegionsToPositions", true)]
    public partial class ConvertTileRegionsToPositionsWindow : Window
    {
        private System.Windows.Input.ICommand cancelCommand;
        private System.Windows.Input.ICommand convertTileRegionsCommand;

        public ConvertTileRegionsToPositionsWindow()
        {
            InitializeComponent();
        }

        public System.Windows.Input.ICommand CancelCommand
        {
            get
            {
                // Created on first access and cached, like the convert command below.
                if (this.cancelCommand == null)
                {
                    this.cancelCommand = new RelayCommand((o) => this.Cancel());
                }

                return this.cancelCommand;
            }
        }

        public System.Windows.Input.ICommand ConvertTileRegionsCommand
        {
            get
            {
                if (this.convertTileRegionsCommand == null)
                {
                    this.convertTileRegionsCommand = new RelayCommand((o) => this.ConvertTileRegions());
                }

                return this.convertTileRegionsCommand;
            }
        }

        private void Cancel()
        {
            // False makes ShowDialog return false, and the view model then converts nothing.
            this.DialogResult = false;
            this.Close();
        }

        private void ConvertTileRegions()
        {
            // True is the only result that makes ConvertSelectedTileRegionsToPositions convert
            // anything.
            this.DialogResult = true;
            this.Close();
        }
    }
}
