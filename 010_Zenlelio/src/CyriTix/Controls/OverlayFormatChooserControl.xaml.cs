/*
 * Handles the overlay format chooser, a canvas hosting a transparent window with stroke, colour,
 * style, format and data source controls for the selected graphics. Every handler reads the
 * LayersViewModel from Tag, so the host must put that view model there. Set-as-default calls
 * SetAsDefault on each selected element. Reset rebuilds render properties from a fresh instance of
 * each element's category, rescales font and stroke to the viewport and zoom, and removes the
 * stored default pattern for that category. Two combo boxes feed the layer's data source format
 * and open the data source selection window.
 */
namespace CyriTix.Controls
{
    using System;
    using System.Collections.Generic;

    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Data;
    using System.Windows.Media;
    
    using System.Windows.Controls;

    using Zenlelio.Micro.Application;
    using Zenlelio.Micro.CoreControls;
    using Zenlelio.Micro.Diagnostics;
    using Zenlelio.Micro.Graphics;
    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Resources;
    using Zenlelio.Micro.ViewModels;

    using Cursors = Zenlelio.Micro.Resources.Cursors;
    using Zenlelio.Micro;

    /// <summary>
    ///   Interaction logic for OverlayFormatChooserControl.xaml
    /// </summary>
    public partial class OverlayFormatChooserControl
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="OverlayFormatChooserControl"/> class.
        /// </summary>
        public OverlayFormatChooserControl()
        {
           
            this.InitializeComponent();

            // Binds the AdvancedContainer.ShowAdvancedMode property on this element to its own
            // ShowAdvancedMode, so anything reading the AdvancedContainer property here follows
            // this control's value, which defaults to true.
            var binding = new Binding("ShowAdvancedMode");
            binding.Source = this;
            BindingOperations.SetBinding(this, AdvancedContainer.ShowAdvancedModeProperty, binding);
        }        

        #endregion Constructors and Destructors

        #region"ShowAdvancedModeDependency Property"

        /// <summary>
        /// imports dependency property that decides whether or not the advanced mode should be displayed as expanded or collapsed
        /// </summary>
        public static readonly DependencyProperty ShowAdvancedModeProperty =
          DependencyProperty.Register("ShowAdvancedMode", typeof(bool), typeof(OverlayFormatChooserControl), new FrameworkPropertyMetadata(true));

        /// <summary>
        /// Import dependency property that decides whether or not the advanced mode should be displayed as expanded or collapsed
        /// </summary>
        public bool ShowAdvancedMode
        {
            get
            {
                return (bool)this.GetValue(OverlayFormatChooserControl.ShowAdvancedModeProperty);
            }

            set
            {
                this.SetValue(OverlayFormatChooserControl.ShowAdvancedModeProperty, value);
            }
        }

        #endregion"ShowAdvancedModeDependency Property"

        #region Private Methods and Operators

        /// <summary>
        /// Immediately closes the format chooser after the escape key has been hit
        /// </summary>
        /// <param name="sender">not in use</param>
        /// <param name="e">not in use</param>
        private void OverlayFormatChooserCanvas_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Escape has an effect. The chooser is hidden by clearing
            // IsOverlayFormatChooserVisible on the layer's view, which requires Tag to hold a
            // LayersViewModel.
            if (e.Key == Key.Escape)
            {
                var model = this.Tag as LayersViewModel;
                model.View.IsOverlayFormatChooserVisible = false;
            }
        }

        /// <summary>
        /// Handles the MouseEnter event of the OverlayFormatChooserCanvas control.
        /// Sets the cursor.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
        private void OverlayFormatChooserCanvas_MouseEnter(object sender, MouseEventArgs e)
        {
            // Sets this control's own Cursor, which applies to the canvas and to any child that
            // does not set its own.
            this.Cursor = Cursors.SelectDefault;
        }

        /// <summary>
        /// Stroke of outer line thickness with image zoom factor
        /// </summary>
        /// <param name="sender">not in use</param>
        /// <param name="e">not in use</param>
        private void StrokeZoomWithImage_CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // A three-state click can leave IsChecked null. Forcing it to false means the box
            // shows only checked or unchecked after a click.
            if (!this.StrokeZoomWithImage_CheckBox.IsChecked.HasValue)
            {
                this.StrokeZoomWithImage_CheckBox.IsChecked = false;
            }
        }

        /// <summary>
        /// sets the graphics as default
        /// </summary>
        /// <param name="sender">obj</param>
        /// <param name="e">EventArgs</param>
        private void OnSetAsDefaultButtonClick(object sender, RoutedEventArgs e)
        {
            // Nothing happens without a LayersViewModel in Tag, and an empty selection runs no
            // iterations.
            var viewModel = this.Tag as LayersViewModel;
            if (viewModel != null)
            {
                foreach (var element in viewModel.SelectedElements)
                {
                    element.SetAsDefault();
                }
            }
        }

        /// <summary>
        /// resets the graphics to the respective default properties
        /// </summary>
        /// <param name="sender">obj</param>
        /// <param name="e">EventArgs</param>
        private void OnResetDefaultButtonClick(object sender, RoutedEventArgs e)
        {
            var viewModel = this.Tag as LayersViewModel;
            if (viewModel != null)
            {
                GraphicElement element = null;
                foreach (var currentElement in viewModel.SelectedElements)
                {
                    // DataSource is read before CopyRenderPropertiesFrom so it can be put back for
                    // FrequentAnnotationsGraphics further down.
                    var dataSource = currentElement.DataSource;
                    // A new instance of the same category supplies the reset values. The three
                    // RaisePropertyChanged calls make bindings on Stroke, Icon and IconStroke read
                    // them again.
                    element = GraphicElementManager.CreateInstance(currentElement.Category);
                    currentElement.CopyRenderPropertiesFrom(element);
                    currentElement.RaisePropertyChanged("Stroke");
                    currentElement.RaisePropertyChanged("Icon");
                    currentElement.RaisePropertyChanged("IconStroke");

                    var viewArea = viewModel.View.Viewport;
                    const double invScaleFactor = 100;
                    var viewWidth = viewArea.Width;
                    var viewHeight = viewModel.View.Viewport.Height;
                    var minimum = Math.Max(viewHeight, viewWidth);
                    // minimum holds the larger viewport side. FontSize is that side divided by
                    // 100, doubled, rounded with Math.Round's default round-half-to-even, and at
                    // least 4. For example, 1920 x 1080 gives 38.4, rounded to 38; 150 x 100 gives
                    // 3, which is raised to 4.
                    currentElement.FontSize = Math.Round((minimum / invScaleFactor) * 2) < 4 ? 4 : Math.Round((minimum / invScaleFactor) * 2);
                    // The layer's nullable StrokeZoomWithImage counts as true only when it has a
                    // value and that value is true; null resets it to false.
                    currentElement.StrokeZoomWithImage = viewModel.StrokeZoomWithImage.HasValue && viewModel.StrokeZoomWithImage.Value;

                    if (currentElement.Category == "ScaleBarGraphics")
                    {
                        // Scale bars get one unit of thickness per 300 pixels of viewport height,
                        // with a minimum of 1. A height of 1080 gives 3.6; a height of 200 gives
                        // 0.67, which is raised to 1.
                        currentElement.StrokeThickness = viewHeight / 300 < 1 ? 1 : viewHeight / 300;
                    }

                    // When SizeM or SizeS exceeds 1, stroke zooming is turned off and the sizes
                    // are multiplied by View.Zoom instead. At zoom 0.5 the font size of 38 becomes
                    // 19, and a 3.6 scale bar becomes 1.8.
                    if (viewModel.View.ImageDocumentBounds.SizeM > 1 || viewModel.View.ImageDocumentBounds.SizeS > 1)
                    {
                        currentElement.StrokeZoomWithImage = false;
                        currentElement.FontSize = currentElement.FontSize * viewModel.View.Zoom;
                        if (currentElement.Category == "ScaleBarGraphics")
                        {
                            currentElement.StrokeThickness = currentElement.StrokeThickness * viewModel.View.Zoom;
                        }
                    }

                    if (currentElement.Category == "FrequentAnnotationsGraphics")
                    {
                        // Only this category gets the yellow foreground and its saved DataSource
                        // back. Other categories keep the values left after the copy.
                        currentElement.Foreground = Brushes.Yellow;
                        currentElement.DataSource = dataSource;
                    }

                    // Measuring stays enabled only if it already was and the element's Metadata
                    // has an ElementInfo. Measurements become visible only when the layer has
                    // measuring on and the element either can measure or already showed them.
                    currentElement.CanMeasureEnable = currentElement.Metadata.ElementInfo != null && currentElement.CanMeasureEnable;
                    currentElement.IsMeasurementVisible = viewModel.IsMeasureEnabled && (currentElement.CanMeasureEnable || currentElement.IsMeasurementVisible);

                    var foundElement = false;
                    GraphicElement actualPattern = null;
                    // Only the first default pattern with the same category is taken. It is
                    // removed after the loop ends, because removing it inside the foreach would
                    // change the collection being enumerated.
                    foreach (var pattern in ConfigurationManager.Instance.DefaultGraphics.Graphics)
                    {
                        if (currentElement.Category == pattern.Category)
                        {
                            actualPattern = pattern;
                            foundElement = true;
                            break;
                        }
                    }

                    if (foundElement)
                    {
                        ConfigurationManager.Instance.DefaultGraphics.Graphics.Remove(actualPattern);
                    }
                }

                // After every element is reset, a selected grid refreshes through its
                // GridViewModel. Otherwise, when anything is selected, the layer's properties are
                // resynced from the selection.
                if (viewModel.IsGridSelected)
                {
                    viewModel.GridViewModel.Update();
                }
                else if (viewModel.SelectedElements.Count > 0)
                {
                    viewModel.ResyncPropertiesFromSelection();
                }
            }
        }

        /// <summary>
        /// handles metadata-dependant behavior for autofill
        /// </summary>
        /// <param name="sender">obj</param>
        /// <param name="e">SelectionChangedEventArgs</param>
        private void OverlayFormatchooser_FormatComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var box = sender as ComboBox;
            if (box != null)
            {
               
               var viewModel = this.Tag as LayersViewModel;
                    // Only a visible box with a selection updates the format. Raising a DataSource
                    // change afterwards makes bindings on DataSource read it again after
                    // DataSourceFormat has changed.
                    if (box.Visibility == Visibility.Visible && box.SelectedValue != null)
                    {
                        viewModel.DataSourceFormat = box.SelectedValue.ToString();
                        viewModel.RaisePropertyChanged("DataSource");                        
                    }
                                         
            }
        }

         #region Data Source Selection Window Methods
         /// <summary>
         /// Method executes when selection changes in the combobox
         /// checks if data Source selection window should be opened or not
        ///</summary>
            private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
            {
                var box = sender as ComboBox;
                if (box != null)
                {
                    if (box.SelectedItem != null)
                    {
                        var itm = box.SelectedItem as MetadataListItem;
                        if (itm != null)
                        {
                            // The list entry whose Value is "..." opens the selection window
                            // instead of choosing a source; any other item is ignored here.
                            if (itm.Value != null && itm.Value.ToString() == @"...")
                            {
                                // The window is fetched by name. Its existing
                                // GraphicsDataSourceSelectionViewModel is reused, and a new one is
                                // created only when its DataContext holds none.
                                var dataSourceSelectionWindow = WindowManager.GetWindow("DataSourceSelection") as Zenlelio.Micro.GUI.Windows.DataSourceSelectionWindow;

                                GraphicsDataSourceSelectionViewModel dataSourceSelectionViewModel = dataSourceSelectionWindow.DataContext as GraphicsDataSourceSelectionViewModel;
                                if (dataSourceSelectionViewModel == null)
                                {
                                    dataSourceSelectionViewModel = new GraphicsDataSourceSelectionViewModel();
                                }

                                LayersViewModel layerContext = this.Tag as LayersViewModel;
                                dataSourceSelectionViewModel.ActiveLayer = layerContext;

                                // The layer's DataSource is set to the item selected before "...",
                                // taken from RemovedItems, so the window opens on the previous
                                // choice. With no previous item, or one with a null Value, it
                                // becomes null.
                                if (e.RemovedItems.Count > 0 && e.RemovedItems[0] is MetadataListItem && (e.RemovedItems[0] as MetadataListItem).Value != null)
                                {
                                    dataSourceSelectionViewModel.ActiveLayer.DataSource = (e.RemovedItems[0] as MetadataListItem).Value.ToString();
                                }
                                else
                                {
                                    dataSourceSelectionViewModel.ActiveLayer.DataSource = null;
                                }

                                // The view model is assigned back as DataContext before the window
                                // is shown, which matters when a new one was just created.
                                dataSourceSelectionWindow.DataContext = dataSourceSelectionViewModel;
                                WindowManager.Show("DataSourceSelection");
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Method executes when the format combo box is hidden 
            /// since the Format and Data source are only relevant when the format combo box is visible
            /// No Format/standard format or auto mode is applicable
            ///</summary>
            private void OverlayFormatchooser_FormatComboBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
            {
                var box = sender as ComboBox;
                if (box != null)
                {
                    // Only a Collapsed box clears the format. A box set to Hidden, or hidden
                    // because a parent is hidden, keeps DataSourceFormat unchanged.
                    if (box.Visibility == Visibility.Collapsed)
                    {
                        var viewModel = this.Tag as LayersViewModel;
                        viewModel.DataSourceFormat = string.Empty;                       
                    }
                }
            }
            #endregion  Data Source Selection Window Methods
        #endregion Private Methods and Operators
    }
}
