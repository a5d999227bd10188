/*
 * Builds the image information panel by constructing WPF Grids in code from the view model's
 * channel and track acquisition items, and passes pointer, wheel, key and tree events on to the
 * view model, the status bar and the scroll viewer. Each table is a pair of grids: a one-column
 * labels grid holding the row captions and a values grid with one column per channel, whose rows
 * share SharedSizeGroup names so both sides of a row can take the same height. Both tables are
 * cleared and rebuilt whenever the viewer is swapped, the control loads, or the view model raises
 * PropertyChanged for "AcquisitionInfoItems". Channel names and descriptions are two-way text
 * boxes bound to the document's ChannelSetting objects, and their read-only state follows
 * IsViewControlReadOnly on this control. Mouse moves over the image pane are divided by the viewer
 * zoom into pixel coordinates, which are written both to PixelPositionInfo and to the status bar
 * data sources.
 */
#region UsingDirectives

using Zenlelio.Micro;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Xml.Linq;

using Zenlelio.Micro.Application;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.CoreControls;
using CyriTix;
using CyriTix.ViewModels;
using CyriTix.View;
using CyriTix.Windows;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Resources;
using Zenlelio.Micro.Utilities;

#endregion

namespace CyriTix.Controls
{
    /// <summary>
    /// Interaction logic for ImageInfoViewControl.xaml
    /// </summary>
    [ViewControlAttribute("ImageInfoViewModel", typeof(ImageInfoViewModel))]
    public sealed partial class ImageInfoViewControl : ViewControl
    {
        #region Fields

        /// <summary>
        /// Status bar data sources for the pointer's pixel X and Y. They are looked up once in the
        /// constructor and stay null when the lookup fails, so every write to them is guarded.
        /// </summary>
        private IDataSource statusBarPixelPositionX;
        private IDataSource statusBarPixelPositionY;
        /// <summary>
        /// Created once and then updated in place by OnMouseMoveImagePane, so anything bound to the
        /// PixelPositionInfo property keeps seeing the same object.
        /// </summary>
        private PixelPositionInfo pixelPositionInfo = new PixelPositionInfo();

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the ImageInfoViewControl.
        /// </summary>
        public ImageInfoViewControl()
            : this(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the ImageInfoViewControl class and binds the specified view 
        /// model to the view control.
        /// </summary>
        /// <param name="viewer">The view model that is associated with the view control.</param>
        public ImageInfoViewControl(ImageInfoViewModel viewer)
            : base(viewer)
        {
            // Must run first, because scrollViewer, the grids and imagePane are only assigned by
            // the XAML loader here. SetScrollViewerMargin dereferences scrollViewer straight away.
            InitializeComponent();

            // ActualWidth is still 0 at construction, and 0 is below the 560 threshold, so the
            // narrow right margin of 10 is applied until the first SizeChanged event.
            SetScrollViewerMargin();

            InitializeStatusBarDataSources();

            // Binds ModificationId to the ModificationId of whatever view model Viewer currently
            // holds, through this control as the source, so the value follows viewer swaps without
            // rewiring.
            Binding bindingModificationId = new Binding("Viewer.ModificationId");
            bindingModificationId.Source = this;
            this.SetBinding(ModificationIdProperty, bindingModificationId);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the position of the pointer in pixels of the displayed image, derived by the coordinates 
        /// of the mouse position whitin the image that is shown on the screen.
        /// </summary>
        public PixelPositionInfo PixelPositionInfo
        {
            get { return this.pixelPositionInfo; }
        }

        /// <summary>
        /// Read by the channel name and description text boxes through a FindAncestor binding to
        /// their nearest ImageInfoViewControl. Setting it to true makes every such text box
        /// read-only; the default is false.
        /// </summary>
        public bool IsViewControlReadOnly
        {
            get { return (bool)this.GetValue(IsViewControlReadOnlyProperty); }
            set { this.SetValue(IsViewControlReadOnlyProperty, value); }
        }

        /// <summary>
        /// Dependency property mirrored from Viewer.ModificationId by the binding set up in the
        /// constructor. It defaults to 0 when no viewer is bound.
        /// </summary>
        public int ModificationId
        {
            get { return (int)GetValue(ModificationIdProperty); }
            set { SetValue(ModificationIdProperty, value); }
        }

        /// <summary>
        /// Gets the <see cref="ImageInfoViewModel"/> as a strongly typed object.
        /// </summary>
        private ImageInfoViewModel InternalViewer
        {
            // Null both when no viewer is set and when the viewer is some other ViewerBase type,
            // which is why every caller checks it before use.
            get { return this.Viewer as ImageInfoViewModel; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Handles the binding of the current class instance to the <see cref="ImageInfoViewModel"/>.
        /// </summary>
        /// <param name="oldViewer">The old viewer model instance to get the binding removed.</param>
        /// <param name="newViewer">The new viewer model instance to be bound.</param>
        protected override void OnViewerChanged(ViewerBase oldViewer, ViewerBase newViewer)
        {
            // The handler is removed from the outgoing view model before being added to the
            // incoming one, so a replaced model no longer triggers rebuilds of this control.
            ImageInfoViewModel oldImageInfoViewModel = oldViewer as ImageInfoViewModel;
            if (oldImageInfoViewModel != null)
                oldImageInfoViewModel.PropertyChanged -=
                    new PropertyChangedEventHandler(OnViewPropertyChanged);

            ImageInfoViewModel newImageInfoViewModel = newViewer as ImageInfoViewModel;
            if (newImageInfoViewModel != null)
                newImageInfoViewModel.PropertyChanged += 
                    new PropertyChangedEventHandler(OnViewPropertyChanged);

            // Rebuilt even when the new viewer is null or of another type, because both Update
            // methods clear their grids before checking the viewer. The tables therefore empty out
            // instead of showing the previous document's data.
            this.UpdateChannelsGrid();
            this.UpdateTracksGrid();
        }
        
        /******************************************** ModificationId Dependency Property *************************************/

        public static readonly DependencyProperty ModificationIdProperty =
            DependencyProperty.Register("ModificationId",
            typeof(int),
            typeof(ImageInfoViewControl),
            new UIPropertyMetadata(0, ModificationId_Changed));
        
        private static void ModificationId_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /******************************************** IsViewControlReadOnly Dependency Property ******************************/

        /// <summary>
        /// Identifies the is view control read only dependency property.
        /// </summary>
        /// <returns>The identifier for the <see cref="IsViewControlReadOnlyProperty"/> property.</returns>
        public static readonly DependencyProperty IsViewControlReadOnlyProperty = DependencyProperty.Register(
            "IsViewControlReadOnly",
            typeof(bool),
            typeof(ImageInfoViewControl),
            new UIPropertyMetadata(false));

        #endregion

        #region EventHandler

        /// <summary>
        /// Several elements may be placed in the same cell, such as a text block followed by a
        /// border. A child added later is drawn above the earlier one, and the cell borders carry
        /// no background, so the text stays visible.
        /// </summary>
        private static void AddUIElementToGrid(UIElement element, Grid grid, int column, int row)
        {
            Grid.SetColumn(element, column);
            Grid.SetRow(element, row);
            grid.Children.Add(element);
        }

        /// <summary>
        /// Walks only the top-level items. ContainerFromIndex returns null for items whose
        /// containers have not been generated yet, and those items are skipped rather than forced
        /// into existence.
        /// </summary>
        private static void ExpandTreeView(TreeView treeView, bool expand)
        {
            ItemContainerGenerator generator = treeView.ItemContainerGenerator;
            for (int i = 0, count = treeView.Items.Count; i < count; i++)
            {
                TreeViewItem treeViewItem = generator.ContainerFromIndex(i) as TreeViewItem;
                if (treeViewItem != null)
                {
                    ExpandRecursively(treeViewItem, expand);
                }
            }
        }

        /// <summary>
        /// Recurses into every child container that has items before touching this item, so the
        /// deepest nodes change state first and the item passed in is set last. Leaf items are
        /// never expanded, because only children with Items.Count &gt; 0 are recursed into.
        /// </summary>
        private static void ExpandRecursively(ItemsControl itemsControl, bool expand)
        {
            ItemContainerGenerator generator = itemsControl.ItemContainerGenerator;
            for (int i = 0, count = itemsControl.Items.Count; i < count; i++)
            {
                ItemsControl childControl = generator.ContainerFromIndex(i) as ItemsControl;
                if (childControl != null && childControl.Items.Count > 0)
                {
                    ExpandRecursively(childControl, expand);
                }
            }

            TreeViewItem treeViewItem = itemsControl as TreeViewItem;
            if (treeViewItem != null)
            {
                // do only last (which deep down expands all tree view entries recursively) to improve performance
                treeViewItem.IsExpanded = expand;
            }
        }
        
        /// <summary>
        /// Called when a property of the bound instance of the <see cref="ImageInfoViewModel"/> has changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">
        /// An <see cref="System.ComponentModel.PropertyChangedEventArgs"/> that contains the event data.
        /// </param>
        private void OnViewPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Events from anything other than an ImageInfoViewModel are ignored.
            ImageInfoViewModel viewer = sender as ImageInfoViewModel;
            if (viewer == null)
            {
                return;
            }

            // Only the "AcquisitionInfoItems" property triggers a rebuild of both tables; every
            // other property name, "Zoom" included, leaves the grids untouched.
            switch (e.PropertyName)
            {
                case "AcquisitionInfoItems":
                    this.UpdateChannelsGrid();
                    this.UpdateTracksGrid();
                    break;
                case "Zoom":
                    break;
                default:
                    break;
            }
        }

        private void UpdateChannelsGrid()
        {
            // Rows, columns and children are cleared before the null and empty checks, so an early
            // return still leaves both channel grids empty. The labels grid has no
            // ColumnDefinitions to clear, because it is only ever given rows.
            this.channelsGrid.RowDefinitions.Clear();
            this.channelsGrid.ColumnDefinitions.Clear();
            this.channelsGrid.Children.Clear();

            this.channelInfoLabelsGrid.RowDefinitions.Clear();
            this.channelInfoLabelsGrid.Children.Clear();

            if (this.InternalViewer == null)
                return;

            Collection<InfoViewItem> channelInfos = this.InternalViewer.ChannelsAcquisitionInfoItems;

            // A null or empty collection leaves the table blank. After this check, channelInfos[0]
            // is the header item whose Values hold one entry per channel, and the Build and Fill
            // methods index it without further checks.
            if (channelInfos == null || channelInfos.Count < 1)
                return;

            // Build must run before Fill, because Fill places elements by row and column index
            // into the definitions that Build creates.
            BuildChannelsGrid(channelInfos);
            FillChannelsGrid(channelInfos);
        }

        private void UpdateTracksGrid()
        {
            // Cleared up front, as for the channels table, so a disabled or empty tracks table
            // shows nothing from earlier documents.
            this.tracksGrid.RowDefinitions.Clear();
            this.tracksGrid.ColumnDefinitions.Clear();
            this.tracksGrid.Children.Clear();
            
            this.trackInfoLabelsGrid.RowDefinitions.Clear();
            this.trackInfoLabelsGrid.Children.Clear();

            if (this.InternalViewer == null || !this.InternalViewer.IsTracksTableDisplayed)
                return;

            Collection<InfoViewItem> trackInfos = this.InternalViewer.TracksAcquisitionInfoItems;

            // A header item with no values would leave nothing to count tracks by, so the table is
            // left empty.
            if (trackInfos == null || trackInfos.Count < 1 || trackInfos[0].Values.Count < 1)
            {
                return;
            }

            Collection<InfoViewItem> channelInfos = this.InternalViewer.ChannelsAcquisitionInfoItems;
            // Without channel items, the track items are used in their place, so every channel
            // count taken from channelInfos[0] comes from the track header instead.
            if (channelInfos == null || channelInfos.Count < 1)
            {
                channelInfos = trackInfos;
            }

            BuildTracksGrid(trackInfos, channelInfos);
            FillTracksGrid(trackInfos, channelInfos);
        }

        private void BuildChannelsGrid(Collection<InfoViewItem> channelInfos)
        {
            RowDefinition rowDefinition;

            // initialize with rows corresponding to the channel properties
            foreach (InfoViewItem channelInfo in channelInfos)
            {
                rowDefinition = new RowDefinition();
                // The row in the values grid and the row in the labels grid get the same
                // SharedSizeGroup (the item's Uid), so a caption and its values can line up even
                // when one side wraps and grows taller.
                rowDefinition.SharedSizeGroup = channelInfo.Uid;
                this.channelsGrid.RowDefinitions.Add(rowDefinition);

                rowDefinition = new RowDefinition();
                rowDefinition.SharedSizeGroup = channelInfo.Uid;
                this.channelInfoLabelsGrid.RowDefinitions.Add(rowDefinition);
            }

            // The header item's value count is the channel count. For example, three values give
            // three channel columns plus the filler column added below.
            int channelCount = channelInfos[0].Values.Count;

            // With a single channel, no per-channel columns are created, so only the filler column
            // exists and all values go into column 0, where a value field can stretch across the
            // width.
            if (channelCount > 1)
            {
                ColumnDefinition columnDefinition;

                // initialize with columns corresponding to the different channels

                int i = 0;
                for (; i < channelCount; i++)
                {
                    columnDefinition = new ColumnDefinition();
                    // Columns are named "channelGroup0", "channelGroup1", and so on.
                    // BuildTracksGrid uses the same names, so channel column i of the tracks table
                    // can share its width with channel column i of the channels table.
                    columnDefinition.SharedSizeGroup = "channelGroup" + i;
                    this.channelsGrid.ColumnDefinitions.Add(columnDefinition);
                }
                this.channelsGrid.Margin = new Thickness(0, 2, 0, 2);
                this.channelInfoLabelsGrid.Margin = new Thickness(0, 2, 0, 2);
            }
            else
            {
                this.channelsGrid.Margin = new Thickness(0);
                this.channelInfoLabelsGrid.Margin = new Thickness(0);
            }

            // add an empty column to fill the rest of the available columns
            ColumnDefinition emptyColumnDefinition = new ColumnDefinition();
            // A ColumnDefinition defaults to star width, so this last column takes the leftover
            // width. In the single-channel case it is the only column and holds the values.
            this.channelsGrid.ColumnDefinitions.Add(emptyColumnDefinition);
        }

        private void BuildTracksGrid(Collection<InfoViewItem> trackInfos, Collection<InfoViewItem> channelInfos)
        {
            RowDefinition rowDefinition;

            // initialize with rows corresponding to the track properties
            foreach (InfoViewItem trackInfo in trackInfos)
            {
                rowDefinition = new RowDefinition();
                rowDefinition.SharedSizeGroup = trackInfo.Uid;
                this.tracksGrid.RowDefinitions.Add(rowDefinition);

                rowDefinition = new RowDefinition();
                rowDefinition.SharedSizeGroup = trackInfo.Uid;
                this.trackInfoLabelsGrid.RowDefinitions.Add(rowDefinition);
            }

            int trackCount = trackInfos[0].Values.Count;
            // Clamped to at least 1 so that an empty channel header still counts as one channel.
            // Columns are created per channel, not per track, so that a track cell can later span
            // the columns of the channels it refers to.
            int channelCount = Math.Max(1, channelInfos[0].Values.Count);
            
            // Both counts must exceed 1 before per-channel columns exist. Otherwise the filler
            // column alone holds the single track's values, which matches FillTracksGrid's
            // non-table path.
            if (trackCount > 1 && channelCount > 1)
            {
                ColumnDefinition columnDefinition;

                // initialize with columns corresponding to the different channels
                int i = 0;
                for (; i < channelCount; i++)
                {
                    columnDefinition = new ColumnDefinition();
                    columnDefinition.SharedSizeGroup = "channelGroup" + i;
                    this.tracksGrid.ColumnDefinitions.Add(columnDefinition);
                }
                this.tracksGrid.Margin = new Thickness(0, 2, 0, 2);
                this.trackInfoLabelsGrid.Margin = new Thickness(0, 2, 0, 2);
            }
            else
            {
                this.tracksGrid.Margin = new Thickness(0);
                this.trackInfoLabelsGrid.Margin = new Thickness(0);
            }

            // add an empty column to fill the rest of the available columns
            ColumnDefinition emptyColumnDefinition = new ColumnDefinition();
            this.tracksGrid.ColumnDefinitions.Add(emptyColumnDefinition);
        }
        
        private void FillChannelsGrid(Collection<InfoViewItem> channelInfos)
        {
            TextBlock valueTextBlock;
            Label labelTextBlock;
            Border borderTextBlock;

            // Values.Count is at least 1 here because UpdateChannelsGrid returns on an empty
            // collection, but the clamp also keeps the per-row loop running at least once for any
            // header with no values.
            int channelCount = Math.Max(1, channelInfos[0].Values.Count);
            bool isMultiChannel = channelCount > 1;
            int rowCount = channelInfos.Count;

            // In multi-channel mode, row 0 is a header row: a hidden caption, a shaded rounded
            // border across all channel columns, and one "Channel <name>" label per column taken
            // from the header item's values.
            if (isMultiChannel)
            {
                // bind visibility of channels group label and border to first channel infos, which includes all of them...
                // ...therefore the other elements can be bound to the property of one of its children
                Binding columnVisibilityBinding = new Binding("IsVisible");
                columnVisibilityBinding.Source = channelInfos[0];
                columnVisibilityBinding.Converter = ValueConverters.BoolToVisibilityCollapsed;

                this.channelsGrid.SetBinding(UIElement.VisibilityProperty, columnVisibilityBinding);
                this.channelInfoLabelsGrid.SetBinding(UIElement.VisibilityProperty, columnVisibilityBinding);

                labelTextBlock = new Label();
                AddUIElementToGrid(labelTextBlock, this.channelInfoLabelsGrid, 0, 0);
                labelTextBlock.Content = "Channels";
                labelTextBlock.Margin = new Thickness(0, 2, 10, 2);
                labelTextBlock.Padding = new Thickness(0, 1, 10, 1);
                // Hidden rather than Collapsed, so the empty caption still takes up layout space
                // and the labels grid keeps a first row the height of the header row in the values
                // grid.
                labelTextBlock.Visibility = Visibility.Hidden;

                borderTextBlock = new Border();
                AddUIElementToGrid(borderTextBlock, channelsGrid, 0, 0);
                Grid.SetColumnSpan(borderTextBlock, channelCount);
                borderTextBlock.SetResourceReference(Border.BackgroundProperty, "ImageInfoViewControl_TableHeader_Background");
                borderTextBlock.CornerRadius = new CornerRadius(4, 4, 0, 0);

                string[] names = channelInfos[0].Values.ToArray();
                int i = 0;
                for (; i < channelCount; i++)
                {
                    labelTextBlock = new Label();
                    AddUIElementToGrid(labelTextBlock, channelsGrid, i, 0);
                    labelTextBlock.Content = "Channel " + names[i];
                    labelTextBlock.Margin = new Thickness(0, 2, 10, 2);
                    labelTextBlock.Padding = new Thickness(8, 1, 6, 1);
                    labelTextBlock.Uid = labelTextBlock.Content + "_Label";
                }
            }

            // In multi-channel mode row 0 is the header, so data rows start at 1. With a single
            // channel, item 0 is drawn as an ordinary row, giving its one value a caption like any
            // other property.
            int firstRow = (isMultiChannel ? 1 : 0);

            for (int i = firstRow; i < rowCount; i++)
            {
                InfoViewItem infoViewItem = channelInfos[i];

                labelTextBlock = new Label();
                AddUIElementToGrid(labelTextBlock, this.channelInfoLabelsGrid, 0, i);
                labelTextBlock.Content = infoViewItem.LocalizedText;
                labelTextBlock.Margin = new Thickness(0, 2, 10, 2);
                labelTextBlock.Padding = new Thickness(0, 1, 10, 1);
                labelTextBlock.VerticalAlignment = VerticalAlignment.Top;
                labelTextBlock.Uid = infoViewItem.Uid + "_Label";

                // bind visibility of property so its row doesn't show, if it's chanel isn't displayed
                Binding visibilityBinding = new Binding("IsVisible");
                visibilityBinding.Source = infoViewItem;
                visibilityBinding.Converter = ValueConverters.BoolToVisibilityCollapsed;
                labelTextBlock.SetBinding(UIElement.VisibilityProperty, visibilityBinding);

                // The display channel settings are looked up only when the viewer's Data is an
                // ImageDocument. Otherwise channelCollection stays null and no editable text boxes
                // are created.
                ImageDocument imageDocument = InternalViewer.Data as ImageDocument;
                ChannelSettingCollection channelCollection = null;
                if (imageDocument != null)
                {
                    channelCollection =
                    imageDocument.Metadata.DisplaySetting.Channels;
                }

                // Values for this property, one per channel column. Each use below checks j
                // against items.Length, so a short list leaves trailing cells blank, or white in
                // the colour row.
                string[] items = infoViewItem.Values.ToArray();
                 
                for (int j = 0; j < channelCount; j++)
                {
                    // Name and description cells become editable only when a ChannelSetting exists
                    // at the same index. Otherwise they fall through to the final branch and show
                    // the item's plain value text.
                    if (infoViewItem.Uid == "ChannelName" && channelCollection != null && j < channelCollection.Count)
                    {
                        AddChannelTextBox("Name", i, j, isMultiChannel, channelCollection[j], visibilityBinding);
                    }
                    else if (infoViewItem.Uid == "ChannelDescription" && channelCollection != null && j < channelCollection.Count)
                    {
                        AddChannelTextBox("Description", i, j, isMultiChannel, channelCollection[j], visibilityBinding);
                    }
                    else if (infoViewItem.Uid == "ChannelColor")
                    {
                        Border colorBorder = new Border();
                        AddUIElementToGrid(colorBorder, channelsGrid, j, i);
                        // in case something went wrong we don't want an exception to be thrown
                        
                        if (j < items.Length)
                        {
                            // The invariant colour string is turned into a brush, with white as
                            // the fallback, and a missing value also gives white. A swatch is
                            // therefore always drawn for every channel column.
                            colorBorder.Background = PropertyConverter.GetBrushFromInvariantString(items[j], Brushes.White);
                        }
                        else
                        {
                            colorBorder.Background = Brushes.White;
                        }
                        colorBorder.BorderThickness = new Thickness(1);
                        colorBorder.SetResourceReference(Border.BorderBrushProperty, "ImageInfoViewControl_ChannelColour_BorderStroke");
                        colorBorder.Width = 40;
                        colorBorder.Height = 15;
                        colorBorder.Margin = (isMultiChannel)? new Thickness(4, 2, 4, 2) : new Thickness(0, 2, 0, 2);
                        colorBorder.HorizontalAlignment = HorizontalAlignment.Left;
                        colorBorder.SetBinding(UIElement.VisibilityProperty, visibilityBinding);

                        // draw red line inside white display rectangle if channel is beyond channel display limit
                        if (channelCollection != null && j < channelCollection.Count && channelCollection[j].ColorMode == ChannelColorModes.Limit)
                        {
                            // The swatch is 40 by 15, and the line runs from (0, 14) to (40, 0), a
                            // diagonal from the lower left to the upper right corner.
                            Line muteLine = new Line();
                            muteLine.X1 = 0;
                            muteLine.Y1 = 14; // 14 instead of 15 to get more visually appealing results
                            muteLine.X2 = 40;
                            muteLine.Y2 = 0;
                            muteLine.Stroke = Brushes.Red;
                            muteLine.StrokeThickness = 1;
                            muteLine.StrokeEndLineCap = PenLineCap.Triangle;
                            muteLine.StrokeStartLineCap = PenLineCap.Triangle;
                            muteLine.SetBinding(UIElement.VisibilityProperty, visibilityBinding);
                            
                            colorBorder.Child = muteLine;
                            // Limit mode replaces the channel colour set above with white, so the
                            // red diagonal is drawn on a white swatch.
                            colorBorder.Background = Brushes.White;
                        }
                    }
                    else
                    {
                        // Multi-channel tables use plain text blocks with Uids suffixed by the
                        // column index, so column 2's suffix is "2". A single channel gets one
                        // TextField that stretches across the filler column, using the bare Uid.
                        if (isMultiChannel)
                        {
                            valueTextBlock = new TextBlock();
                            AddUIElementToGrid(valueTextBlock, channelsGrid, j, i);
                            if (j < items.Length)
                            {
                                valueTextBlock.Text = items[j];
                            }
                            valueTextBlock.SetResourceReference(TextBlock.ForegroundProperty, "ImageInfoViewControl_TableEntries_Foreground");
                            valueTextBlock.Margin = new Thickness(0, 2, 6, 2);
                            valueTextBlock.Padding = new Thickness(8, 1, 6, 1);
                            valueTextBlock.Uid = infoViewItem.Uid + j.ToString();
                            valueTextBlock.SetBinding(UIElement.VisibilityProperty, visibilityBinding);
                        }
                        else
                        {
                            TextField valueTextField = new TextField();
                            AddUIElementToGrid(valueTextField, channelsGrid, j, i);
                            if (j < items.Length)
                            {
                                valueTextField.Content = items[j];
                            }
                            valueTextField.Padding = new Thickness(4, 1, 6, 1);
                            valueTextField.Margin = new Thickness(0, 2, 0, 2);
                            valueTextField.HorizontalAlignment = HorizontalAlignment.Stretch;
                            valueTextField.Uid = infoViewItem.Uid;
                            valueTextField.SetBinding(UIElement.VisibilityProperty, visibilityBinding);
                        }
                    }
                    // add border around cells
                    if (isMultiChannel)
                    {
                        borderTextBlock = new Border();
                        AddUIElementToGrid(borderTextBlock, channelsGrid, j, i);
                        // Only the first column gets a left edge, and every cell draws right and
                        // bottom edges. Neighbouring cells therefore share one line instead of
                        // doubling it.
                        borderTextBlock.BorderThickness = j == 0 ? new Thickness(1, 0, 1, 1) : new Thickness(0, 0, 1, 1);
                        borderTextBlock.SetResourceReference(Border.BorderBrushProperty, "ImageInfoViewControl_TableEntries_BorderStroke");
                        borderTextBlock.SetBinding(UIElement.VisibilityProperty, visibilityBinding);
                    }
                }
            }
        }

        /// <summary>
        /// Creates a text box bound to the named property of the given ChannelSetting, for example
        /// "Name" at column 1 with the Uid "Channel Name1". TextBox.Text binds two-way by default
        /// in WPF, so edits are written back to the channel setting.
        /// </summary>
        private void AddChannelTextBox(string bindingPath, int row, int column, bool isMultiChannel, ChannelSetting channelSetting, Binding visibilityBinding)
        {
            System.Windows.Controls.TextBox nameTextBox = new TextBox();
            AddUIElementToGrid(nameTextBox, this.channelsGrid, column, row);
            nameTextBox.Margin = isMultiChannel ? new Thickness(4, 2, 4, 2) : new Thickness(0, 2, 0, 2);
            nameTextBox.Padding = new Thickness(0, 1, 0, 1);
            nameTextBox.Uid = "Channel " + bindingPath + column;
            
            Binding textBinding = new Binding(bindingPath);
            textBinding.Source = channelSetting;
            nameTextBox.SetBinding(TextBox.TextProperty, textBinding);
            nameTextBox.SetBinding(UIElement.VisibilityProperty, visibilityBinding);

            Binding textBoxOpacityBinding = new Binding();
            // Walks up the visual tree to the first ancestor of this control's own type and reads
            // its IsViewControlReadOnly, so every channel text box follows the control's read-only
            // flag.
            textBoxOpacityBinding.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, this.GetType(), 1);
            textBoxOpacityBinding.Path = new PropertyPath("IsViewControlReadOnly");
            nameTextBox.SetBinding(TextBoxBase.IsReadOnlyProperty, textBoxOpacityBinding);
        }

        private void FillTracksGrid(Collection<InfoViewItem> trackInfos, Collection<InfoViewItem> channelInfos)
        {
            TextBlock valueTextBlock;
            Label labelTextBlock;
            Border borderTextBlock;

            int rowCount = 0;

            // Without an ImageDocument, no cells are filled, although BuildTracksGrid has already
            // created the rows and columns.
            ImageDocument imageDocument = InternalViewer.Data as ImageDocument;
            if (imageDocument == null)
                return;

            int trackCount = 1;
            DimensionTrackMetadataCollection tracksMetadata = null;
            int channelCount = Math.Max(1, channelInfos[0].Values.Count);
            // Tracks are read from the metadata only when there is more than one channel and the
            // image has tracks. Otherwise trackCount stays 1 and tracksMetadata stays null.
            if (channelCount > 1 && imageDocument.Metadata.Information.Image.Dimensions.HasTracks)
            {
                tracksMetadata = imageDocument.Metadata.Information.Image.Dimensions.Tracks;
                trackCount = tracksMetadata.Count;
                // A mismatch between the metadata track count and the header's value count is only
                // logged. Drawing continues with the metadata count, and the header names are
                // indexed with it.
                if (trackCount != Math.Max(1, trackInfos[0].Values.Count))
                {
                    LocalEventLog.Instance.Add(LocalEventType.InternalError, "Number of the metadata tracks differs from the InfoView tracks collection.");
                }
            }

            // Clamping to the channel count keeps the number of track cells no larger than the
            // number of channel columns that BuildTracksGrid created.
            if (trackCount > channelCount)
            {
                trackCount = channelCount;
            }

            // isMultiTrack can only be true when the metadata branch above ran, so tracksMetadata
            // is non-null wherever the multi-track code below reads it.
            bool isMultiTrack = trackCount > 1;
            rowCount = trackInfos.Count;

            if (isMultiTrack)
            {
                // bind visibility of tracks group label and border to first track infos, which includes all of them...
                // therefore the other elements can be bound to the property of one of its children
                Binding columnVisibilityBinding = new Binding("IsVisible");
                columnVisibilityBinding.Source = trackInfos[0];
                columnVisibilityBinding.Converter = ValueConverters.BoolToVisibilityCollapsed;

                this.tracksGrid.SetBinding(UIElement.VisibilityProperty, columnVisibilityBinding);
                this.trackInfoLabelsGrid.SetBinding(UIElement.VisibilityProperty, columnVisibilityBinding);

                // tracks group label
                labelTextBlock = new Label();
                AddUIElementToGrid(labelTextBlock, this.trackInfoLabelsGrid, 0, 0);
                labelTextBlock.Content = "Tracks";
                labelTextBlock.Margin = new Thickness(0, 2, 10, 2);
                labelTextBlock.Padding = new Thickness(0, 1, 10, 1);
                labelTextBlock.Visibility = Visibility.Hidden;

                // tracks group border
                borderTextBlock = new Border();
                AddUIElementToGrid(borderTextBlock, tracksGrid, 0, 0);
                borderTextBlock.SetResourceReference(Border.BackgroundProperty, "ImageInfoViewControl_TableHeader_Background");
                borderTextBlock.CornerRadius = new CornerRadius(4, 4, 0, 0);
                Grid.SetColumnSpan(borderTextBlock, channelCount);

                string[] names = trackInfos[0].Values.ToArray();
                int columnIndex = 0;
                for (int i = 0; i < trackCount; i++)
                {
                    // Each track spans as many columns as it has channel references, with 1 as the
                    // fallback. For example, a first track with two channels and a second with one
                    // place their labels at column 0 spanning 2, and at column 2 spanning 1.
                    int channelRefCount = i < tracksMetadata.Count ? tracksMetadata[i].ChannelRefs.Count : 1;

                    labelTextBlock = new Label();
                    AddUIElementToGrid(labelTextBlock, tracksGrid, columnIndex, 0);
                    Grid.SetColumnSpan(labelTextBlock, channelRefCount);
                    labelTextBlock.Content = "Track " + (i < names.Length ? names[i] : string.Empty);
                    labelTextBlock.Margin = new Thickness(0, 2, 10, 2);
                    labelTextBlock.Padding = new Thickness(8, 1, 6, 1);
                    labelTextBlock.Uid = labelTextBlock.Content + "_Label";
                    if (channelRefCount > 1)
                    {
                        labelTextBlock.HorizontalAlignment = HorizontalAlignment.Center;
                    }

                    // The running column index is advanced by the span, so the next track starts
                    // right after the channels of the previous one.
                    columnIndex += channelRefCount;
                }
            }

            int firstRow = (isMultiTrack ? 1 : 0);

            for (int i = firstRow; i < rowCount; i++)
            {
                InfoViewItem infoViewItem = trackInfos[i];

                // bind visibility of property row so it doesn't show, if it's channel isn't displayed
                Binding visibilityBinding = new Binding("IsVisible");
                visibilityBinding.Source = infoViewItem;
                visibilityBinding.Converter = ValueConverters.BoolToVisibilityCollapsed;

                labelTextBlock = new Label();
                AddUIElementToGrid(labelTextBlock, this.trackInfoLabelsGrid, 0, i);
                labelTextBlock.Content = infoViewItem.LocalizedText;
                labelTextBlock.Margin = new Thickness(0, 2, 10, 2);
                labelTextBlock.Padding = new Thickness(0, 1, 10, 1);
                labelTextBlock.VerticalAlignment = VerticalAlignment.Top;
                labelTextBlock.Uid = infoViewItem.Uid + "_Label";
                labelTextBlock.SetBinding(UIElement.VisibilityProperty, visibilityBinding);

                string[] items = infoViewItem.Values.ToArray();

                // Value cells use the same span and column stepping as the header labels, so each
                // track's value sits under its own header label.
                if (isMultiTrack)
                {
                    int columnIndex = 0;
                    for (int j = 0; j < trackCount; j++)
                    {
                        int channelRefCount = j < tracksMetadata.Count ? tracksMetadata[j].ChannelRefs.Count : 1;

                        valueTextBlock = new TextBlock();
                        AddUIElementToGrid(valueTextBlock, this.tracksGrid, columnIndex, i);
                        Grid.SetColumnSpan(valueTextBlock, channelRefCount);
                        if (j < items.Length)
                        {
                            valueTextBlock.Text = items[j];
                        }
                        valueTextBlock.SetResourceReference(TextBlock.ForegroundProperty, "ImageInfoViewControl_TableEntries_Foreground");
                        valueTextBlock.Margin = new Thickness(0, 2, 6, 2);
                        valueTextBlock.Padding = new Thickness(8, 1, 6, 1);
                        valueTextBlock.Uid = infoViewItem.Uid + columnIndex.ToString();
                        valueTextBlock.SetBinding(UIElement.VisibilityProperty, visibilityBinding);
                        if (channelRefCount > 1)
                        {
                            valueTextBlock.HorizontalAlignment = HorizontalAlignment.Center;
                        }
                        
                        borderTextBlock = new Border();
                        AddUIElementToGrid(borderTextBlock, tracksGrid, columnIndex, i);
                        Grid.SetColumnSpan(borderTextBlock, channelRefCount);
                        // The left edge depends on the column index rather than the track index,
                        // so only the cell starting at column 0 draws it, whatever its span.
                        borderTextBlock.BorderThickness = columnIndex == 0 ? new Thickness(1, 0, 1, 1) : new Thickness(0, 0, 1, 1);
                        borderTextBlock.SetResourceReference(Border.BorderBrushProperty, "ImageInfoViewControl_TableEntries_BorderStroke");
                        borderTextBlock.SetBinding(UIElement.VisibilityProperty, visibilityBinding);

                        columnIndex += channelRefCount;
                    }
                }
                else
                {
                    // With a single track there is no header row, and the first value, if any,
                    // fills the one stretching field in column 0.
                    TextField valueTextField = new TextField();
                    AddUIElementToGrid(valueTextField, this.tracksGrid, 0, i);
                    if (items.Length > 0)
                    {
                        valueTextField.Content = items[0];
                    }
                    valueTextField.Padding = new Thickness(4, 1, 6, 1);
                    valueTextField.Margin = new Thickness(0, 2, 0, 2);
                    valueTextField.HorizontalAlignment = HorizontalAlignment.Stretch;
                    valueTextField.Uid = infoViewItem.Uid;
                    valueTextField.SetBinding(UIElement.VisibilityProperty, visibilityBinding);
                }
            }
        }

        private void InitializeStatusBarDataSources()
        {
            if (ApplicationContext.Current != null)
            {
                // Both lookups go through the object namespace dictionary by name. The as-casts
                // leave a field null when the entry is not an IDataSource.
                this.statusBarPixelPositionX = ObjectNamespaceDictionary.Instance["StatusBar.PixelPositionX"] as IDataSource;
                this.statusBarPixelPositionY = ObjectNamespaceDictionary.Instance["StatusBar.PixelPositionY"] as IDataSource;
            }
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible)
            {
                // binding visual of first canvas to image adorner control
                BindingOperations.ClearBinding(imagePane, ContentControl.ContentProperty);
                // The binding is cleared and then set again, so showing the control always
                // attaches a fresh binding of imagePane's content to the Visual property of its
                // data context.
                BindingOperations.SetBinding(imagePane, ContentControl.ContentProperty, new Binding("Visual"));
            }
            else
            {
                // clear any binding due to possible long life objects
                BindingOperations.ClearBinding(imagePane, ContentControl.ContentProperty);
            }
        }

        private void OnMouseMoveImagePane(object sender, MouseEventArgs args)
        {
            FrameworkElement rendererControl = imagePane;
            // The position is taken relative to imagePane, so it is in the pane's
            // device-independent units before zoom is applied.
            Point position = Mouse.GetPosition(rendererControl);

            if (InternalViewer == null)
            {
                return;
            }

            if (position.X > 0 && position.X < imagePane.Width)
            {
                // Dividing by the zoom converts a screen offset into an image pixel coordinate.
                // For example, 300 units at a zoom of 2 give pixel 150.
                this.pixelPositionInfo.SetX((position.X) / InternalViewer.Zoom);
            }
            if (this.statusBarPixelPositionX != null)
            {
                // The cast truncates toward zero, so 150.7 is reported to the status bar as 150.
                this.statusBarPixelPositionX.Int32Value = (int)this.pixelPositionInfo.X;
            }

            if (position.Y > 0 && position.Y < imagePane.Height)
            {
                this.pixelPositionInfo.SetY((position.Y) / InternalViewer.Zoom);
            }
            if (this.statusBarPixelPositionY != null)
            {
                this.statusBarPixelPositionY.Int32Value = (int)this.pixelPositionInfo.Y;
            }
        }

        private void OnSelectedMetadataNodeChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (InternalViewer != null)
                InternalViewer.SelectedMetadataNode = treeview.SelectedItem as XElement;
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            SetScrollViewerMargin();
        }

        private void SetScrollViewerMargin()
        {
            // both the expander border width and the size of the scrollbar should be added
            // here to compensate for both the scrollbar and the panel
            int scrollbarWidth = 80;
            int expanderBorderWidth = 10;

            // The threshold is 7 × 80 = 560. A control 500 wide gets a right margin of 10, and one
            // 600 wide gets a right margin of 80.
            if (ActualWidth < 7*scrollbarWidth)
            {
                scrollViewer.Margin = new Thickness(5, 0, expanderBorderWidth, 0);
            }
            else
            {
                scrollViewer.Margin = new Thickness(5, 0, scrollbarWidth, 0);
            }
        }

        private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            IInputElement relativeTo = this;
            // The hit test runs at the mouse position relative to this control to find the visual
            // under the pointer.
            HitTestResult htr = VisualTreeHelper.HitTest(this, Mouse.GetPosition(relativeTo));
            Visual hit = htr.VisualHit as Visual;
            if (ExtendedVisualTreeHelper.FindVisualParent(hit, typeof(TextBox)) != null)
            {
                // A wheel turn over a TextBox is left unhandled, so it continues routing to the
                // text box instead of scrolling the panel.
                e.Handled = false;
                return;
            }

            double currentOffset = scrollViewer.VerticalOffset;
            // In WPF, Delta is positive when the wheel turns away from the user, typically 120 per
            // notch. Subtracting it moves the offset up by 120 units per notch, and turning the
            // wheel toward the user scrolls down.
            scrollViewer.ScrollToVerticalOffset(currentOffset - e.Delta);
            e.Handled = true;
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (!this.IsFocused)
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    // Ctrl+S while a child holds focus moves focus backwards. A focused channel
                    // text box then loses focus, and under WPF's default LostFocus update trigger
                    // its text is written to the bound ChannelSetting.
                    if (Keyboard.IsKeyDown(Key.S))
                    {
                        this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                    }
                }
            }
        }

        private void OnEditScalingClick(object sender, RoutedEventArgs e)
        {
            if (InternalViewer == null)
            {
                return;
            }

            TypeInformation textEditTypeInfo = null;
            // The dialog is fetched by its registered name along with its type information. The
            // same type information is then passed back to WindowManager.Show, and the dialog gets
            // a new ScalingDialogViewModel over the current viewer as its data context.
            ScalingDialogWindow scalingDialogWindow = WindowManager.GetWindow("ScalingDialog", out textEditTypeInfo) as ScalingDialogWindow;
            scalingDialogWindow.DataContext = new ScalingDialogViewModel(InternalViewer);
            WindowManager.Show(scalingDialogWindow, textEditTypeInfo);
        }

        private void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            ImageInfoViewControl imageInfoViewControl = sender as ImageInfoViewControl;
            if (imageInfoViewControl != null && imageInfoViewControl.Viewer != null)
            {
                // Removing the handler before adding it again means OnViewerChanged and repeated
                // Loaded events cannot attach it twice and trigger duplicate rebuilds.
                imageInfoViewControl.Viewer.PropertyChanged -= OnViewPropertyChanged;
                imageInfoViewControl.Viewer.PropertyChanged += OnViewPropertyChanged;

                imageInfoViewControl.UpdateChannelsGrid();
                imageInfoViewControl.UpdateTracksGrid();
            }
        }

        private void OnUnloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            ImageInfoViewControl imageInfoViewControl = sender as ImageInfoViewControl;
            if (imageInfoViewControl != null && imageInfoViewControl.Viewer != null)
            {
                // Detached on unload so the view model stops triggering grid rebuilds for a
                // control that is out of the tree. OnLoaded attaches the handler again.
                imageInfoViewControl.Viewer.PropertyChanged -= OnViewPropertyChanged;
            }
        }

        private void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Moves keyboard focus to this control as the context menu opens.
            this.Focus();
        }

        private void ExpandTreeView_ButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // Expanding runs over the whole metadata tree. Both buttons share ExpandTreeView and
            // differ only in the flag they pass.
            ExpandTreeView(treeview, true);
        }

        private void CollapseTreeView_ButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            ExpandTreeView(treeview, false);
        }
        #endregion
    }
}
