/*
 * Options panel for overlay drawing tools that keeps a handler attached to the Overlay of
 * whichever ImageViewModel is the data context of the mainContent grid. OnLoaded starts listening
 * for context changes and attaches to the current overlay. Each context change, and each Overlay
 * property change on the view model, moves the handler to the new overlay and detaches it from the
 * old one. The overlay field holds the overlay the handler is currently attached to.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Zenlelio.Micro.Application;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.ViewModels;
using CyriTix.ViewModels;

namespace CyriTix.Controls
{
    public partial class ImageOverlayToolsOptionsControl : ExtendedUserControl
    {
        /// <summary>
        /// Overlay currently subscribed to. OnViewPropertyChanged reads it to detach before
        /// reattaching; GetOverlay and the context handler set it.
        /// </summary>
        private LayersViewModel overlay;

        public ImageOverlayToolsOptionsControl()
        {
            this.InitializeComponent();            
        }

        private void MainContent_DataContextChanged(Object sender, DependencyPropertyChangedEventArgs e)
        {
            // A cleared context closes the window registered under CustomGraphicsWindow, but only
            // if WindowManager finds it and it is visible.
            if (e.Property.Name == "DataContext" && e.NewValue == null)
            {
                Window window = WindowManager.GetWindow("CustomGraphicsWindow");
                if (window != null && window.IsVisible)
                {
                    window.Close();
                }
            }

            ImageViewModel viewModel;
            // A new ImageViewModel gets two subscriptions: one to its own changes, so a replaced
            // Overlay is followed, and one to its current overlay.
            if (null != (viewModel = this.mainContent.DataContext as ImageViewModel))
            {
                viewModel.PropertyChanged += this.OnViewPropertyChanged;
                this.overlay = viewModel.Overlay;
                this.overlay.PropertyChanged += this.Overlay_PropertyChanged;
            }

            // unregister at overlay from old image view model
            ImageViewModel oldViewModel = e.OldValue as ImageViewModel;
            // Detaching uses the old view model's Overlay as it is now, after the new one has been
            // attached; a null old value skips this.
            if (oldViewModel != null)
            {                
                oldViewModel.PropertyChanged -= this.OnViewPropertyChanged;
                oldViewModel.Overlay.PropertyChanged -= this.Overlay_PropertyChanged;
            }
        }

        /// <summary>
        /// Only an Overlay change is handled. The handler moves from the stored overlay to the
        /// sender's new one, and the field is updated so the next swap detaches the right object.
        /// </summary>
        private void OnViewPropertyChanged(Object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Overlay", StringComparison.Ordinal))
            {                
                // unregister from old overlay
                if (null != this.overlay)
                {                    
                    this.overlay.PropertyChanged -= this.Overlay_PropertyChanged;
                }
                
                // register at new overlay
                ImageViewModel viewModel = sender as ImageViewModel;
                if (viewModel != null)
                {
                    this.overlay = viewModel.Overlay;                    
                    this.overlay.PropertyChanged += this.Overlay_PropertyChanged;
                }
            }
        }

        private void Overlay_PropertyChanged(Object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "SelectedElements":                    
                    break;
            }
        }

        private void OnLoaded(Object sender, RoutedEventArgs e)
        {
            // Added on every load and removed in OnUnloaded, so each load is paired with one
            // removal.
            this.mainContent.DataContextChanged += this.MainContent_DataContextChanged;

            // GetOverlay both stores the overlay and reports whether the context is an
            // ImageViewModel with a non-null overlay; without one, nothing is attached.
            if (!this.GetOverlay())
            {
                return;
            }

            if (this.mainContent.DataContext != null && this.mainContent.DataContext is ImageViewModel)
            {
                (mainContent.DataContext as ImageViewModel).Overlay.PropertyChanged += this.Overlay_PropertyChanged;
            }
        }

        private void OnUnloaded(Object sender, RoutedEventArgs e)
        {
            this.mainContent.DataContextChanged -= this.MainContent_DataContextChanged;
        }

        /// <summary>
        /// Returns false when the context is not an ImageViewModel or its Overlay is null; in the
        /// second case the field is still overwritten with null.
        /// </summary>
        private Boolean GetOverlay()
        {
            if (this.mainContent.DataContext == null || !(this.mainContent.DataContext is ImageViewModel))
            {
                return false;
            }

            this.overlay = (this.mainContent.DataContext as ImageViewModel).Overlay;
			if (this.overlay == null)
			{
				return false;
			}
			
            return true;
        }        
    }
}
