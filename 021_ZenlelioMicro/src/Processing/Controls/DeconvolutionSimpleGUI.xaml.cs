/*
 * Keeps the two method toggle buttons consistent: whenever nearestNeighbor is disabled while still
 * selected and regularizedInverse is enabled, the selection moves to regularizedInverse.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Processing.Controls
{
    /// <summary>
    /// Interaction logic for DeconvolutionSimpleGUI.xaml
    /// </summary>
    public partial class DeconvolutionSimpleGUI
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance
        /// </summary>
        public DeconvolutionSimpleGUI()
        {
            InitializeComponent();

            // These three events cover the nearest-neighbor button changing its enabled state,
            // being checked, and the alternative being unchecked; the call below handles a button
            // that starts out disabled.
            this.nearestNeighbor.IsEnabledChanged += (param0, param1) => { UpdateButtons(); };
            this.nearestNeighbor.Checked          += (param0, param1) => { UpdateButtons(); };
            this.regularizedInverse.Unchecked     += (param0, param1) => { UpdateButtons(); };

            if (!this.nearestNeighbor.IsEnabled)
            {
                UpdateButtons();
            }
        }

        #endregion

        #region private helper methods

        /// <summary>
        /// Sets IsChecked of the toggle buttons s.t. <see cref="nearestNeighbor"/> button is only checked if it's enabled
        /// </summary>
        private void UpdateButtons()
        {
            Action uiAction = () =>
            {
                if (!this.nearestNeighbor.IsEnabled && this.regularizedInverse.IsEnabled &&
                    (this.nearestNeighbor.IsChecked ?? true))
                {
                    this.nearestNeighbor.IsChecked  = false;
                    this.regularizedInverse.IsChecked = true;
                }
            };
            // The check is queued on the dispatcher so it runs after the current event has
            // finished. A null IsChecked counts as checked, so an indeterminate button is also
            // moved.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, uiAction);
        }

        #endregion

    }
}
