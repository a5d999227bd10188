/*
 * Dialog hosting FeatureSubsetControl above OK and Cancel buttons. Each button stores its outcome
 * in DialogResult and then hides the window, and the caller reads that result.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Analyzing.Controls;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing.Controls
{
    [Window("FeatureSubset", true)]
    public sealed partial class FeatureSubsetWindow : Window
    {
        #region constructor

        public FeatureSubsetWindow()
        {
            this.InitializeComponent();
        }


        #endregion constructor

        #region UI eventhandling

        /// <summary>
        /// OnOkButtonClick
        /// </summary>
        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            // DialogResult can only be set on a window opened with ShowDialog; if the window was
            // opened with Show, this line throws InvalidOperationException.
            this.DialogResult = true;
            Hide();
        }

        /// <summary>
        /// OnCancelButtonClick
        /// </summary>
        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            Hide();
        }

        #endregion UI eventhandling
    }
}
