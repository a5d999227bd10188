/*
 * Builds one tab per PSF channel whenever the bound image changes, and passes button and combo box
 * events to the deconvolution view model. The control binds its own Image property to the Image
 * path of its data context. A new image document therefore triggers OnImageChanged, which rebuilds
 * the tab collection from the view model's PsfParameter channels and labels each tab from the
 * image's display settings. Every handler first gets the view model through GetViewModel, which
 * accepts either the view model itself or an ObjectDataProvider that wraps it; when it finds
 * neither, the handler does nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using CyriTix.View;
using Zenlelio.Micro.Processing.ViewModels;
using CyriTix;
using Zenlelio.Micro.CoreControls;
using System.Collections.ObjectModel;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.Controls
{
    /// <summary>
    /// Interaction logic for PsfTabItemControl.xaml
    /// </summary>
    public partial class PsfTabItemControl : ExtendedUserControl
    {
        #region construction and destruction
        public PsfTabItemControl()
        {
            // Initialize the control
            InitializeComponent();

            // perpetuate binding to this UserControl
            this.SetBinding(ImageProperty, "Image");
        }

        #endregion

        #region Image Property Block
        /// <summary>
        /// Typed as object so that either image document type can arrive; the default is null, and
        /// the callback fires only when the value actually changes.
        /// </summary>
        public static readonly DependencyProperty ImageProperty =
        DependencyProperty.Register("Image", typeof(object),
          typeof(PsfTabItemControl), new UIPropertyMetadata(null,
          new PropertyChangedCallback(ImageChanged)));

        private static void ImageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PsfTabItemControl uc = d as PsfTabItemControl;
            uc.OnImageChanged(e.NewValue);
        }

        private void OnImageChanged(object newValue)
        {
            string typeName = null;

            // react only for image documents
            if (newValue != null)
                typeName = newValue.GetType().Name;
            // Matches the exact runtime type name, so a null value or any other type, including a
            // subclass with a different name, leaves the current tabs untouched.
            if ((typeName == "ImageDocument") || (typeName == "ImageDocumentWrapper"))
            {
                DeconvolutionViewModel viewModel = GetViewModel();
                if (viewModel != null)
                {
                    // reset item source first for proper update in case of source change in ctx image doc
                    channelTabControl.ItemsSource = null;

                    // Channel names come from the image the view model holds, not from newValue;
                    // if that image is not an ImageDocument, every tab gets an index header.
                    var imageDoc = viewModel.Image as ImageDocument;
                    ObservableCollection<TabItem> tabCollection = new ObservableCollection<TabItem>();
                    foreach (var channel in viewModel.PsfParameter.ChannelParameters)
                    {
                        // create tabitem for each channel
                        var tab = new Zenlelio.Micro.Controls.ExtendedTabItem();

                        // get channel names via display settings of the image
                        ChannelSetting channelSetting = null;
                        if (imageDoc != null)
                        {
                            // A channel index past the end of the display settings gives no
                            // setting: with three display channels, index 3 falls back to the
                            // header Channel 4.
                            channelSetting = (imageDoc.Metadata.DisplaySetting.Channels.Count > channel.ChannelIndex) ?
                                imageDoc.Metadata.DisplaySetting.Channels[channel.ChannelIndex] : null;
                        }
                        string channelName = (channelSetting != null) ? channelSetting.Name : null;

                        if (!string.IsNullOrEmpty(channelName))
                        {
                            // show wavelength name as header, e.g. Ch0
                            tab.Header = channelName;

                            // add channel color frame
                            tab.BorderBrush = channelSetting.ChannelColorBrush;
                            // Only the top and right edges are drawn, in the channel's color.
                            tab.BorderThickness = new Thickness(0, 2, 3, 0);
                        }
                        else
                        {
                            // show channel index, e.g. Channel 1
                            tab.Header = string.Format("Channel {0}", channel.ChannelIndex + 1);
                        }

                        // define tooltip for header
                        ToolTip toolTip = new ToolTip();
                        toolTip.Content = tab.Header.ToString();
                        tab.ToolTip = toolTip;

                        // set psf channel parameters control
                        PsfChannelControl channelControl = new PsfChannelControl();
                        channelControl.DataContext = viewModel.GetPsfChannelContext(channel);

                        // Uses the channel name whenever it is non-null, otherwise the zero-based
                        // index; an unnamed third channel gives PfsTabItem_2_PsfChannelUid.
                        channelControl.Uid = "PfsTabItem_" + (channelName ?? channel.ChannelIndex.ToString()) + "_PsfChannelUid";
                        tab.Content = channelControl;


                        // add to collection
                        tabCollection.Add(tab);
                    }

                    // With no channels, ItemsSource stays null from the reset above and the tab
                    // control shows nothing.
                    if (tabCollection.Count > 0)
                    {
                        channelTabControl.ItemsSource = tabCollection;

                        // select first tab for ensuring to set bindings (at least
                        // in conjunction with selectors)
                        channelTabControl.SelectedItem = tabCollection[0];
                    }
                }
            }
        }

        #endregion Image Property Block

        #region Private Methods

        /// <summary>
        /// Keeps the combo box in step with the context. When the newly picked value differs from
        /// PsfContext.ImmersionSelection, the box is set back to the list item whose value matches
        /// the context's selection, so the view model's value decides what is shown.
        /// </summary>
        private void ImmersionSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                DeconvolutionViewModel viewModel = GetViewModel();
                if (viewModel != null)
                {
                    object newValue = (e.AddedItems[0] as MetadataListItem).Value;
                    if (viewModel.PsfContext.ImmersionSelection != newValue)
                    {
                        foreach (MetadataListItem p in viewModel.PsfContext.ImmersionListItems)
                        {
                            if (viewModel.PsfContext.ImmersionSelection == p.Value)
                            {
                                (sender as ComboBox).SelectedItem = p;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Flips PsfContext.IsOverridable on each click, so a second click undoes the first.
        /// </summary>
        private void OverrideButton_Click(object sender, RoutedEventArgs e)
        {
            // set the overridable flag of the functions corresponding psf context
            DeconvolutionViewModel viewModel = GetViewModel();
            if (viewModel != null)
            {
                bool overridable = viewModel.PsfContext.IsOverridable;
                viewModel.PsfContext.IsOverridable = !overridable;
            }
        }

        /// <summary>
        /// Unwraps an ObjectDataProvider's instance, or takes the data context as it is. Any other
        /// context, or a provider holding some other object, gives null, which every caller checks.
        /// </summary>
        private DeconvolutionViewModel GetViewModel()
        {
            DeconvolutionViewModel viewModel = null;
            if (this.DataContext is System.Windows.Data.ObjectDataProvider)
                viewModel = (this.DataContext as System.Windows.Data.ObjectDataProvider).ObjectInstance as DeconvolutionViewModel;
            if (this.DataContext is DeconvolutionViewModel)
                viewModel = this.DataContext as DeconvolutionViewModel;
            return viewModel;
        }

        #endregion Private Methods

        #region EventHandler

        private void masterResetButton_Click(object sender, RoutedEventArgs e)
        {
            // obtain psf viewmodel
            DeconvolutionViewModel viewModel = GetViewModel();
            // Needs both the view model and its PSF context; if either is missing, the click does
            // nothing.
            if ((viewModel != null) && (viewModel.PsfContext != null))
            {
                // reset processing metadata
                viewModel.PsfContext.ResetPsfProcessingMetadata();
            }
        }

        #endregion
    }


}
