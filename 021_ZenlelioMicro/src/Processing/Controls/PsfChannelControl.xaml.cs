/*
 * Drives the per-channel PSF panel. Expanding its view generates the PSF and, on the first
 * successful expansion, activates the 2D viewer. Context menu items on the viewer take a snapshot
 * or switch between pixel picking and selection, and a button attaches the PSF to the input. All
 * actions go through the channel's PsfChannelDataContext, found directly in the DataContext or
 * inside an ObjectDataProvider, and are skipped when none is found.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.CoreControls;
using CyriTix;
using CyriTix.Controls;
using CyriTix.ViewModels;
using Zenlelio.Micro.Processing.ViewModels;

namespace Zenlelio.Micro.Processing.Controls
{
    /// <summary>
    /// Implements the elements and handlers for the PSF control
    /// </summary>
    public partial class PsfChannelControl
    {
        /// <summary>
        /// Set once the viewer has been activated, so later expansions regenerate the PSF without
        /// resetting the view; it is never cleared.
        /// </summary>
        private bool viewInvoked;

        #region Construction

        /// <summary>
        /// Initializes a new instance
        /// </summary>
        public PsfChannelControl()
        {
            // init xaml
            this.InitializeComponent();
        }

        #endregion

        #region Handlers for visualizing psf

        /// <summary>
        /// Event handler for the Override.Click event.
        /// </summary>
        /// <param name="sender">Object that fired the event.</param>
        /// <param name="e">Event arguments.</param>
        private void Override_Click(object sender, RoutedEventArgs e)
        {
            // handle the expander click
            if (sender == this.psfView)
            {
                // One handler serves the expander and two context menu items, which are told apart
                // by comparing the sender.
                var context = GetPsfChannelContext();
                if (context != null)
                {
                    // generate psf and set layout
                    context.GeneratePsf();

                    // check if the psf view already was invoked
                    if (!this.viewInvoked)
                    {
                        // if the expander is clicked, we want to present the entire psf in 3D at first invocation.
                        UpdatePsfView();
                    }
                }
            }

            // handle context menu selections
            if (sender == this.image2dViewControl1.ContextMenu.Items[0])
            {
                // The first menu item takes a snapshot of the current PSF.
                var context = GetPsfChannelContext();
                if (context != null)
                {
                    context.CreatePsfSnapshot();
                }
            }
            if (sender == this.image2dViewControl1.ContextMenu.Items[1])
            {
                // The second menu item is a checkable toggle whose state is read after the click:
                // checked chooses pixel picking and unchecked returns to selection.
                var viewModel = this.image2dViewControl1.Viewer as Image2dViewModel;
                if (viewModel != null)
                {
                    if (((MenuItem)this.image2dViewControl1.ContextMenu.Items[1]).IsChecked)
                    {
                        viewModel.SetModePickPixelValues();
                    }
                    else
                    {
                        viewModel.SetModeSelect();
                    }
                }
            }
        }

        /// <summary>
        /// Update the PSF view to metadata (actually present the entire PSF), transition it to the state that might lead for further customizations
        /// </summary>
        private void UpdatePsfView()
        {
            // reset to fit
            var model = this.image2dViewControl1.Viewer as Image2dViewModel;
            if (model != null)
            {
                // The flag is set only when the viewer model exists, so a click made with no model
                // retries activation the next time.
                this.viewInvoked = true;

                model.Activate();

                model.IsRulerVisible = false;
            }
        }

        #endregion

        #region get psf channel context

        /// <summary>
        /// Returns the current psf channel context
        /// </summary>
        /// <returns>The current psf channel context</returns>
        private DeconvolutionViewModel.PsfChannelDataContext GetPsfChannelContext()
        {
            // The lookup matches the panel's view model lookup: unwrap an ObjectDataProvider or
            // take the DataContext as it is, and otherwise return null.
            if (DataContext is System.Windows.Data.ObjectDataProvider)
            {
                return (DataContext as System.Windows.Data.ObjectDataProvider).ObjectInstance as DeconvolutionViewModel.PsfChannelDataContext;
            }
            if (DataContext is DeconvolutionViewModel.PsfChannelDataContext)
            {
                return DataContext as DeconvolutionViewModel.PsfChannelDataContext;
            }
            return null;
        }

        #endregion

        #region handle external psf file handlers

        /// <summary>
        /// Event handler for the AttachPsfButton.Click event.
        /// </summary>
        /// <param name="sender">Object that fired the event.</param>
        /// <param name="e">Event arguments.</param>
        private void AttachPsfButton_Click(object sender, RoutedEventArgs e)
        {
            var context = GetPsfChannelContext();
            // Without a context the button does nothing.
            if (context != null)
            {
                context.AttachPsfToInput();
            }
        }

        #endregion

    }
}
