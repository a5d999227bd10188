/*
 * Modal dialog that hosts a RegionConditionSelectionControl and exposes that control's
 * SelectedFeatures. Its button handlers close it with a true or false DialogResult.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace Zenlelio.Micro.Analyzing.Controls
{
    using Zenlelio.Micro.Analyzing.Regions;
    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Analyzing.ViewModels;

    /// <summary>
    /// Region condition selection dialog.
    /// </summary>
    [WindowAttribute("RegionConditionSelectionWindow", true)]
    public partial class RegionConditionSelectionWindow : Window, INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(String name)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion

        public RegionConditionSelectionWindow() => this.InitializeComponent();

        #region Membership Properties

        /// <summary>
        /// Selected features.
        /// </summary>
        public SelectedFeatures SelectedFeatures { get => this.featureSelector.SelectedFeatures; set => this.featureSelector.SelectedFeatures = value; }

        #endregion
        /// <summary>
        /// On a window shown with ShowDialog, setting DialogResult closes it and makes ShowDialog
        /// return this value. The markup wires this handler to WindowButtonsControl's OK event.
        /// </summary>
        private void OnOkButtonClick(object sender, RoutedEventArgs e) => this.DialogResult = true;
        private void OnCancelButtonClick(object sender, RoutedEventArgs e) => this.DialogResult = false;
    }
}
