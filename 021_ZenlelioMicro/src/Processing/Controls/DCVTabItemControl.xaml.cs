/*
 * Builds the deconvolution panel's channel layout whenever the bound image changes, and handles
 * the panel's channel toggle and default button. The constructor binds the Image property to the
 * data context's Image, so each new image runs OnImageChanged. That method clears the shared
 * convergence graph, then either shows the common options panel with one channel's graphs or
 * creates one tab per channel, each hosting a DcvChannelControl bound to that channel's context.
 * Every handler reaches the DeconvolutionViewModel through GetViewModel, which accepts it directly
 * or wrapped in an ObjectDataProvider, and does nothing when neither is present.
 */
using Zenlelio.Micro.Processing;
using System.Collections.ObjectModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Zenlelio.Micro.CoreControls;
using CyriTix;
using CyriTix.View;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing.ViewModels;

namespace Zenlelio.Micro.Processing.Controls
{
    /// <summary>
    /// Implements the elements and handlers for the DCV tab control
    /// </summary>
    public partial class DcvTabItemControl
    {

        #region Construction

        /// <summary>
        /// Initializes a new instance
        /// </summary>
        public DcvTabItemControl()
        {
            // init xaml
            InitializeComponent();
            // wire up the image, this is necessary in the post-build state 
            SetBinding(ImageProperty, "Image");
        }

        #endregion

        #region pluggable image

        /// <summary>
        /// Dependency property holding the current image
        /// </summary>
        public static readonly DependencyProperty ImageProperty = DependencyProperty.Register("Image", typeof(object), typeof(DcvTabItemControl), new UIPropertyMetadata(null, ImageChanged));

        /// <summary>
        /// Updates color controls, if the image is replaced
        /// </summary>
        /// <param name="d">Object that fired the event.</param>
        /// <param name="e">Event arguments.</param>
        private static void ImageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback is registered only on this type's ImageProperty, so d is expected to be
            // a DcvTabItemControl; the handler just forwards the new value to the instance method.
            var control = d as DcvTabItemControl;
            control.OnImageChanged(e.NewValue);
        }

        /// <summary>
        /// Event handler running when the displayed image changes
        /// </summary>
        /// <param name="newValue">New image</param>
        private void OnImageChanged(object newValue)
        {

            // get the image type
            var imageType = string.Empty;
            // A null image leaves imageType empty, so nothing below runs and the existing tabs and
            // graphs stay as they are.
            if (newValue != null)
            {
                // Only the short type name is compared below, so a type derived from ImageDocument
                // that has a different name is not handled.
                imageType = newValue.GetType().Name;
            }

            // if the image is an ImageDocument, get the DataContext
            if (imageType == "ImageDocument")
            {

                // Without a view model the only effect is that the channel checkbox is disabled;
                // tabs and graphs are left untouched.
                var viewModel = GetViewModel();

                // check for null
                if (viewModel != null)
                {

                    // clear the graph
                    this.convergenceGraph.Children.Clear();

                    // by default, the checkbox is active, indicating that channel processing is possible
                    this.enableChannels.IsEnabled = true;

                    // clear the contents of the tab control
                    this.channelTabControl.ItemsSource = null;

                    // get the image metadata
                    var imageDocument = viewModel.Image as ImageDocument;
                    // This is the single-channel or non-document case: the toggle is forced off
                    // and the shared options panel replaces the tabs. For example, SizeC of 1 goes
                    // here, while SizeC of 3 falls through to the tab loop.
                    if (imageDocument == null || imageDocument.Bounds.SizeC <= 1)
                    {
                        enableChannels.IsEnabled = false;
                        enableChannels.IsChecked = false;
                        channelTabControl.Visibility = Visibility.Collapsed;
                        optionsPanel.Visibility = Visibility.Visible;

                        // Channel 0's context supplies the graphs shown in the shared convergence
                        // graph.
                        var context = viewModel.GetDcvChannelContext(0);
                        // Graphs are drawn only when diagnostics exist, the document is present
                        // and its X bounds are valid; otherwise the graph stays empty after the
                        // clear above.
                        if (context.Diagnostics != null && imageDocument != null && imageDocument.Bounds.ValidX)
                        {
                            // The diagnostics are sized to the shared canvas but 5 units shorter,
                            // so a 200-high canvas gives a 195-high plot.
                            context.Diagnostics.Height = this.convergenceGraph.Height - 5;
                            context.Diagnostics.Width = this.convergenceGraph.Width;
                            // Colors come from the first display channel, so Channels must hold at
                            // least one entry.
                            context.Diagnostics.ChannelSetting = imageDocument.Metadata.DisplaySetting.Channels[0];

                            // In this case the Frame graph is left out, and the ticks and data
                            // graphs all go to the shared canvas with the container channel
                            // setting turned off.
                            foreach (var g in context.Diagnostics.Graphs)
                            {
                                // before we try and add the graph to the canvas, we need this because the colors
                                // are inherited from the DisplayChannelControl class in order not to duplicate the
                                // code
                                g.UseContainerChannelSetting = false;

                                if (g.Key == "Frame")
                                {
                                    // the frame graph is skipped here
                                    continue;
                                }
                                else if (g.Key == "FrameTicks")
                                {
                                    // add the y-labels, etc..
                                    convergenceGraph.Children.Add(g.GetBoundPath("Diagnostics.Graphs", context));
                                    continue;
                                }
                                else
                                {
                                    convergenceGraph.Children.Add(g.GetBoundPath("Diagnostics.Graphs", context));
                                }
                            }
                        }
                        // Returning here skips tab construction, so the single-channel case never
                        // creates a DcvChannelControl.
                        return;
                    }

                    // There is one tab per channel, and Channels is indexed up to SizeC - 1, so it
                    // must have at least SizeC entries.
                    var tabs = new ObservableCollection<TabItem>();
                    for (int n = 0; n < imageDocument.Bounds.SizeC; n++)
                    {
                        var tab = new Zenlelio.Micro.Controls.ExtendedTabItem();

                        var channel = imageDocument.Metadata.DisplaySetting.Channels[n];
                        string name = channel.Name;

                        // Named channels get their name as header and a border in the channel
                        // color; unnamed ones fall back to a 1-based label, so index 0 becomes
                        // Channel 1.
                        if (!string.IsNullOrEmpty(name))
                        {
                            tab.Header = name;
                            tab.BorderBrush = channel.ChannelColorBrush;
                            tab.BorderThickness = new Thickness(0, 2, 3, 0);
                            // The Uid is built from the name, so a channel named Red gives
                            // Dcv_RedExTabItemUID, and two channels with the same name get the
                            // same Uid.
                            tab.Uid = "Dcv_" + name + "ExTabItemUID";
                        }
                        else
                        {
                            tab.Header = string.Format("Channel {0}", n + 1);
                            tab.Uid = "Dcv_Cannel" + string.Format("Channel {0}", n + 1) + "ExTabItemUID";
                        }

                        ToolTip buttonTip = new ToolTip();

                        buttonTip.Content = tab.Header.ToString();
                        tab.ToolTip = buttonTip;

                        // add channel data control
                        var control = new DcvChannelControl();
                        // Each tab's control is bound to the context the view model returns for
                        // index n.
                        var channelContext = viewModel.GetDcvChannelContext(n);
                        control.DataContext = channelContext;
                        tab.Content = control;
                        tabs.Add(tab);


                        // reflect the metadata values from processing, to the graph
                        if (channelContext.Diagnostics != null)
                        {
                            // Unlike the single-channel case, diagnostics here are sized to the
                            // tab's own graph rather than the shared one.
                            channelContext.Diagnostics.Height = control.ConvergenceGraph.Height;
                            channelContext.Diagnostics.Width = control.ConvergenceGraph.Width;
                            channelContext.Diagnostics.ChannelSetting = channel;

                            foreach (var g in channelContext.Diagnostics.Graphs)
                            {
                                // Graphs are routed as follows: the Frame goes only to the shared
                                // canvas, once per channel; the ticks go only to the tab's canvas;
                                // every data graph goes to both. The tab's path is created before
                                // UseContainerChannelSetting is set to true and the shared path
                                // after it, so the shared canvas overlays all channels' curves in
                                // their channel colors.
                                if (g.Key == "Frame")
                                {
                                    // only add data to the canvas
                                    convergenceGraph.Children.Add(g.GetBoundPath("Diagnostics.Graphs", channelContext));
                                    continue;
                                }
                                // the ticks go to the local graph of the channel
                                else if (g.Key == "FrameTicks")
                                {
                                    // this adds a Canvas element containing a grid with all the labels
                                    // the graph itself is always vanilla white, hence we can go with a
                                    // canvas element, it will also be resized when the parent is beyond
                                    // its limits
                                    control.ConvergenceGraph.Children.Add(g.GetBoundPath("Diagnostics.Graphs", channelContext));
                                    continue;
                                }
                                // all other graphs, exclude the ticks and reflect to the convergence
                                // graph with the mapped channel colors
                                else
                                {
                                    // adds the bound path to the local canvas
                                    control.ConvergenceGraph.Children.Add(g.GetBoundPath("Diagnostics.Graphs", channelContext));

                                    // we need to set the following property to true, because graphs are individually
                                    // colour-mapped to the channel settings
                                    g.UseContainerChannelSetting = true;

                                    // restart binding to apply the channel setting
                                    convergenceGraph.Children.Add(g.GetBoundPath("Diagnostics.Graphs", channelContext));
                                }
                            }
                        }
                    }

                    // The first channel's tab is selected so that content is shown right after the
                    // rebuild.
                    if (tabs.Count > 0)
                    {
                        this.channelTabControl.ItemsSource = tabs;
                        this.channelTabControl.SelectedItem = tabs[0];
                    }
                }
                else
                {
                    // disable the channel checkbox
                    this.enableChannels.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Event handler for the EnableChannels.Changed event.
        /// </summary>
        /// <param name="sender">Object that fired the event.</param>
        /// <param name="e">Event arguments.</param>
        private void EnableChannels_Changed(object sender, RoutedEventArgs e)
        {
            // Checking the box shows the per-channel tabs; unchecking shows the shared options and
            // applies them to every channel through SetAllChannels.
            var viewModel = GetViewModel();
            if (viewModel != null)
            {
                if (enableChannels.IsChecked == true)
                {
                    channelTabControl.Visibility = Visibility.Visible;
                    optionsPanel.Visibility = Visibility.Collapsed;

                    // enforce to update the individual channel sliders/readout
                    foreach (var channelViewModel in viewModel.DcvChannelContexts)
                    {
                        if (channelViewModel != null)
                        {
                            // Raising Strength for each non-null channel context makes the tab
                            // controls, hidden until now, re-read their slider and readout values.
                            channelViewModel.RaisePropertyChanged("Strength");
                        }
                    }
                }
                else
                {
                    channelTabControl.Visibility = Visibility.Collapsed;
                    optionsPanel.Visibility = Visibility.Visible;


                    // when switched off, we want to enforce that all existing tabs are
                    // bound to the default settings
                    viewModel.DcvContext.SetAllChannels();
                }
            }
        }

        #endregion

        #region pluggable viewmodels

        /// <summary>
        /// Returns the view model on this control or its parent, dependening on type
        /// </summary>
        /// <returns>View model on this control or its parent</returns>
        private DeconvolutionViewModel GetViewModel()
        {
            // An ObjectDataProvider is unwrapped through its ObjectInstance; if that instance is
            // not a DeconvolutionViewModel the result is null, as for any other DataContext.
            if (DataContext is ObjectDataProvider)
            {
                return (DataContext as ObjectDataProvider).ObjectInstance as DeconvolutionViewModel;
            }
            if (DataContext is DeconvolutionViewModel)
            {
                return DataContext as DeconvolutionViewModel;
            }
            return null;
        }

        #endregion

        #region default button

        /// <summary>
        /// Event handler for the DefaultButton.Click event.
        /// </summary>
        /// <param name="sender">Object that fired the event.</param>
        /// <param name="e">Event arguments.</param>
        private void DefaultButton_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = GetViewModel();
            if (viewModel != null)
            {
                // With no view model the click is ignored.
                viewModel.ResetToDefault();
            }
        }

        #endregion

    }
}
