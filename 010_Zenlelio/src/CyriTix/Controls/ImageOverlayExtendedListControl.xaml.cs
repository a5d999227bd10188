/*
 * Hosts the overlay list inside a grid whose context menu picks the drawing layer, and keeps the
 * list's selection in step with the image's overlay. While the control is loaded, it watches the
 * grid's DataContext: an ImageViewModel there supplies the overlay, whose SelectedElements changes
 * are passed to the inner list. When the context becomes null, the custom graphics window is
 * closed. Each time the context menu opens, its layer entries are rebuilt from the current overlay
 * layers, and clicking one makes that layer active.
 */
namespace CyriTix.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using Zenlelio.Micro.Application;
    using Zenlelio.Micro.CoreControls;
    using CyriTix.ViewModels;
    using Zenlelio.Micro.Processing;
    using Zenlelio.Micro.ViewModels;

    /// <summary>
    /// Interaction logic for ImageOverlayExtendedListControl.xaml
    /// </summary>
    public partial class ImageOverlayExtendedListControl : ExtendedUserControl
    {
        /// <summary>
        /// Overlay of the current ImageViewModel, cached so its PropertyChanged handler can be
        /// removed when the view model or its Overlay property changes.
        /// </summary>
        private LayersViewModel overlay;

        /// <summary>
        /// Initializes a new instance of the ImageOverlayExtendedListControl class.
        /// </summary>
        public ImageOverlayExtendedListControl()
        {
            this.InitializeComponent();            
        }

        /// <summary>
        /// Called when [main content data context changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void MainContent_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A null new context means the image has gone away, so any visible custom graphics
            // window is closed with it.
            if (e.Property.Name == "DataContext" && e.NewValue == null)
            {
                // When the ImageViewModl is unloaded, close the custom graphics window.
                Window win = WindowManager.GetWindow("CustomGraphicsWindow");
                if (win != null && win.IsVisible)
                {
                    win.Close();
                }
            }

            // The image view model is watched as well, so a later swap of its Overlay property
            // moves the subscription to the new overlay.
            ImageViewModel imageViewModel = mainContent.DataContext as ImageViewModel;
            if (imageViewModel != null)
            {
                imageViewModel.PropertyChanged += this.OnViewPropertyChanged;
                this.overlay = imageViewModel.Overlay;
                this.overlay.PropertyChanged += this.Overlay_PropertyChanged;
            }

            // Unhooks the previous image's overlay so its selection changes no longer reach this
            // list.
            if (e.OldValue is ImageViewModel)
            {
                (e.OldValue as ImageViewModel).PropertyChanged -= this.OnViewPropertyChanged;
                (e.OldValue as ImageViewModel).Overlay.PropertyChanged -= this.Overlay_PropertyChanged;
            }
        }

        /// <summary>
        /// Called when [view property changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnViewPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a replaced Overlay matters here: the handler leaves the old overlay before
            // joining the new one, so selection changes come from one overlay at a time.
            if (e.PropertyName.Equals("Overlay", StringComparison.Ordinal))
            {
                if (this.overlay != null)
                {
                    this.overlay.PropertyChanged -= this.Overlay_PropertyChanged;
                }

                ImageViewModel imageViewModel = sender as ImageViewModel;
                if (imageViewModel != null)
                {
                    this.overlay = imageViewModel.Overlay;
                    this.overlay.PropertyChanged += this.Overlay_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Handles the PropertyChanged event of the overlay control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void Overlay_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "SelectedElements":
                    // Any other overlay property change is ignored; only selection changes are
                    // mirrored into the list.
                    this.overlayListControl.UpdateSelection();
                    break;
            }
        }

        /// <summary>
        /// Called when [loaded].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The context-change handler is attached only while the control is loaded and detached
            // in OnUnloaded, so context changes while unloaded are not seen.
            this.mainContent.DataContextChanged += this.MainContent_DataContextChanged;
            ImageViewModel imageViewModel = this.mainContent.DataContext as ImageViewModel;
            if (imageViewModel != null)
            {
                imageViewModel.PropertyChanged += this.OnViewPropertyChanged;
            }

            if (!this.GetOverlay())
            {
                return;
            }

            // GetOverlay has already shown the context is an ImageViewModel with an overlay, so
            // the overlay is hooked directly.
            if (this.mainContent.DataContext != null && this.mainContent.DataContext is ImageViewModel)
            {
                (this.mainContent.DataContext as ImageViewModel).Overlay.PropertyChanged += this.Overlay_PropertyChanged;
            }
        }

        /// <summary>
        /// Called when [unloaded].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            this.mainContent.DataContextChanged -= this.MainContent_DataContextChanged;
            if (this.overlay != null)
            {
                this.overlay.PropertyChanged -= this.Overlay_PropertyChanged;
            }

            ImageViewModel imageViewModel = this.mainContent.DataContext as ImageViewModel;
            if (imageViewModel != null)
            {
                imageViewModel.PropertyChanged -= this.OnViewPropertyChanged;
            }
        }

        /// <summary>
        /// Returns true only when the grid's DataContext is an ImageViewModel with a non-null
        /// Overlay. As a side effect it stores that Overlay in the field, even when the Overlay is
        /// null.
        /// </summary>
        private bool GetOverlay()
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

        /// <summary>
        /// Event when manual active layer changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void ActiveLayerManualChange_Click(object sender, RoutedEventArgs e)
        {
            // Automatic choice is turned off before the clicked layer is marked active. Layers are
            // matched by their localized usage text against the item header, so every layer with
            // equal text becomes active.
            this.overlay.IsActiveLayerAutomaticSet = false;
            foreach (Zenlelio.Micro.Graphics.GraphicLayer layer in this.overlay.Layers)
            {
                if ((string)((MenuItem)sender).Header == layer.UsageLocalizedString)
                {
                    layer.Active = true;
                }
            }

            // After the overlay is told of the manual change, the pending shape category is
            // cleared.
            this.overlay.OnActiveLayerManualChange();
            this.overlay.NextNewShapeCategory = null;
        }

        /// <summary>
        /// Event when automatic active layer set.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void ActiveLayerAutomaticSet_Click(object sender, RoutedEventArgs e)
        {         
            this.overlay.OnActiveLayerManualChange();
        }

        /// <summary>
        /// Occurs just before the menu opened.
        /// </summary>
        /// <param name="sender">The object on which the event is attached.</param>
        /// <param name="e">The event data.</param>
        private void LayersContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            // The first child is the Automatic item declared in the XAML. It is saved, the list is
            // cleared and the item is put back, so layer items from earlier openings never pile
            // up.
            MenuItem menuItem = (MenuItem)MenuItemActiveLayer.Items[0];
            MenuItemActiveLayer.Items.Clear();
            MenuItemActiveLayer.Items.Add(menuItem);
            MenuItemActiveLayer.Items.Add(new Separator());

            MenuItem item;
            // One checkable item per layer, ticked when that layer is active. Its header is the
            // text that ActiveLayerManualChange_Click later matches against.
            foreach (Zenlelio.Micro.Graphics.GraphicLayer layer in this.overlay.Layers)
            {
                item = new MenuItem();
                item.Header = layer.UsageLocalizedString;
                item.ToolTip = layer.UsageLocalizedString;
                item.IsChecked = layer.Active;
                item.Click += new RoutedEventHandler(this.ActiveLayerManualChange_Click);
                MenuItemActiveLayer.Items.Add(item);
            }
        }
    }
}
