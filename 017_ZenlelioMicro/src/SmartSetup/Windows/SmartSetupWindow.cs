/*
 * Runs the main smart-setup window, whose constructor does not set the data context, so each
 * handler reads it with as and allows for null. Closing is refused while the view model reports a
 * running calculation, and once the window has closed the view model is uninitialized. A colour
 * cell's button opens a single shared colour chooser popup beside it and binds the popup's colour
 * two-way to that row's PseudoColor.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Shapes;
using System.Windows.Controls.Primitives;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.SmartSetup.ViewModels;
using Zenlelio.Micro.Acquisition.ViewModels;

namespace Zenlelio.Micro.SmartSetup.Windows
{
    /// <summary>
    /// Interaction logic for SmartSetupWindow.xaml
    /// </summary>
    [Window("SmartSetup", true)]
    public partial class SmartSetupWindow : Window
    {
        #region Private data

        /// <summary>
        /// This matches the name given in the Window attribute on this class.
        /// </summary>
        public const string WindowName = "SmartSetup";
        /// <summary>
        /// It is static, so all instances of this window share one popup, which is created on the
        /// first colour click.
        /// </summary>
        private static ColorChooserPopup colorChooserPopup;

        #endregion

        #region Construction

        public SmartSetupWindow() :
            base()
        {
            InitializeComponent();
        }

        #endregion

        #region Overridden methods

        protected override void OnClosing(CancelEventArgs e)
        {
            SmartSetupViewModel viewModel = this.DataContext as SmartSetupViewModel;
            if (viewModel != null
                && viewModel.IsCalculationRunning == true)
            {
                // Cancelling keeps the window open, and returning early also skips base.OnClosing
                // for this attempt.
                e.Cancel = true;
                return;
            }

            base.OnClosing(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            SmartSetupViewModel viewModel = this.DataContext as SmartSetupViewModel;
            if (viewModel != null)
            {
                // This is reached only after OnClosing let the close go ahead, which it does only
                // when no calculation was running.
                viewModel.Uninitialize();
            }

            base.OnClosed(e);
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
        }

        #endregion

        #region Event handlers

        private void ColorButton_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button == null)
            {
                return;
            }

            // A cell's button takes its row item as DataContext, and clicks on rows that are not
            // ContrastObjectViewModel are ignored.
            Zenlelio.Micro.Acquisition.ViewModels.ContrastObjectViewModel viewModel = button.DataContext as Zenlelio.Micro.Acquisition.ViewModels.ContrastObjectViewModel;
            if (viewModel == null)
            {
                return;
            }

            if (colorChooserPopup == null)
            {
                colorChooserPopup = new ColorChooserPopup();
                colorChooserPopup.Placement = PlacementMode.Right;
                colorChooserPopup.Uid = "SmartSetup_ColorChooser_PopupUid";
            }
            // The popup is re-targeted on every click, so it appears to the right of whichever
            // button was pressed last.
            colorChooserPopup.PlacementTarget = button;

            /*
             * Bind color of color chooser to color of viewModel
             */
            Binding colorBinding = new Binding();
            // SetBinding replaces the previous row's binding on ColorProperty, so the chooser
            // edits only the row just clicked, and TwoWay writes each chosen colour back into
            // PseudoColor.
            colorBinding.Source = viewModel;
            colorBinding.Path = new PropertyPath("PseudoColor");
            colorBinding.Mode = BindingMode.TwoWay;
            colorChooserPopup.SetBinding(ColorChooserPopup.ColorProperty, colorBinding);

            // The popup opens only after the binding is in place, so it shows the current row's
            // colour.
            colorChooserPopup.IsOpen = true;
            
        }

        #endregion
    }
}
