using Zenlelio.Micro;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Printing;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Zenlelio.Micro.Analyzing.InteractiveMeasurement;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using DocumentContainerArea = Zenlelio.Micro.Application.DocumentContainerArea;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.View;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Reflection;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace CyriTix.ViewModels
{
    /// <summary>View model for gallery view.</summary>
    [DataContextEntry("ImageGalleryViewModel")]
    public class ImageGalleryViewModel : ImageViewModel, IFontSelectorData
    {
        #region Subclasses

        /// <summary>
        /// Holds the grid state that layout, render, hit testing and image creation all read: which
        /// dimensions lie on the column and row axes, how many cells each axis has, the total item
        /// count and, when a step or range subset is active, the index subset that maps a cell's
        /// position to the dimension index it shows. In the one-dimensional case UpdateGeometry
        /// overwrites ColumnCount and RowCount with the wrapped layout, so there ItemCount, not
        /// their product, is the number of images drawn.
        /// </summary>
        private sealed class SubsetDefinition
        {
            #region Constructors

            /// <summary>
            /// Starts with channels as columns and no row dimension, a one-dimensional channel
            /// strip; Is2Dimensional stays false until UpdateSubsetDefinition derives it from both
            /// axes.
            /// </summary>
            public SubsetDefinition()
            {
                ColumnDimension = ColumnDimensionDefault;
                RowDimension = RowDimensionDefault;
            }

            #endregion //Constructors

            #region Properties

            /// <summary>
            /// Shared defaults applied by the constructor above.
            /// </summary>
            public static readonly ImageDimension ColumnDimensionDefault = ImageDimension.C;
            public static readonly ImageDimension RowDimensionDefault = ImageDimension.None;

            /// <summary>
            /// Unknown on an axis means that axis is unused; both axes set makes the grid
            /// two-dimensional.
            /// </summary>
            public ImageDimension ColumnDimension { get; set; }
            public ImageDimension RowDimension { get; set; }

            /// <summary>
            /// Cell counts per axis; the subset-mode update methods set them from the dimension
            /// size or from the number of indices in the active subset, and neither includes the
            /// extra merged-channel cell.
            /// </summary>
            public int ColumnCount { get; set; }
            public int RowCount { get; set; }
            /// <summary>
            /// Product of the two counts, recomputed by
            /// UpdateSubsetDefinitionDependingOnSubsetMode; the one-dimensional layout and render
            /// use it as the number of images, adding one for the merged item.
            /// </summary>
            public int ItemCount { get; set; }
            public bool Is2Dimensional { get; set; }

            /// <summary>
            /// Null when the axis shows every index; otherwise
            /// ConvertRelativeSubsetIndexToDimensionIndex uses it to map a cell position to the
            /// dimension index it shows, and AddSelectionToDimensionSubsets reads its first
            /// interval's increment.
            /// </summary>
            public SubsetInfo.DimensionIndexSubset ColumnIndexSubset { get; set; }
            public SubsetInfo.DimensionIndexSubset RowIndexSubset { get; set; }

            #endregion //Properties
        }

        /// <summary>
        /// Read-only pair of column and row dimensions passed from setters and event handlers into
        /// SetGalleryAxisDimensions, which stores it and applies it through
        /// UpdateGalleryDimensions. The parameterless form gives channels as columns and leaves the
        /// row at the enum's default value.
        /// </summary>
        private sealed class AxisDimensions
        {
            #region Constructors

            public AxisDimensions()
            {
            }

            public AxisDimensions(ImageDimension columnDimension, ImageDimension rowDimension)
            {
                this.columnDimension = columnDimension;
                this.rowDimension = rowDimension;
            }

            #endregion //Constructors

            #region Properties

            public ImageDimension ColumnDimension
            {
                get { return columnDimension; }
            }

            public ImageDimension RowDimension
            {
                get { return rowDimension; }
            }

            #endregion //Properties

            #region Fields

            private ImageDimension columnDimension = ImageDimension.C;
            private ImageDimension rowDimension;

            #endregion //Fields
        }

        /// <summary>
        /// One cached thumbnail: the bitmap drawn for a gallery cell, the key of the bounds it
        /// shows, the pixel extent it was made for, the scale from image pixels to bitmap pixels,
        /// and a last-access time used for eviction. Each item owns its own cancellation source, so
        /// a new fill for the same item can stop the previous one without touching other items.
        /// </summary>
        private sealed class VisualCacheItem
        {
            #region Public

            /// <summary>
            /// Cancels whatever fill is still running with the current token and swaps in a fresh
            /// source, so the next fill started with CancellationToken is not born cancelled.
            /// </summary>
            public void CancelLastOperation()
            {
                cancellationTokenSource.Cancel();
                cancellationTokenSource = new System.Threading.CancellationTokenSource();
            }

            #endregion //Public

            #region Properties

            /// <summary>
            /// Token of the current source; a fill started with it stops when CancelLastOperation
            /// runs.
            /// </summary>
            public System.Threading.CancellationToken CancellationToken
            {
                get { return cancellationTokenSource.Token; }
            }

            /// <summary>
            /// Key built from the cloned bounds by GetKey; together with Extent it decides whether
            /// TryFind can reuse this item.
            /// </summary>
            internal string Key { get; set; }
            /// <summary>
            /// Larger of the requested bitmap width and height, in screen pixels, at the time the
            /// item was created.
            /// </summary>
            internal int Extent { get; set; }
            /// <summary>
            /// UTC time of the last hit or region update; DateTimeComparer sorts by it so TryFind
            /// evicts the least recently used items first.
            /// </summary>
            internal DateTime LastAccess { get; set; }
            internal WriteableBitmap Bitmap { get; set; }
            /// <summary>
            /// Image bounds the bitmap shows, recorded once when it is first built;
            /// UpdateBitmapSourceAsync maps changed image regions through these bounds and Scale
            /// into bitmap pixels.
            /// </summary>
            internal SubsetBounds Bounds { get; set; }
            internal double Scale { get; set; }

            #endregion //Properties

            #region Fields

            private System.Threading.CancellationTokenSource cancellationTokenSource = new System.Threading.CancellationTokenSource();

            #endregion //Fields
        }

        /// <summary>
        /// Size-limited, least-recently-used store of thumbnail bitmaps keyed by bounds and extent.
        /// GetBitmapSourceAsync returns a cached bitmap or creates an empty one and fills it in the
        /// background; UpdateCacheBitmaps and UpdateWriteableBitmapAsync re-render only the parts
        /// of cached bitmaps that a data change touched. Clear cancels pending region fills through
        /// a cache-wide cancellation source and drops every item.
        /// </summary>
        private sealed class VisualCache
        {
            #region Constants

            /// <summary>
            /// Budget in square pixels of extent: TryFind allows MaxCacheSize / (extent * extent)
            /// items, so 50,000,000 / (500 * 500) = 200 thumbnails of extent 500, or 12 of extent
            /// 2000.
            /// </summary>
            private const int MaxCacheSize = 50000000;

            #endregion //Constants

            #region Properties

            /// <summary>
            /// Re-entrancy flag: while Clear is running, a second Clear and any UpdateCacheBitmaps
            /// call return without doing anything.
            /// </summary>
            private bool Cachelock { get; set; }

            #endregion //Properties

            #region Internal

            /// <summary>
            /// Turning the cache off also clears it; while off, TryFind hands out throwaway items
            /// that are never stored, so every render builds new bitmaps.
            /// </summary>
            internal bool IsEnabled
            {
                get
                {
                    return enabled;
                }
                set
                {
                    enabled = value;
                    if (!enabled)
                    {
                        Clear();
                    }
                }
            }

            /// <summary>
            /// Event that Render resets when a pass starts and sets again after its drawing is
            /// done.
            /// </summary>
            internal System.Threading.ManualResetEvent UpdateStart
            {
                get
                {
                    return updateStartEvent;
                }
            }

            #endregion //Internal

            #region Public

            /// <summary>
            /// Returns a bitmap for the given bounds at the given scale. A hit in TryFind returns
            /// the stored bitmap as it is, even while its fill is still running; otherwise a new
            /// Bgra32 bitmap of bounds size times scale is created, stored on the item and returned
            /// at once while DisplayPixelCreator writes pixels into it in the background. Every
            /// written block calls action(false), which Render passes as Redraw to schedule a
            /// repaint. Returns null only while the cache-wide source is cancelled, which within
            /// this class happens inside Clear.
            /// </summary>
            public BitmapSource GetBitmapSourceAsync(DisplaySetting displaySetting, ImageAccessor imageAccessor, SubsetBounds bounds, double scale, int requiredExtent, Action<bool> action)
            {
                if (cancellationTokenSource.IsCancellationRequested)
                {
                    return null;
                }

                // Bounds and display setting are cloned because Render reuses and moves one
                // SubsetBounds for every cell while the background fill for this cell still reads
                // them.
                bounds = bounds.Clone();
                displaySetting = displaySetting.Clone();
                string key = bounds.GetKey(true);

                VisualCacheItem cacheItem = TryFind(key, requiredExtent);

                // A stored bitmap is returned without comparing its scale; a match in TryFind
                // already guarantees its extent is close to the requested one.
                if (cacheItem.Bitmap != null)
                {
                    return cacheItem.Bitmap;
                }

                // Bounds and Scale are recorded only on first use, so later region updates map
                // through the values the bitmap was actually created with.
                if (cacheItem.Bounds == null)
                {
                    cacheItem.Bounds = bounds;
                    cacheItem.Scale = scale;
                }

                // Stops any earlier fill still writing into this item before the new one starts.
                cacheItem.CancelLastOperation();

                // Rounded bitmap size: bounds of 1000 x 500 pixels at scale 0.2 give a 200 x 100
                // bitmap.
                int width = (int)(bounds.SizeX * scale + 0.5);
                int height = (int)(bounds.SizeY * scale + 0.5);

                Int32Rect rect = new Int32Rect(0, 0, width, height);

                WriteableBitmap writeableBitmap = new WriteableBitmap(width, height, 96, 96, PixelFormats.Bgra32, null);
                // Each pixel callback hands the write to the bitmap's dispatcher, because a
                // WriteableBitmap may only be modified on the thread that created it, which is the
                // render thread here.
                DisplayPixelCreator.UpdatePixelsAsync(
                    new byte[1],
                    rect,
                    imageAccessor,
                    displaySetting,
                    (Int32Rect updateRect, Array pixels, int stride, int offset) =>
                    {
                        if (writeableBitmap.Dispatcher != null)
                        {
                            writeableBitmap.Dispatcher.Invoke(() =>
                                {
                                    writeableBitmap.WritePixels(updateRect, pixels, stride, 0);
                                    if (action != null)
                                    {
                                        action(false);
                                    }
                                });
                        }
                    },
                    cacheItem.CancellationToken,
                    EndUpdate);
                // The bitmap is stored and returned before its fill completes; Render draws it
                // partly filled and the repaint scheduled through Redraw shows the rest.
                cacheItem.Bitmap = writeableBitmap;
                return cacheItem.Bitmap;
            }

            #endregion //Public

            #region Private

            /// <summary>
            /// Finds a reusable item or registers a new one under the key. When the cache is
            /// disabled, or the extent is under 2 pixels, a fresh item outside the cache is
            /// returned and nothing is stored. Before the lookup the cache is trimmed to
            /// MaxCacheSize / extent squared items by dropping the least recently used ones.
            /// </summary>
            private VisualCacheItem TryFind(string key, int requiredExtent)
            {
                if (!enabled)
                {
                    return new VisualCacheItem();
                }

                if (requiredExtent < 2)
                {
                    return new VisualCacheItem();
                }

                // Example: requiredExtent 1000 allows 50,000,000 / 1,000,000 = 50 items; with 53
                // cached, the three with the oldest LastAccess are removed from a sorted copy.
                int maxCachedImages = MaxCacheSize / (requiredExtent * requiredExtent);
                if (cacheItems.Count > maxCachedImages)
                {
                    VisualCacheItem[] sortedCacheItems = cacheItems.ToArray();
                    Array.Sort(sortedCacheItems, new DateTimeComparer());
                    for (int i = 0; i < sortedCacheItems.Length && cacheItems.Count > maxCachedImages; i++)
                    {
                        cacheItems.Remove(sortedCacheItems[i]);
                    }
                }

                // Reuse needs the same key and a cached extent from the requested extent up to
                // just under five times it: an item made at extent 1000 serves requests from 201
                // to 1000, while a request of 200 or of 1001 creates a new item.
                foreach (VisualCacheItem cacheItem in cacheItems)
                {
                    if (cacheItem.Key == key
                    && cacheItem.Extent >= requiredExtent
                    && cacheItem.Extent / 5 < requiredExtent)
                    {
                        cacheItem.LastAccess = System.DateTime.UtcNow;

                        return cacheItem;
                    }
                }

                // A miss registers an item with only key and extent; the caller fills in Bounds,
                // Scale and Bitmap right after.
                var newItem = new VisualCacheItem();
                newItem.Key = key;
                newItem.Extent = requiredExtent;
                cacheItems.Add(newItem);

                newItem.LastAccess = System.DateTime.UtcNow;

                return newItem;
            }

            #endregion //Private

            #region Internal

            /// <summary>
            /// Cancels region fills that use the cache-wide token, drops all items and installs a
            /// new source so later work is not born cancelled; the lock makes a nested Clear a
            /// no-op.
            /// </summary>
            internal void Clear()
            {
                if (Cachelock)
                {
                    return;
                }
                Cachelock = true;
                try
                {
                    cancellationTokenSource.Cancel();
                    cacheItems.Clear();
                    cancellationTokenSource = new System.Threading.CancellationTokenSource();
                }
                finally
                {
                    Cachelock = false;
                }
            }

            /// <summary>
            /// Calls writeUpdatePixels for each cached item whose bounds overlap the changed
            /// bounds, passing the overlap, and marks the item as used. Skipped entirely while
            /// Clear holds the lock.
            /// </summary>
            internal void UpdateCacheBitmaps(SubsetBounds updateBounds, Action<VisualCacheItem, SubsetBounds> writeUpdatePixels)
            {
                if (Cachelock)
                {
                    return;
                }

                foreach (VisualCacheItem cacheItem in cacheItems)
                {
                    // The overlap is computed on a clone so the item's own bounds stay intact; an
                    // empty overlap, total size 0, skips the item.
                    SubsetBounds intersection = cacheItem.Bounds.Clone();
                    intersection.Intersect(updateBounds);
                    if (intersection.GetTotalSize() == 0)
                    {
                        continue;
                    }

                    writeUpdatePixels(cacheItem, intersection);
                    cacheItem.LastAccess = System.DateTime.UtcNow;
                }
            }

            /// <summary>
            /// Re-renders one rectangle of a cached bitmap from a given accessor in the background;
            /// an empty rectangle does nothing. The write callback re-checks Bitmap on the
            /// dispatcher before writing, and completion calls action, which is Redraw, to schedule
            /// a repaint. These fills use the cache-wide token, so Clear stops them.
            /// </summary>
            internal void UpdateWriteableBitmapAsync(VisualCacheItem cacheItem, DisplaySetting displaySetting, ImageAccessor imageAccessor, Int32Rect updateRect, Action<bool> action)
            {
                if (updateRect.Height == 0 || updateRect.Width == 0)
                {
                    return;
                }
                DisplayPixelCreator.UpdatePixelsAsync(
                    new byte[1],
                    updateRect,
                    imageAccessor,
                    displaySetting,
                    (Int32Rect rect, Array updatePixels, int stride, int bounds) =>
                    {
                        if (cacheItem.Bitmap != null && cacheItem.Bitmap.Dispatcher != null)
                        {
                            cacheItem.Bitmap.Dispatcher.Invoke(() =>
                                {
                                    if (cacheItem.Bitmap != null)
                                    {
                                        cacheItem.Bitmap.WritePixels(rect, updatePixels, stride, 0);
                                    }
                                });
                        }
                    },
                    cancellationTokenSource.Token,
                    action);
            }

            #endregion //Internal

            #region Private

            private void EndUpdate(bool wasCanceled)
            {
            }

            #endregion //Private

            #region Fields

            /// <summary>
            /// Cache-wide cancellation source: checked by GetBitmapSourceAsync, handed to region
            /// updates, cancelled and replaced by Clear.
            /// </summary>
            private System.Threading.CancellationTokenSource cancellationTokenSource = new System.Threading.CancellationTokenSource();
            private bool enabled = true;
            /// <summary>
            /// Items in insertion order; TryFind sorts a ToArray copy by LastAccess for eviction
            /// instead of reordering the collection.
            /// </summary>
            private SynchronizedCollection<VisualCacheItem> cacheItems = new SynchronizedCollection<VisualCacheItem>();
            /// <summary>
            /// Created unsignalled; Render resets it at the start of a pass and sets it after
            /// drawing.
            /// </summary>
            private System.Threading.ManualResetEvent updateStartEvent = new System.Threading.ManualResetEvent(false);

            #endregion //Fields
        }

        /// <summary>
        /// Panel whose OnRender hands all drawing to the owning view model's Render. The owner is
        /// held through a WeakReference, so the panel alone does not keep the view model alive;
        /// once the owner is collected, rendering draws nothing.
        /// </summary>
        private class GalleryRenderPanel : Panel
        {
            #region Constructors

            public GalleryRenderPanel()
            {
                // A first render is requested once the panel is loaded, so the gallery appears
                // even if nothing else invalidated it.
                this.Loaded += new RoutedEventHandler(OnLoaded);
            }

            #endregion //Constructors

            #region Properties

            internal WeakReference Owner { get; set; }

            #endregion //Properties

            #region Protected & internal

            protected internal void Invalidate()
            {
                this.InvalidateVisual();
            }

            /// <summary>
            /// Invalidate and InvalidateVisual lead WPF to call this on the UI thread with a fresh
            /// DrawingContext; everything drawn comes from ImageGalleryViewModel.Render.
            /// </summary>
            protected override void OnRender(DrawingContext drawingContext)
            {
                var target = Owner.Target as ImageGalleryViewModel;
                if (target != null)
                {
                    target.Render(drawingContext);
                }
            }

            #endregion //Protected & internal

            #region Private

            private void OnLoaded(object sender, RoutedEventArgs e)
            {
                this.InvalidateVisual();
            }

            #endregion //Private
        }

        /// <summary>
        /// Orders cache items by LastAccess, oldest first, for the eviction loop in TryFind.
        /// </summary>
        private sealed class DateTimeComparer : Comparer<VisualCacheItem>
        {
            public override int Compare(VisualCacheItem x, VisualCacheItem y)
            {
                return x.LastAccess.CompareTo(y.LastAccess);
            }
        }

        #endregion //Subclasses

        #region Constants

        /// <summary>Constant string for selection subset creation mode.</summary>
        public const string CreationModeSelectionSubset = "SelectionSubset";

        /// <summary>Constant string for range subset creation mode.</summary>
        public const string CreationModeRangeSubset = "RangeSubset";

        /// <summary>Constant string for gallery view creation mode.</summary>
        public const string CreationModeGalleryView = "GalleryView";

        /// <summary>Constant string for single image creation mode.</summary>
        public const string CreationModeSingleImage = "SingleImage";

        /// <summary>Constant string for time lapse creation mode.</summary>
        public const string CreationModeTimeLapse = "TimeLapse";
        
        /// <summary>Constant string for z-stack creation mode.</summary>
        public const string CreationModeZStack = "ZStack";

        #endregion //Constants

        #region Constructors

        /// <summary>Constructor.</summary>
        public ImageGalleryViewModel()
            : base(false)
        {
            // The panel receives a weak back-reference so its OnRender can reach Render without
            // the panel keeping this view model alive.
            SetViewerSubType("Gallery");
            panel.Owner = new WeakReference(this);
            SetZoomRange(0.2, 10);
            // The ruler margin, 70 left and 30 top, is the starting margin; the new
            // SubsetDefinition is one-dimensional, so the check below sets the margin back to zero
            // at once.
            margin = marginForRuler;
            // Pipe-delimited list read by CanSetModeDrawOverlay; every name is matched with a pipe
            // on both sides.
            EnabledTools = "|FrequentAnnotationsGraphics|ScaleBarGraphics|";
            // ZoomRectangle is not among the initial capabilities; OnIsInnerZoomChanged adds and
            // removes it as inner zoom is toggled.
            SetCapabilities(
                ImageViewModel.ViewCapabilities.InnerZoom |
                ImageViewModel.ViewCapabilities.Pan |
                ImageViewModel.ViewCapabilities.ChangeInterpolation |
                ImageViewModel.ViewCapabilities.RangeIndicator);

            if (!subsetDefinition.Is2Dimensional)
            {
                margin = new Thickness(0, 0, 0, 0);
            }

            AllowFollowAcquisition = true;
        }

        #endregion //Constructors

        #region Properties

        /// <summary>Gets the render panel.</summary>
        public Panel Panel
        {
            // The same GalleryRenderPanel for the life of the view model; RecalcVisualCore
            // installs it as the visual.
            get
            {
                return panel;
            }
        }

        /// <summary>Gets the selected items.</summary>
        public ReadOnlyCollection<ImageGalleryItem> SelectedItems
        {
            // Read-only wrapper over the current selection list.
            get { return selectedItems.AsReadOnly(); }
        }

        /// <summary>Gets the dimension combinations.</summary>
        public ObservableCollection<ImageGalleryDimension> DimensionCombinations
        {
            // Filled by GetGalleryDimensionCombinations; a change of an entry's selection reaches
            // GalleryDimension_PropertyChanged.
            get { return dimensionCombinations; }
        }

        /// <summary>Gets the dimension list items.</summary>
        public MetadataListItemCollection DimensionsListItems
        {
            // Axis choices for the UI: None plus every document dimension with more than one
            // index, built by GetGalleryDimensionsForAxes.
            get { return dimensionsListItems; }
        }

        /// <summary>Gets or sets the selected column dimension.</summary>
        public ImageDimension SelectedColumnDimension
        {
            get
            {
                return selectedColumnDimension;
            }

            set
            {
                // Picking the dimension that is already on the row axis counts as a swap request:
                // SwapXYAxis is toggled and the method returns, so the swap, not this setter,
                // applies the value.
                if (selectedColumnDimension != value)
                {
                    if (value == selectedRowDimension && !axisDimensionsLock)
                    {
                        SwapXYAxis = !swapXYAxis;
                        return;
                    }

                    selectedColumnDimension = value;

                    OnPropertyChanged(() => SelectedColumnDimension);
                    OnPropertyChanged(() => IsSubsetSelectionAvailableForColumn);

                    // Under axisDimensionsLock the call comes from UpdateGalleryDimensions, which
                    // applies the axes itself; only outside the lock are subset settings reset and
                    // the new pair applied.
                    if (!axisDimensionsLock)
                    {
                        // Subset settings are reset before applying the axes because a step or
                        // range chosen for the previous dimension does not fit the new one.
                        ResetColumnSubsetProperties();
                        SetGalleryAxisDimensions(new AxisDimensions(value, selectedRowDimension));
                    }
                }
            }
        }

        /// <summary>Gets or sets the selected row dimension.</summary>
        public ImageDimension SelectedRowDimension
        {
            get
            {
                return selectedRowDimension;
            }

            set
            {
                // Mirror of the column setter: choosing the column's dimension swaps the axes
                // instead of storing the value.
                if (selectedRowDimension != value)
                {
                    if (value == selectedColumnDimension && !axisDimensionsLock)
                    {
                        SwapXYAxis = !swapXYAxis;
                        return;
                    }

                    selectedRowDimension = value;

                    OnPropertyChanged(() => SelectedRowDimension);
                    OnPropertyChanged(() => IsSubsetSelectionAvailableForRow);

                    // Only outside axisDimensionsLock is the row subset reset and the new axis
                    // pair applied.
                    if (!axisDimensionsLock)
                    {
                        ResetRowSubsetProperties();
                        SetGalleryAxisDimensions(new AxisDimensions(selectedColumnDimension, value));
                    }
                }
            }
        }

        /// <summary>Gets the dimension subset modes.</summary>
        public MetadataListItemCollection DimensionSubsetModes
        {
            get { return dimensionSubsetModes; }
        }

        /// <summary>Gets a value that indicates whether subset selection is available for column.</summary>
        public bool IsSubsetSelectionAvailableForColumn
        {
            // False while the column axis is unused, so no subset can apply to it.
            get { return selectedColumnDimension != ImageDimension.None; }
        }

        /// <summary>Gets a value that indicates whether subset selection is available for row.</summary>
        public bool IsSubsetSelectionAvailableForRow
        {
            // False while the row axis is unused.
            get { return selectedRowDimension != ImageDimension.None; }
        }

        /// <summary>Gets or sets the selected column dimension subset mode.</summary>
        public string SelectedColumnDimensionSubsetMode
        {
            get
            {
                return selectedColumnDimensionSubsetMode;
            }
            set
            {
                if (selectedColumnDimensionSubsetMode != value)
                {
                    selectedColumnDimensionSubsetMode = value;
                    // The enabled flags for the step and range inputs derive from the mode, so
                    // they are re-announced with it.
                    OnPropertyChanged(() => SelectedColumnDimensionSubsetMode);
                    OnPropertyChanged(() => IsColumnSubsetByStepEnabled);
                    OnPropertyChanged(() => IsColumnSubsetByRangeEnabled);

                    // subsetDefinition needs to be updated first, so that it will update the selection of the gallery item in the OnDangaChanged method, too
                    UpdateSubsetDefinitionDependingOnSubsetMode();
                    UpdateGrid();
                }
            }
        }

        /// <summary>Gets or sets the selected row dimension subset mode.</summary>
        public string SelectedRowDimensionSubsetMode
        {
            get
            {
                return selectedRowDimensionSubsetMode;
            }
            set
            {
                if (selectedRowDimensionSubsetMode != value)
                {
                    selectedRowDimensionSubsetMode = value;
                    // The row step and range inputs follow the row mode in the same way.
                    OnPropertyChanged(() => SelectedRowDimensionSubsetMode);
                    OnPropertyChanged(() => IsRowSubsetByStepEnabled);
                    OnPropertyChanged(() => IsRowSubsetByRangeEnabled);

                    // subsetDefinition needs to be updated first, so that it will update the selection of the gallery item in the OnDangaChanged method, too
                    UpdateSubsetDefinitionDependingOnSubsetMode();
                    UpdateGrid();
                }
            }
        }

        /// <summary>Gets a value indicating whether column subset by step is enabled.</summary>
        public bool IsColumnSubsetByStepEnabled
        {
            // Only the step and range modes build index subsets; any other value, such as All,
            // shows every index.
            get { return selectedColumnDimensionSubsetMode == "SubsetByStep"; }
        }

        /// <summary>Gets a value indicating whether row subset by step is enabled.</summary>
        public bool IsRowSubsetByStepEnabled
        {
            get { return selectedRowDimensionSubsetMode == "SubsetByStep"; }
        }

        /// <summary>Gets a value indicating whether column subset by range is enabled.</summary>
        public bool IsColumnSubsetByRangeEnabled
        {
            get { return selectedColumnDimensionSubsetMode == "SubsetByRange"; }
        }

        /// <summary>Gets a value indicating whether row subset by range is enabled.</summary>
        public bool IsRowSubsetByRangeEnabled
        {
            get { return selectedRowDimensionSubsetMode == "SubsetByRange"; }
        }

        /// <summary>Gets or sets the column dimension size.</summary>
        public int ColumnDimensionSize
        {
            // Set by UpdateSubsetDefinition to the document's size along the column dimension, at
            // least 1; it is the upper end of step subsets and the full count when no subset
            // applies.
            get
            {
                return columnDimensionSize;
            }
            set
            {
                if (columnDimensionSize != value)
                {
                    columnDimensionSize = value;
                    OnPropertyChanged(() => ColumnDimensionSize);
                }
            }
        }

        /// <summary>Gets or sets the row dimension size.</summary>
        public int RowDimensionSize
        {
            // Row counterpart of ColumnDimensionSize, also at least 1.
            get
            {
                return rowDimensionSize;
            }
            set
            {
                if (rowDimensionSize != value)
                {
                    rowDimensionSize = value;
                    OnPropertyChanged(() => RowDimensionSize);
                }
            }
        }

        /// <summary>Gets or sets the column subset increment.</summary>
        public int ColumnSubsetIncrement
        {
            get
            {
                return columnSubsetIncrement;
            }
            // A new step rebuilds the column step subset, which clears the selection and re-lays
            // the grid through UpdateForChangedSubsetInfo.
            set
            {
                if (columnSubsetIncrement != value)
                {
                    columnSubsetIncrement = value;
                    OnPropertyChanged(() => ColumnSubsetIncrement);
                    UpdateColumnSubsetInfoByStep();
                }
            }
        }

        /// <summary>Gets or sets the row subset increment.</summary>
        public int RowSubsetIncrement
        {
            get
            {
                return rowSubsetIncrement;
            }
            // A new row step rebuilds the row step subset with the same side effects.
            set
            {
                if (rowSubsetIncrement != value)
                {
                    rowSubsetIncrement = value;
                    OnPropertyChanged(() => RowSubsetIncrement);
                    UpdateRowSubsetInfoByStep();
                }
            }
        }

        /// <summary>Gets or sets the column subset range start.</summary>
        public int ColumnSubsetRangeStart
        {
            get
            {
                return columnSubsetRangeStart;
            }
            // Range values are 1-based as shown in the UI; UpdateColumnSubsetInfoByRange turns
            // them into 0-based indices.
            set
            {
                if (columnSubsetRangeStart != value)
                {
                    columnSubsetRangeStart = value;
                    OnPropertyChanged(() => ColumnSubsetRangeStart);
                    UpdateColumnSubsetInfoByRange();
                }
            }
        }

        /// <summary>Gets or sets the row subset range start.</summary>
        public int RowSubsetRangeStart
        {
            get
            {
                return rowSubsetRangeStart;
            }
            set
            {
                if (rowSubsetRangeStart != value)
                {
                    rowSubsetRangeStart = value;
                    OnPropertyChanged(() => RowSubsetRangeStart);
                    UpdateRowSubsetInfoByRange();
                }
            }
        }

        /// <summary>Gets or sets the column subset range end.</summary>
        public int ColumnSubsetRangeEnd
        {
            get
            {
                return columnSubsetRangeEnd;
            }
            // Changing either end rebuilds the column range subset, clearing the selection and
            // re-laying the grid.
            set
            {
                if (columnSubsetRangeEnd != value)
                {
                    columnSubsetRangeEnd = value;
                    OnPropertyChanged(() => ColumnSubsetRangeEnd);
                    UpdateColumnSubsetInfoByRange();
                }
            }
        }

        /// <summary>Gets or sets the row subset range end.</summary>
        public int RowSubsetRangeEnd
        {
            get
            {
                return rowSubsetRangeEnd;
            }
            set
            {
                if (rowSubsetRangeEnd != value)
                {
                    rowSubsetRangeEnd = value;
                    OnPropertyChanged(() => RowSubsetRangeEnd);
                    UpdateRowSubsetInfoByRange();
                }
            }
        }

        /// <summary>Gets a value indicating whether gallery image is 2-dimensional.</summary>
        public bool Is2Dimensional
        {
            // Derived by UpdateSubsetDefinition: true only when both axes are in use.
            get { return subsetDefinition.Is2Dimensional; }
        }

        /// <summary>Gets or sets a value that indicates whether dimension labels are displayed.</summary>
        public bool ShowDimensionLabels
        {
            get
            {
                return showDimensionLabels;
            }
            set
            {
                showDimensionLabels = value;
                OnPropertyChanged(() => ShowDimensionLabels);

                // Rulers and labels exclude each other: labels on, or a one-dimensional grid,
                // remove the ruler margin; otherwise the 70 by 30 ruler margin is reserved. Render
                // uses the same condition to decide whether DrawRulers runs.
                if (showDimensionLabels || !subsetDefinition.Is2Dimensional)
                {
                    margin = new Thickness(0, 0, 0, 0);
                }
                else
                {
                    margin = marginForRuler;
                }

                UpdateGrid();
            }
        }

        /// <summary>Gets or sets a value that indicates whether X and Y axis are swapped.</summary>
        public bool SwapXYAxis
        {
            get
            {
                return swapXYAxis;
            }
            set
            {
                // The stored value is provisional: SetGalleryAxisDimensions leads to
                // UpdateGalleryDimensions, which sets swapXYAxis again from whether the swapped
                // pair matches a combination entry in listed or reversed order.
                swapXYAxis = value;

                // (1) Handle selection to keep it in its position
                SwapSubsetSelectionXY();
                try
                {
                    selectionClearLock = true;

                    // (2) Do not clear the selected items while changing the row and column dimensions but call SetGalleryAxisDimensions(...) directly.
                    AxisDimensions axisDimensions = new AxisDimensions(
                        subsetDefinition.RowDimension,
                        subsetDefinition.ColumnDimension);
                    SetGalleryAxisDimensions(axisDimensions);
                }
                finally
                {
                    selectionClearLock = false;
                }

                // (3) Handle selectedItems to keep it in its position
                SwapSelectedItemsXY();

                OnPropertyChanged(() => SwapXYAxis);
            }
        }

        /// <summary>Gets a value indicating whether the delete command is available.</summary>
        public bool CanDelete
        {
            // Delegates to the overlay command of the base view.
            get { return Overlay.Command.CanDelete(); }
        }

        /// <summary>Gets a value indicating whether the set scalebar overlay command is available.</summary>
        public bool CanSetModeDrawOverlayScaleBar
        {
            get
            {
                return CanSetModeDrawOverlay("ScaleBarGraphics");
            }
        }

        /// <summary>Gets a value indicating whether the set relative time overlay command is available.</summary>
        public bool CanSetModeDrawOverlayRelativeTime
        {
            get
            {
                // Each overlay command is offered only when its tool category appears in
                // EnabledTools; see CanSetModeDrawOverlay.
                return CanSetModeDrawOverlay("FrequentAnnotationsGraphics");
            }
        }

        /// <summary>Gets a value indicating whether the set relative focus overlay command is available.</summary>
        public bool CanSetModeDrawOverlayRelativeFocus
        {
            get
            {
                return CanSetModeDrawOverlay("FrequentAnnotationsGraphics");
            }
        }

        /// <summary>Gets a value indicating whether the set acquisition time overlay command is available.</summary>
        public bool CanSetModeDrawOverlayAcquisitionTime
        {
            get
            {
                return CanSetModeDrawOverlay("FrequentAnnotationsGraphics");
            }
        }

        /// <summary>Gets a value indicating whether the set focus position overlay command is available.</summary>
        public bool CanSetModeDrawOverlayFocusPosition
        {
            get
            {
                return CanSetModeDrawOverlay("FrequentAnnotationsGraphics");
            }
        }

        /// <summary>Gets a value indicating whether the set channel name overlay command is available.</summary>
        public bool CanSetModeDrawOverlayChannelName
        {
            get { return CanSetModeDrawOverlay("FrequentAnnotationsGraphics"); }
        }

        /// <summary>Gets a value indicating whether the set exposure time overlay command is available.</summary>
        public bool CanSetModeDrawOverlayExposureTime
        {
            get { return CanSetModeDrawOverlay("FrequentAnnotationsGraphics"); }
        }

        /// <summary>Gets a value indicating whether the set graphics customization command is available.</summary>
        public bool CanCustomizeGraphics
        {
            // The gallery never offers graphics customization.
            get { return false; }
        }

        /// <summary>Gets a value indicating whether the set select command is available.</summary>
        public bool CanSetModeSelect
        {
            // The gallery never offers the select mode.
            get { return false; }
        }

        /// <summary>Gets or sets the font color.</summary>
        public SolidColorBrush FontColor
        {
            get
            {
                // Do not use DataLabelBrush by intention: The brush should always be recreated
                var colorBrush = new SolidColorBrush(dataLabelColor);
                return colorBrush;
            }

            // The color goes through DataLabelColor, which also drops the cached label brush and
            // repaints.
            set
            {
                DataLabelColor = value.Color;
                OnPropertyChanged(() => FontColor);
            }
        }

        /// <summary>Gets the list items for font family.</summary>
        public MetadataListItemCollection FontFamilyListItems
        {
            get { return DataLabelFontNameListItems; }
        }

        /// <summary>Gets or sets the font family list item.</summary>
        public MetadataListItem FontFamilyListItem
        {
            // Looks the current font name up by display text; a name missing from the system list
            // yields a new empty item rather than null.
            get
            {
                foreach (MetadataListItem item in DataLabelFontNameListItems)
                {
                    if (item.Text == DataLabelFontName)
                    {
                        return item;
                    }
                }

                return new MetadataListItem();
            }
            // Both the name and the fontFamily field change here; TypeFace builds from fontFamily,
            // so changing only DataLabelFontName would not change the rendered text.
            set
            {
                DataLabelFontName = value.Text;
                fontFamily = new FontFamily(DataLabelFontName);
                OnPropertyChanged(() => FontFamilyListItem);
                OnPropertyChanged(() => FontFormatDisplayText);
            }
        }

        /// <summary>Gets or sets the font size.</summary>
        public double FontSize
        {
            // Alias of DataLabelFontSize for the font selector; changes re-lay the geometry
            // through that property.
            get { return DataLabelFontSize; }

            set
            {
                DataLabelFontSize = value;
                OnPropertyChanged(() => FontSize);
            }
        }

        /// <summary>Gets or sets a value that indicates whether the font should be displayed in underline style.</summary>
        public bool IsFontUnderline
        {
            get
            {
                return isFontUnderline;
            }
            // Font style flags are read at render time by CreateDimensionLabel, so a change only
            // needs a repaint.
            set
            {
                if (isFontUnderline != value)
                {
                    isFontUnderline = value;
                    InvalidateVisual();
                    OnPropertyChanged(() => IsFontUnderline);
                }
            }
        }

        /// <summary>Gets or sets a value that indicates whether the font should be displayed in strikethrough style.</summary>
        public bool IsFontStrikethrough
        {
            get
            {
                return isFontStrikethrough;
            }
            set
            {
                if (isFontStrikethrough != value)
                {
                    isFontStrikethrough = value;
                    InvalidateVisual();
                    OnPropertyChanged(() => IsFontStrikethrough);
                }
            }
        }

        /// <summary>Gets or sets a value that indicates whether the font should be displayed in uppercase style.</summary>
        public bool IsFontUppercase
        {
            get
            {
                return isFontUppercase;
            }
            set
            {
                if (isFontUppercase != value)
                {
                    isFontUppercase = value;
                    InvalidateVisual();
                    OnPropertyChanged(() => IsFontUppercase);
                }
            }
        }

        /// <summary>Gets or sets a value that indicates whether the font should be displayed in small caps style.</summary>
        public bool IsFontSmallCaps
        {
            get
            {
                return isFontSmallCaps;
            }
            set
            {
                if (isFontSmallCaps != value)
                {
                    isFontSmallCaps = value;
                    InvalidateVisual();
                    OnPropertyChanged(() => IsFontSmallCaps);
                }
            }
        }

        /// <summary>Gets the format display text.</summary>
        public string FontFormatDisplayText
        {
            // Names over 25 characters are cut to 23 plus two dots, and the size is truncated to
            // whole points: a 30-character name at 10.5 gives its first 23 characters followed by
            // '.., 10pt'.
            get
            {
                string fileName = DataLabelFontName;
                if (fileName.Length > 25)
                {
                    fileName = fileName.Substring(0, 23) + "..";
                }

                fileName += ", " + ((int)DataLabelFontSize).ToString(CultureInfo.CurrentCulture) + "pt";
                return fileName;
            }
        }

        /// <summary>
        /// Style and weight feed TypeFace; weight also chooses the heavier small-caps weight in
        /// CreateDimensionLabel.
        /// </summary>
        public FontStyle FontStyle
        {
            get { return fontStyle; }

            set
            {
                if (fontStyle != value)
                {
                    fontStyle = value;
                    InvalidateVisual();
                    OnPropertyChanged(() => FontStyle);
                }
            }
        }

        public FontWeight FontWeight
        {
            get { return fontWeight; }

            set
            {
                if (fontWeight != value)
                {
                    fontWeight = value;
                    InvalidateVisual();
                    OnPropertyChanged(() => FontWeight);
                }
            }
        }

        /// <summary>
        /// These visibility flags are all constant true, so the font selector offers every style
        /// option for this view.
        /// </summary>
        public bool IsBoldVisible
        {
            get { return true; }
        }

        public bool IsItalicVisible
        {
            get { return true; }
        }

        public bool IsUnderlineVisible
        {
            get { return true; }
        }

        public bool IsStrikethroughVisible
        {
            get { return true; }
        }

        public bool IsUppercaseVisible
        {
            get { return true; }
        }

        public bool IsSmallCapsVisible
        {
            get { return true; }
        }

        /// <summary>Gets a value indicating whether channels is row or column dimension.</summary>
        public bool IsChannelsRowOrColumnDimension
        {
            // Re-announced by UpdateSubsetDefinition whenever the axes change.
            get
            {
                return IsRowOrColumnDimension(ImageDimension.C);
            }
        }

        /// <summary>Gets the list items for data label position.</summary>
        public MetadataListItemCollection DataLabelPositionListItems
        {
            get { return dataLabelPositionListItems; }
        }

        /// <summary>Gets or sets the data label position.</summary>
        public string DataLabelPosition
        {
            get
            {
                return dataLabelPosition;
            }
            set
            {
                // Null is ignored. Render and RenderDimensionLabel switch on this string, and
                // UnderImage also shrinks the drawn image inside each cell.
                if (value != null)
                {
                    dataLabelPosition = value;
                    UpdateGeometry();
                    InvalidateVisual();
                    OnPropertyChanged(() => DataLabelPosition);
                }
            }
        }

        /// <summary>Gets or sets the data label color.</summary>
        public Color DataLabelColor
        {
            get
            {
                return dataLabelColor;
            }

            set
            {
                // Clearing dataLabelBrush makes DataLabelBrush build a new frozen brush with the
                // new color on its next read.
                dataLabelColor = value;
                InvalidateVisual();
                OnPropertyChanged(() => DataLabelColor);
                dataLabelBrush = null;
                OnPropertyChanged(() => DataLabelBrush);
            }
        }

        /// <summary>Gets the data label brush.</summary>
        public Brush DataLabelBrush
        {
            get
            {
                // Cached and frozen: a frozen brush cannot change and can be reused for every
                // label drawn in a pass.
                if (dataLabelBrush == null)
                {
                    dataLabelBrush = new SolidColorBrush(dataLabelColor);
                    dataLabelBrush.Freeze();
                }
                return dataLabelBrush;
            }
        }

        /// <summary>Gets the selection brush.</summary>
        public Brush SelectionBrush
        {
            get
            {
                // White at 15 percent opacity; fills the zoom rectangle drawn by
                // DrawZoomRectangle.
                if (selectionBrush == null)
                {
                    selectionBrush = Brushes.White.Clone();
                    selectionBrush.Opacity = 0.15;
                    selectionBrush.Freeze();
                }
                return selectionBrush;
            }
        }

        /// <summary>Gets the selection pen.</summary>
        public Pen SelectionPen
        {
            get
            {
                // 2-pixel white outline that Render draws around selected cells.
                if (selectionPen == null)
                {
                    selectionPen = new Pen(Brushes.White, 2);
                    selectionPen.Freeze();
                }
                return selectionPen;
            }
        }

        /// <summary>Gets the selection zoom rect pen.</summary>
        public Pen SelectionZoomRectPen
        {
            get
            {
                // Half-transparent blue 1-pixel outline of the inner zoom rubber band.
                if (selectionZoomRectPen == null)
                {
                    Brush brush = Brushes.Blue.Clone();
                    brush.Opacity = 0.5;
                    selectionZoomRectPen = new Pen(brush, 1);
                    selectionZoomRectPen.Freeze();
                }
                return selectionZoomRectPen;
            }
        }

        /// <summary>Gets the list items for data label font names.</summary>
        public MetadataListItemCollection DataLabelFontNameListItems
        {
            get
            {
                // Filled from the system fonts on first read only; the null check keeps the preset
                // font name instead of replacing it with the first family.
                if (dataLabelFontNameListItems.Count == 0)
                {
                    foreach (FontFamily fontFamily in Fonts.SystemFontFamilies)
                    {
                        dataLabelFontNameListItems.Add(new MetadataListItem(fontFamily, fontFamily.Source, fontFamily.Source, fontFamily));

                        if (DataLabelFontName == null)
                        {
                            DataLabelFontName = fontFamily.Source;
                        }
                    }
                }

                return dataLabelFontNameListItems;
            }
        }

        /// <summary>Gets or sets the data label font name.</summary>
        public string DataLabelFontName
        {
            get
            {
                return dataLabelFontName;
            }

            set
            {
                // Null is ignored. Only the name changes here; the fontFamily that TypeFace uses
                // is updated by FontFamilyListItem.
                if (value != null)
                {
                    dataLabelFontName = value;
                    InvalidateVisual();
                    OnPropertyChanged(() => DataLabelFontName);
                }
            }
        }

        /// <summary>Gets or sets the data label font size.</summary>
        public double DataLabelFontSize
        {
            get
            {
                return dataLabelFontSize;
            }

            set
            {
                // NaN is rejected here, although Render and CalcDataLabelFontSize still treat NaN
                // as a request to size the labels from the zoom.
                if (!double.IsNaN(value))
                {
                    dataLabelFontSize = value;
                    UpdateGeometry();
                    InvalidateVisual();
                    OnPropertyChanged(() => DataLabelFontSize);
                }
            }
        }

        /// <summary>Gets or sets the x-distance between two adjacent images.</summary>
        public double DistanceX
        {
            get { return distanceX; }

            set
            {
                // Spacing in screen pixels added to each cell's width; UpdateGeometry adds it to
                // imageWidth * Zoom. NaN is ignored.
                if (!double.IsNaN(value))
                {
                    distanceX = value;
                    UpdateGeometry();
                    InvalidateVisual();
                    OnPropertyChanged(() => DistanceX);
                }
            }
        }

        /// <summary>Gets or sets the y-distance between two adjacent images.</summary>
        public double DistanceY
        {
            get { return distanceY; }

            set
            {
                // Vertical spacing, added to each cell's height the same way.
                if (!double.IsNaN(value))
                {
                    distanceY = value;
                    UpdateGeometry();
                    InvalidateVisual();
                    OnPropertyChanged(() => DistanceY);
                }
            }
        }

        /// <summary>Gets or sets the background color.</summary>
        public Color BackgroundColor
        {
            get
            {
                return backgroundColor;
            }

            set
            {
                // Besides dropping the cached brush, the current visual's Background gets a frozen
                // brush of the new color, so the area around drawn cells matches.
                backgroundColor = value;
                var panel = Visual as Panel;
                if (panel != null)
                {
                    panel.Background = new SolidColorBrush(backgroundColor);
                    panel.Background.Freeze();
                }
                OnPropertyChanged(() => BackgroundColor);
                backgroundBrush = null;
                OnPropertyChanged(() => BackgroundBrush);
            }
        }

        /// <summary>Gets the background brush color.</summary>
        public Brush BackgroundBrush
        {
            get
            {
                // Cached and frozen like the other brushes; rebuilt after BackgroundColor changes.
                if (backgroundBrush == null)
                {
                    backgroundBrush = new SolidColorBrush(backgroundColor);
                    backgroundBrush.Freeze();
                }

                return backgroundBrush;
            }
        }

        /// <summary>Gets or sets a rectangle in render panel coordinates that should be brought into the viewport.</summary>
        public Rect BringIntoViewportRect
        {
            get { return bringIntoViewportRect; }

            set
            {
                // Set by OnDocumentDataChanged to the rectangle of the cell showing changed
                // bounds, so a listener can scroll it into view.
                bringIntoViewportRect = value;
                OnPropertyChanged(() => BringIntoViewportRect);
            }
        }

        /// <summary>Gets or sets a value that indicates whether test mode is activated.</summary>
        public bool TestMode
        {
            get { return testMode; }

            set
            {
                // When on, Render skips drawing thumbnail bitmaps but still draws overlays,
                // selection frames and labels.
                testMode = value;
                OnPropertyChanged(() => TestMode);
                InvalidateVisual();
            }
        }

        /// <summary>Gets or sets a value that indicates if global caching is used to accelerate rendering.</summary>
        public bool VisualCacheEnabled
        {
            get
            {
                return visualCache.IsEnabled;
            }
            set
            {
                // Turning the cache off clears every cached thumbnail, so the repaint rebuilds
                // them all.
                visualCache.IsEnabled = value;
                OnPropertyChanged(() => VisualCacheEnabled);
                InvalidateVisual();
            }
        }

        /// <summary> Gets number of rows (takes merged/overlay column/row into account) </summary>
        public int RowCount
        {
            get
            {
                // Adds one whenever channels lie on the row axis, for the merged cell; 3 channels
                // as rows give 4.
                int rowCount = subsetDefinition.RowCount;

                if (subsetDefinition.RowDimension == ImageDimension.C)
                {
                    ++rowCount;
                }

                return rowCount;
            }
        }

        /// <summary> Gets number of columns (takes merged/overlay column/row into account) </summary>
        public int ColumnCount
        {
            get
            {
                // Adds one whenever channels lie on the column axis; SelectAllItems uses these
                // counts.
                int colCount = subsetDefinition.ColumnCount;

                if (subsetDefinition.ColumnDimension == ImageDimension.C)
                {
                    return colCount + 1;
                }

                return colCount;
            }
        }

        /// <summary>Gets or sets a value indicating whether the overlay should be rendered.</summary>
        public bool IsOverlayVisible
        {
            get { return isOverlayVisible; }

            set
            {
                // When on, Render draws each cell's document graphics through DrawImageOverlays
                // and CreateGalleryImage includes them.
                isOverlayVisible = value;
                OnPropertyChanged(() => IsOverlayVisible);
                InvalidateVisual();
            }
        }

        /// <summary>Gets the margin for this view.</summary>
        public Thickness Margin
        {
            get { return margin; }
        }

        /// <summary>Gets or sets a value that indicates whether merged/overlay image of one row/column dimension should be shown.</summary>
        public bool ShowMerged
        {
            get { return showMerged; }
            set
            {
                // The merged option adds or removes a cell along the channel axis, so the subset
                // definition and grid are recomputed.
                showMerged = value;
                OnPropertyChanged(() => ShowMerged);
                UpdateSubsetDefinition(subsetDefinition.ColumnDimension, subsetDefinition.RowDimension);
                UpdateGrid();
            }
        }

        /// <summary>
        /// Gets a variable that indicates if an additional merged/overlay image of one row/column dimension is shown.
        /// </summary>
        /// <remarks>Is true if ShowMerged is true and one imageDimension is channel and the SubsetBounds is multi channel.</remarks>
        protected bool ActualShowMerged
        {
            // Example: channels as columns, SizeC 3 and ShowMerged on give true and a fourth
            // column; a single-channel document gives false, so no merged cell is drawn.
            get { return showMerged && IsRowOrColumnDimension(ImageDimension.C) && ImageDocumentBounds != null && ImageDocumentBounds.SizeC > 1; }
        }

        /// <summary>Gets a typeface for the current font.</summary>
        private Typeface TypeFace
        {
            get
            {
                // Built fresh on every read from the current family, style and weight, with normal
                // stretch.
                var typeface = new Typeface(fontFamily, FontStyle, FontWeight, FontStretches.Normal);
                return typeface;
            }
        }

        #endregion //Properties

        #region Public

        /// <summary>Determines whether this instance supports the specified document.</summary>
        /// <param name="document">The document.</param>
        /// <returns><c>true</c> if this instance supports the specified document; otherwise, <c>false</c>.</returns>
        public static bool SupportsDocument(DocumentBase document)
        {
            // Accepts any image document that has at least one sub-block and is not suppressing
            // tile updates; the number of dimensions is not checked.
            var imageDocument = document as ImageDocument;
            if (imageDocument == null)
            {
                return false;
            }

            if (imageDocument.SubBlocks.Count < 1)
            {
                return false;
            }

            if (imageDocument.SuppressUpdateForTiles)
            {
                return false;
            }

            // currently there are no other restrictions (e.g. dimension count)
            return true;
        }

        /// <summary>Delete the selected graphic(s).</summary>
        public void Delete()
        {
            // Deletion marks the document modified and repaints so removed graphics disappear from
            // every cell's overlay.
            Overlay.Command.Delete();
            SetDocumentModified();
            InvalidateVisual();
        }

        /// <summary>Set the outermost overlay command to draw a relative time overlay.</summary>
        public void SetModeDrawOverlayRelativeTime()
        {
            // The drawing mode lives on the 2D view of the current document container; this view
            // only forwards the call and turns its own overlay display on so the new graphic shows
            // in the cells. Nothing happens when that container has no 2D view.
            ViewInfo viewInfo = DocumentContainerArea.Instance.CurrentDocumentContainer.ViewInfos[typeof(Image2dViewModel)];
            if (viewInfo != null)
            {
                var view = viewInfo.Viewer as Image2dViewModel;
                if (view != null)
                {
                    view.SetModeDrawOverlayRelativeTime();
                    IsOverlayVisible = true;
                    InvalidateVisual();
                }
            }
        }

        /// <summary>Set the outermost overlay command to draw a relative focus overlay.</summary>
        public void SetModeDrawOverlayRelativeFocus()
        {
            // Same forwarding to the 2D view as for relative time, here for a relative focus
            // overlay.
            ViewInfo viewInfo = DocumentContainerArea.Instance.CurrentDocumentContainer.ViewInfos[typeof(Image2dViewModel)];
            if (viewInfo != null)
            {
                var view = viewInfo.Viewer as Image2dViewModel;
                if (view != null)
                {
                    view.SetModeDrawOverlayRelativeFocus();
                    IsOverlayVisible = true;
                    InvalidateVisual();
                }
            }
        }

        /// <summary>Set the outermost overlay command to draw a acquisition time overlay.</summary>
        public void SetModeDrawOverlayAcquisitionTime()
        {
            // Same forwarding to the 2D view, for an acquisition time overlay.
            ViewInfo viewInfo = DocumentContainerArea.Instance.CurrentDocumentContainer.ViewInfos[typeof(Image2dViewModel)];
            if (viewInfo != null)
            {
                var view = viewInfo.Viewer as Image2dViewModel;
                if (view != null)
                {
                    view.SetModeDrawOverlayAcquisitionTime();
                    IsOverlayVisible = true;
                    InvalidateVisual();
                }
            }
        }

        /// <summary>Set the outermost overlay command to draw a focus position overlay.</summary>
        public void SetModeDrawOverlayFocusPosition()
        {
            // Same forwarding to the 2D view, for a focus position overlay.
            ViewInfo viewInfo = DocumentContainerArea.Instance.CurrentDocumentContainer.ViewInfos[typeof(Image2dViewModel)];
            if (viewInfo != null)
            {
                var view = viewInfo.Viewer as Image2dViewModel;
                if (view != null)
                {
                    view.SetModeDrawOverlayFocusPosition();
                    IsOverlayVisible = true;
                    InvalidateVisual();
                }
            }
        }

        /// <summary>Set the outermost overlay command to draw a channel name overlay.</summary>
        public void SetModeDrawOverlayChannelName()
        {
            // Same forwarding to the 2D view, for a channel name overlay.
            ViewInfo viewInfo = DocumentContainerArea.Instance.CurrentDocumentContainer.ViewInfos[typeof(Image2dViewModel)];
            if (viewInfo != null)
            {
                var view = viewInfo.Viewer as Image2dViewModel;
                if (view != null)
                {
                    view.SetModeDrawOverlayChannelName();
                    IsOverlayVisible = true;
                    InvalidateVisual();
                }
            }
        }

        public void SetModeDrawOverlaySceneContainerName()
        {
            // Same forwarding to the 2D view, for a scene container name overlay.
            var viewInfo = DocumentContainerArea.Instance.CurrentDocumentContainer.ViewInfos[typeof (Image2dViewModel)];
            if (viewInfo != null)
            {
                var view = viewInfo.Viewer as Image2dViewModel;
                if (view != null)
                {
                    view.SetModeDrawOverlaySceneContainerName();
                    IsOverlayVisible = true;
                    InvalidateVisual();
                }
            }
        }

        /// <summary>Set the outermost overlay command to draw a exposure time overlay.</summary>
        public void SetModeDrawOverlayExposureTime()
        {
            // Same forwarding to the 2D view, for an exposure time overlay.
            ViewInfo viewInfo = DocumentContainerArea.Instance.CurrentDocumentContainer.ViewInfos[typeof(Image2dViewModel)];
            if (viewInfo != null)
            {
                var view = viewInfo.Viewer as Image2dViewModel;
                if (view != null)
                {
                    view.SetModeDrawOverlayExposureTime();
                    IsOverlayVisible = true;
                    InvalidateVisual();
                }
            }
        }

        /// <summary> Calls update on the visual and its children. </summary>
        public void Update()
        {
            InvalidateVisual();
        }

        /// <summary> Update the whole gallery view </summary>
        public void UpdateGalleryView()
        {
            // Refreshes the dimension navigation controls from the document bounds before
            // re-laying the grid.
            UpdateDimensionNavigationUI(ImageDocumentBounds);
            UpdateGrid();
        }

        /// <summary> Update the gallery view (recalculated image positions) </summary>
        public void UpdateGrid()
        {
            // Auto zoom is applied first so that UpdateGeometry sizes the cells with the final
            // zoom.
            if (IsAutoZoom)
            {
                FitToView();
            }

            UpdateGeometry();
            InvalidateVisual();
        }

        /// <summary>
        /// Get the clicked image position in gallery image pixel coordinates. 
        /// Returns new Point(-1, -1) if the users has clicked in the margin or the next item.
        /// </summary>
        /// <param name="visualContainerPoint">The position of the mouse in visual container's coordinates.</param>
        /// <returns>The clicked image position in pixel coordinates.</returns>
        public Point GetImagePixelPosition(Point visualContainerPoint)
        {
            // Finds the cell whose rectangle contains the point and converts the offset inside it
            // to image pixels with TransformItemPointToImagePoint; (-1, -1) when no cell contains
            // it.
            for (int r = 0; r < subsetDefinition.RowCount; ++r)
            {
                for (int c = 0; c <= subsetDefinition.ColumnCount; ++c)
                {
                    Rect itemRect = GetItemRect(r, c);

                    if (itemRect.Contains(visualContainerPoint))
                    {
                        return TransformItemPointToImagePoint(new Point(visualContainerPoint.X - itemRect.Left, visualContainerPoint.Y - itemRect.Top));
                    }
                }
            }

            return new Point(-1, -1);
        }

        /// <summary>
        /// Get the item position in the grid. Returns new Point(-1, -1) if the users has clicked in the margin.
        /// </summary>
        /// <param name="mousePosition">The position of the mouse in visual container's coordinates.</param>
        /// <returns>The clicked item position in grid coordinates.</returns>
        public ImageGalleryItem GetItemPosition(Point mousePosition)
        {
            // Points outside the panel give null.
            if (mousePosition.X < 0 || mousePosition.Y < 0 || mousePosition.X > panel.ActualWidth || mousePosition.Y > panel.ActualHeight)
            {
                return null;
            }

            // Column and row come from integer division of the margin-free position by the cell
            // size: with 202 by 102 cells, x 450 and y 130 give column 2 and row 1.
            mousePosition -= new Vector(margin.Left, margin.Top);

            int line = (int)(mousePosition.X / itemWidth);
            int row = (int)(mousePosition.Y / itemHeight);

            // Compensate for displacement caused by panning
            Point positionRelativeToViewport = mousePosition - new Vector(Viewport.Left, Viewport.Top);

            // Points inside the margin strip at the viewport's left or top edge, where the rulers
            // are painted, report -1 for that axis, meaning a whole row or column; both negative
            // means the corner.
            if (positionRelativeToViewport.X < 0 && positionRelativeToViewport.Y < 0)
            {
                return new ImageGalleryItem(-1, -1);
            }
            if (positionRelativeToViewport.X < 0)
            {
                return new ImageGalleryItem(-1, row);
            }
            if (positionRelativeToViewport.Y < 0)
            {
                return new ImageGalleryItem(line, -1);
            }

            // Clamped to the subset counts; the item is built with the column first and the row
            // second.
            line = Math.Min(line, subsetDefinition.ColumnCount);
            row = Math.Min(row, subsetDefinition.RowCount);

            return new ImageGalleryItem(line, row);
        }

        /// <summary>
        /// Get the relative item rect in combination to the gallery.
        /// </summary>
        /// <param name="row">The row of the gallery item.</param>
        /// <param name="column">The column of the gallery item.</param>
        /// <returns>The visual rect in render panel coordinates.</returns>
        public Rect GetItemRect(int row, int column)
        {
            // Cells sit at a fixed pitch from the margin, and the rectangle includes the spacing
            // at its right and bottom, which Render subtracts before drawing. Example: margin 70
            // by 30 and cells 202 by 102 put row 1, column 2 at (474, 132, 202, 102).
            return new Rect(
                margin.Left + itemWidth * column,
                margin.Top + itemHeight * row,
                itemWidth,
                itemHeight);
        }

        /// <summary>
        /// DrawRulers uses this to highlight a ruler segment when any selected cell lies in that
        /// row, with searchRow true, or in that column.
        /// </summary>
        public bool RowOrColumnContainsAnyItem(int index, bool searchRow)
        {
            foreach (ImageGalleryItem item in selectedItems)
            {
                if (searchRow)
                {
                    if (item.Row == index)
                    {
                        return true;
                    }
                }
                else
                {
                    if (item.Column == index)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Get SubsetBounds of Gallery item, based on the CurrentImageAccessor SubsetBounds.
        /// </summary>
        /// <param name="galleryItem">The gallery item.</param>
        /// <returns>SubsetBounds of the given gallery item</returns>
        public SubsetBounds GetBoundsOfGalleryItem(ImageGalleryItem galleryItem)
        {
            // Null when the data is not an image document.
            var imageDocument = Data as ImageDocument;
            if (imageDocument == null)
            {
                return null;
            }

            // Create a clone of the reference region (which is independent from the contents of the subsetDefinition member)
            SubsetBounds imageAccessorBounds = CurrentImageAccessor.Bounds.Clone();

            // In a 2D grid each axis gets the dimension index its cell shows. A cell whose channel
            // index equals SizeC is the merged cell and spans all channels: with 3 channels as
            // columns, column 3 gets the document's StartC and SizeC 3.
            if (subsetDefinition.Is2Dimensional)
            {
                int column = ConvertRelativeSubsetIndexToDimensionIndex(
                    galleryItem.Column,
                    subsetDefinition.ColumnDimension);

                int row = ConvertRelativeSubsetIndexToDimensionIndex(
                    galleryItem.Row,
                    subsetDefinition.RowDimension);

                imageAccessorBounds.SetStart(subsetDefinition.ColumnDimension, column);
                imageAccessorBounds.SetStart(subsetDefinition.RowDimension, row);

                // Overlay the full image, if Channel is the row or column dimension and the last column respectively is selected
                if ((subsetDefinition.ColumnDimension == ImageDimension.C && column == imageDocument.Bounds.SizeC)
                || (subsetDefinition.RowDimension == ImageDimension.C && row == imageDocument.Bounds.SizeC))
                {
                    imageAccessorBounds.StartC = imageDocument.Bounds.StartC;
                    imageAccessorBounds.SizeC = imageDocument.Bounds.SizeC;
                }
            }
            else
            {
                // In one dimension the cell's linear index row * ColumnCount + column is mapped
                // through the axis in use, and the bounds narrow to size 1 along it unless it is
                // the merged channel cell. Example: 4 columns, row 1, column 2 give index 6.
                ImageDimension dimension = subsetDefinition.ColumnDimension != ImageDimension.None
                                          ? subsetDefinition.ColumnDimension
                                          : subsetDefinition.RowDimension;

                int relativeSubsetIndex = galleryItem.Row * subsetDefinition.ColumnCount + galleryItem.Column;
                int dimensionIndex = ConvertRelativeSubsetIndexToDimensionIndex(relativeSubsetIndex, dimension);

                if (dimension == ImageDimension.C && dimensionIndex == imageDocument.Bounds.SizeC)
                {
                    imageAccessorBounds.StartC = imageDocument.Bounds.StartC;
                    imageAccessorBounds.SizeC = imageDocument.Bounds.SizeC;
                }
                else
                {
                    imageAccessorBounds.SetStart(dimension, dimensionIndex);
                    imageAccessorBounds.SetSize(dimension, 1);
                }
            }

            return imageAccessorBounds;
        }

        /// <summary>
        /// Increases the inner zoom.
        /// </summary>
        /// <param name="referencePoint">The reference point, that should be fixed on the screen while the zoom is changed.</param>
        public void IncreaseInnerZoom(Point referencePoint)
        {
            // Zooms in by 1.25 around the point, only while the inner zoom window is still wider
            // and taller than one image pixel and only when the point lies on an image inside a
            // cell.
            if (innerZoomRect.Width > 1 && innerZoomRect.Height > 1)
            {
                var normalizedReferencePoint = GetPositionWithinItem(referencePoint);
                if (normalizedReferencePoint.X == -1)
                {
                    return;
                }

                innerZoom *= 1.25;
                UpdateInnerZoomRectangle(normalizedReferencePoint);
            }
        }

        /// <summary>
        /// Decreases the inner zoom.
        /// </summary>
        /// <param name="referencePoint">The reference point, that should be fixed on the screen while the zoom is changed.</param>
        public void DecreaseInnerZoom(Point referencePoint)
        {
            // Zooms out by 1.25 around the point, never below innerZoom 1, where the window covers
            // the whole image.
            var normalizedReferencePoint = GetPositionWithinItem(referencePoint);
            if (normalizedReferencePoint.X == -1)
            {
                return;
            }

            innerZoom = Math.Max(innerZoom / 1.25, 1);
            UpdateInnerZoomRectangle(normalizedReferencePoint);
        }

        /// <summary>
        /// Shifts the inner zoom rectangle by specified values.
        /// </summary>
        /// <param name="deltaX">The delta x.</param>
        /// <param name="deltaY">The delta y.</param>
        public void ShiftInnerZoomRect(double deltaX, double deltaY)
        {
            // Converts a screen drag into image pixels: SizeX / on-screen image width / innerZoom,
            // so 1000 pixels shown 200 wide at innerZoom 2 move 2.5 image pixels per screen pixel.
            // UpdateInnerZoomRectangle then keeps the moved window inside the image.
            double imageWidthOnScreen = itemWidth - distanceX;
            double delta = ImageAccessorBounds.SizeX / imageWidthOnScreen / innerZoom;

            UpdateInnerZoomRectangle(
                innerZoomRect.X + deltaX * delta,
                innerZoomRect.Y + deltaY * delta,
                innerZoomRect.Width,
                innerZoomRect.Height);
        }

        /// <summary>
        /// Applies the zoom rectangle to inner zoom.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="top">The top.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        public void ApplyZoomRectangleToInnerZoom(double left, double top, double width, double height)
        {
            // The factor is the smaller of on-screen image size over selection size on each axis,
            // each at least 1, so this only zooms in: a 50 by 50 selection on an image shown 200
            // by 100 gives min(4, 2) = 2.
            double imageWidthOnScreen = itemWidth - distanceX;
            double imageHeightOnScreen = itemHeight - distanceY;
            double scaleX = Math.Max(imageWidthOnScreen / width, 1);
            double scaleY = Math.Max(imageHeightOnScreen / height, 1);
            double scale = Math.Min(scaleX, scaleY);

            innerZoom = Math.Max(innerZoom * scale, 1);

            // The new window is SizeX / innerZoom by SizeY / innerZoom pixels, at least 1 each,
            // centred on the image point under the centre of the selection.
            int newWidth = Math.Max((int)(ImageAccessorBounds.SizeX / innerZoom + 0.5), 1);
            int newHeight = Math.Max((int)(ImageAccessorBounds.SizeY / innerZoom + 0.5), 1);
            Point normalizedPosition = GetPositionWithinItem(new Point(left + 0.5 * width, top + 0.5 * height));

            double newLeft = innerZoomRect.Left + normalizedPosition.X * innerZoomRect.Width - 0.5 * newWidth;
            double newTop = innerZoomRect.Top + normalizedPosition.Y * innerZoomRect.Height - 0.5 * newHeight;

            UpdateInnerZoomRectangle(newLeft, newTop, newWidth, newHeight);

            // Clear zoom rectangle
            selectionZoomRect = Rect.Empty;
        }

        /// <summary>Updates the zoom rectangle with the specified rectangle.</summary>
        /// <param name="left">The left.</param>
        /// <param name="top">The top.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        public void UpdateSelectionZoomRectangle(double left, double top, double width, double height)
        {
            // Stores the rubber band in panel coordinates; DrawZoomRectangle paints it on each
            // render until ApplyZoomRectangleToInnerZoom empties it.
            selectionZoomRect = new Rect(left, top, width, height);
            InvalidateVisual();
        }

        /// <summary>
        /// Get the Subset Info for the selected dimensions.
        /// </summary>
        public SubsetInfo GetSubsetInfo()
        {
            // Only axes in use that have an index subset contribute, so with mode All on both axes
            // the result holds no dimension subsets.
            var dimensionSubsets = new List<SubsetInfo.DimensionSubset>();

            if (selectedColumnDimension != ImageDimension.None && subsetDefinition.ColumnIndexSubset != null)
            {
                dimensionSubsets.Add(new SubsetInfo.DimensionSubset(selectedColumnDimension, subsetDefinition.ColumnIndexSubset));
            }
            if (selectedRowDimension != ImageDimension.None && subsetDefinition.RowIndexSubset != null)
            {
                dimensionSubsets.Add(new SubsetInfo.DimensionSubset(selectedRowDimension, subsetDefinition.RowIndexSubset));
            }

            return new SubsetInfo(dimensionSubsets);
        }

        #endregion //Public

        #region Protected & internal

        /// <summary>
        /// Draws the visible part of the gallery in a fixed order: background, then per visible
        /// cell its thumbnail, overlays, selection frame and label, then the zoom rectangle and,
        /// for a 2D grid without labels, the rulers. One SubsetBounds is moved from cell to cell,
        /// and thumbnails come from the VisualCache, whose background fills call Redraw to request
        /// the next pass.
        /// </summary>
        internal void Render(DrawingContext drawingContext)
        {
            // UpdateStart is reset here and set at the end of the drawing.
            visualCache.UpdateStart.Reset();

            // UpdateGeometry sets this flag while it resizes the panel, so a render caused by that
            // resize draws nothing.
            if (lockRenderPanel)
            {
                return;
            }

            var watch = Stopwatch.StartNew();

            // GetRenderDocument may substitute a plugin's document and returns null while the
            // plugin cannot render; any missing input ends the pass without drawing.
            ImageDocument imageDocument = GetRenderDocument();
            SubsetBounds renderImageAccessorBounds = ImageAccessorBounds;
            Rect visibleArea = GetFullViewport();

            if (imageDocument == null || renderImageAccessorBounds == null || visibleArea.IsEmpty || DisplaySetting == null)
            {
                return;
            }

            Brush backgroundBrush = BackgroundBrush;

            // A NaN font size means automatic sizing: 5 * Zoom rounded and kept between 6 and 75,
            // so Zoom 2 gives 10, Zoom 0.5 gives 6 and Zoom 20 gives 75.
            double newDataLabelFontSize = dataLabelFontSize;
            if (double.IsNaN(newDataLabelFontSize))
            {
                newDataLabelFontSize = Math.Min(
                    75, Math.Max(
                        Math.Round(5 * Zoom),
                        6));
            }

            bool noMoreItemsAreVisible = false;
            // Clipping keeps thumbnails near the edge from painting outside the panel, and pixel
            // snapping keeps the thin frames sharp.
            panel.ClipToBounds = true;
            panel.SnapsToDevicePixels = true;

            // Start with background
            var background = new Rect(visibleArea.Left + margin.Left, visibleArea.Top + margin.Top, Math.Max(0, visibleArea.Width - margin.Left), Math.Max(0, visibleArea.Height - margin.Top));
            // The background starts after the margin so the ruler strips keep their own fill.
            drawingContext.DrawRectangle(backgroundBrush, null, background);

            // The clip pushed here keeps cell content out of the ruler strips; DrawRulers pops it
            // first, so this push and that pop must stay under the same condition.
            if (!ShowDimensionLabels && subsetDefinition.Is2Dimensional)
            {
                var rulerRect = new Rect(visibleArea.Left, visibleArea.Top, margin.Left, visibleArea.Height);
                var rulerColumn = new Rect(visibleArea.Left, visibleArea.Top, visibleArea.Width, margin.Top);
                drawingContext.DrawRectangle(rulerBackgroundBrush, null, rulerRect);
                drawingContext.DrawRectangle(rulerBackgroundBrush, null, rulerColumn);

                Rect rulerContent = new Rect(rulerRect.Right, rulerColumn.Bottom, panel.ActualWidth - margin.Left, panel.ActualHeight - margin.Top);
                RectangleGeometry clip = new RectangleGeometry(rulerContent);
                drawingContext.PushClip(clip);
            }

            // subBounds starts as the accessor bounds narrowed to one index along each axis;
            // AdjustSubBoundsForCurrentGalleryItem moves its starts for every cell.
            bool actualShowMerged = ActualShowMerged;
            SubsetBounds subBounds = GetBoundsForSingleGalleryItem(renderImageAccessorBounds);

            // Start offsets of the accessor along the two axes, added to each cell's dimension
            // index.
            int startColumn = renderImageAccessorBounds.GetStart(subsetDefinition.ColumnDimension);
            int startRow = renderImageAccessorBounds.GetStart(subsetDefinition.RowDimension);

            int rowCount = subsetDefinition.RowCount;
            int colCount = subsetDefinition.ColumnCount;

            // extend rows/columns for a proper loop for possible merged images
            if (actualShowMerged && subsetDefinition.Is2Dimensional)
            {
                if (subsetDefinition.RowDimension == ImageDimension.C)
                {
                    ++rowCount;
                }
                else if (subsetDefinition.ColumnDimension == ImageDimension.C)
                {
                    ++colCount;
                }
            }

            // Label arrays are refreshed every pass so timestamps and channel names follow the
            // current metadata.
            UpdateDimensionLabelArrays(imageDocument);
            // Acquisition time of the first sub-block of the whole document, the reference for
            // relative time labels.
            DateTime acquisitionTimeStart = GetAcquisitionTimeStart(imageDocument.CreateAccessor());

            // Every cell shows the same inner zoom window, so the X/Y range is set once on the
            // shared bounds.
            ClipBoundsByInnerZoomRect(subBounds);

            int counter = 0;
            // Limits the walk to real items: in one dimension the last row may be partly filled,
            // so 7 items in 4 columns stop after the third cell of row 1.
            int itemCount = GetItemCountForRender(rowCount, colCount, Is2Dimensional, actualShowMerged);

            // Both channel display settings are cloned once per pass rather than once per cell.
            DisplaySetting displaySettingForSingleChannelImages = GetDisplaySettingForSingleChannelImages();
            DisplaySetting displaySettingForMergedChannelImages = GetDisplaySettingForMergedChannelImages();

            for (int row = 0; !noMoreItemsAreVisible && row < rowCount; ++row)
            {
                for (int column = 0; column < colCount; ++column)
                {
                    // Once the cell index reaches the item count the rest of the row is skipped,
                    // and each later row breaks out at once.
                    if (itemCount <= row * colCount + column)
                    {
                        break;
                    }

                    // Get rectangle of the item in visual container coordinates
                    Rect rect = GetItemRect(row, column);

                    // With labels beneath the image, the image rectangle loses the label height
                    // plus max(Zoom, 2), leaving room for the text inside the cell.
                    if (DataLabelPosition == "UnderImage" && ShowDimensionLabels)
                    {
                        rect = new Rect(rect.Left, rect.Top, rect.Width, rect.Height - newDataLabelFontSize - Math.Max(Zoom, 2));
                    }

                    // Cells are visited in layout order, so the first cell starting below the
                    // visible area ends both loops; one starting right of it only ends its row.
                    if (rect.Top > visibleArea.Bottom)
                    {
                        noMoreItemsAreVisible = true;
                        break;
                    }
                    if (rect.Left > visibleArea.Right)
                    {
                        break;
                    }

                    // totalRect keeps the full cell for label placement, while the drawn image
                    // rectangle leaves out the spacing.
                    if (rect.IntersectsWith(visibleArea))
                    {
                        var totalRect = new Rect(rect.Left, rect.Top, rect.Width, rect.Height);
                        rect = new Rect(rect.Left, rect.Top, rect.Width - DistanceX, rect.Height - DistanceY);

                        // With channels on an axis only the merged cell draws all channels; with
                        // channels elsewhere every cell draws all channels.
                        bool isMergedImage = GetIsMergedImage(row, column, rowCount, colCount, actualShowMerged, subsetDefinition.Is2Dimensional);
                        bool isMultiChannelImageAccessor = IsRowOrColumnDimension(ImageDimension.C) ? isMergedImage : true;
                        // Adjust the subImageAccessorBounds to current gallery item
                        AdjustSubBoundsForCurrentGalleryItem(subBounds, row, column, startRow, startColumn, subsetDefinition.Is2Dimensional, isMultiChannelImageAccessor);

                        // Check for single channel image and adjust displaysetting if required
                        DisplaySetting displaySettingForGalleryItem = GetDisplaySettingForGalleryItem(isMergedImage, displaySettingForSingleChannelImages, displaySettingForMergedChannelImages);

                        // Get ImageAccessor and the channel's bitmap
                        ImageAccessor subImageAccessor = imageDocument.CreateAccessor(subBounds);
                        var bitmapImages = subImageAccessor.GetSubBlocks();

                        // Cells without sub-blocks, and all cells in test mode, get no thumbnail;
                        // overlays, selection and labels still follow.
                        if (bitmapImages != null && bitmapImages.Count > 0 && !testMode)
                        {
                            // The bitmap extent is the larger cell side capped at the image's
                            // larger side, so thumbnails are never upsampled: a 200 by 100 cell on
                            // a 1000 by 500 image gives extent 200 and scale 0.2, and a 600 by 300
                            // cell on a 400 by 200 image gives extent 400 and scale 1.
                            int requiredExtent = (int)Math.Max(rect.Width, rect.Height);
                            int maxExtent = Math.Max(subImageAccessor.Bounds.SizeX, subImageAccessor.Bounds.SizeY);
                            requiredExtent = Math.Min(requiredExtent, maxExtent);
                            double scale = requiredExtent / Math.Max(1.0, maxExtent);

                            // Redraw is passed as the progress callback so a partly filled bitmap
                            // is repainted as its fill advances.
                            var source = visualCache.GetBitmapSourceAsync(displaySettingForGalleryItem, subImageAccessor, subBounds, scale, requiredExtent, Redraw);
                            if (source != null)
                            {
                                drawingContext.DrawImage(source, rect);
                            }
                            else
                            {
                                // A null source means the cache was cancelled; a grey placeholder
                                // keeps the cell visible.
                                drawingContext.DrawRectangle(Brushes.Gray, new Pen(Brushes.DarkGray, 1), rect);
                            }
                        }

                        // Overlay
                        if (isOverlayVisible)
                        {
                            DrawImageOverlays(drawingContext, rect, imageDocument, subBounds);
                        }

                        // Selection
                        if (SelectedItemsContainItemAtPosition(column, row))
                        {
                            drawingContext.DrawRectangle(null, SelectionPen, rect);
                        }

                        if (ShowDimensionLabels)
                        {
                            // The label scale is the drawn image height over the inner zoom window
                            // height, so zooming into a region enlarges the labels with the image.
                            double scale = rect.Height / innerZoomRect.Height;
                            RenderDimensionLabel(drawingContext, subBounds, acquisitionTimeStart, totalRect, subImageAccessor, scale);
                        }
                        // counter feeds the timing log entry below.
                        counter++;
                    }
                }
            }

            // Zoom rectangle and rulers are drawn last so they lie over the cells.
            DrawZoomRectangle(drawingContext);

            if (!ShowDimensionLabels && subsetDefinition.Is2Dimensional)
            {
                DrawRulers(drawingContext, rowCount, colCount);
            }

            // The first completed pass triggers one FitToView, when panel and viewport sizes are
            // known.
            if (isFirstRenderPhase)
            {
                isFirstRenderPhase = false;
                FitToView();
            }

            watch.Stop();

            ++debugCounter;
            // Render time per pass is logged together with the number of drawn cells.
            TimingLog.Instance.SetAt("GalleryView(1)", "Render " + counter.ToString(CultureInfo.CurrentCulture), watch.Elapsed.TotalMilliseconds);
            visualCache.UpdateStart.Set();
        }

        /// <summary>
        /// Same automatic sizing as in Render: NaN becomes round(5 * Zoom) kept between 6 and 75.
        /// </summary>
        private double CalcDataLabelFontSize()
        {
            double size = DataLabelFontSize;
            if (double.IsNaN(size))
            {
                size = Math.Min(
                    75, Math.Max(
                        Math.Round(5 * Zoom),
                        6));
            }

            return size;
        }

        /// <summary>
        /// Places a cell's label inside borderRect by DataLabelPosition: left-aligned at the top by
        /// default, right-aligned against the right edge for the Right positions, near the bottom
        /// for the Bottom positions and UnderImage. For the two Bottom positions the text height is
        /// subtracted so the text ends at the bottom line, but never starts above the cell top.
        /// </summary>
        private void RenderDimensionLabel(DrawingContext drawingContext, SubsetBounds bounds, DateTime acquisitionTimeStart, Rect borderRect, ImageAccessor imageAccessor, double scale)
        {
            TextAlignment textAlignment = TextAlignment.Left;
            double dimensionLabelPositionX = 0;
            double dimensionLabelPositionY = 0;

            double newDataLabelFontSize = CalcDataLabelFontSize();
            // The font size grows with the inner zoom scale so labels keep their size relative to
            // the image.
            newDataLabelFontSize *= scale;

            double labelOffset = newDataLabelFontSize / 3;
            switch (DataLabelPosition)
            {
                case "UnderImage":
                    // UnderImage puts the text 1.3 font sizes above the bottom of the image area,
                    // in the strip Render reserved under the shrunken image.
                    dimensionLabelPositionX = 2 * labelOffset;
                    dimensionLabelPositionY = itemHeight - DistanceY - 1.3 * newDataLabelFontSize;
                    break;
                case "BottomLeft":
                    dimensionLabelPositionX = labelOffset;
                    dimensionLabelPositionY = itemHeight - DistanceY - Zoom;
                    break;
                case "BottomRight":
                    textAlignment = TextAlignment.Right;
                    dimensionLabelPositionX = itemWidth - DistanceX - labelOffset;
                    dimensionLabelPositionY = itemHeight - DistanceY - Zoom;
                    break;
                case "TopRight":
                    textAlignment = TextAlignment.Right;
                    dimensionLabelPositionX = itemWidth - DistanceX - labelOffset;
                    dimensionLabelPositionY = 0;
                    break;
                default:
                    dimensionLabelPositionX = labelOffset;
                    dimensionLabelPositionY = 0;
                    break;
            }

            // The text is built with the chosen alignment and the scaled size before its offset is
            // known, because the Bottom positions need its height.
            FormattedText text = CreateDimensionLabel(imageAccessor, bounds, acquisitionTimeStart, textAlignment, newDataLabelFontSize);
            double offset = dimensionLabelPositionY;
            if (dataLabelPosition == "BottomLeft" || dataLabelPosition == "BottomRight")
            {
                offset = Math.Max(0, dimensionLabelPositionY - text.Height);
            }

            drawingContext.DrawText(text, new Point(
                borderRect.Left + dimensionLabelPositionX,
                borderRect.Top + offset));
        }

        /// <summary> OnDataChange of document data --> handle invalidation </summary>
        /// <param name="bounds"> Bounds of image accessor</param>
        /// <param name="hints"> Specified how the hint operates. Is Data changed or structure</param>
        protected override void OnDocumentDataChanged(SubsetBounds bounds, DataChangeHints hints)
        {
            // The base handler always runs first; disposed or inactive views stop after it.
            base.OnDocumentDataChanged(bounds, hints);
            if (IsDisposed || !IsActive)
            {
                return;
            }

            var imageDocument = Data as ImageDocument;
            if (imageDocument != null)
            {
                // The hints value is boxed to Enum to call HasFlag. A structure change
                // re-evaluates the bounds and, when the changed bounds map to a single cell, asks
                // for that cell to be scrolled into view.
                if (hints.HasFlag(DataChangeHints.Structure))
                {
                    OnBoundsChanged();

                    if (bounds != null)
                    {
                        ImageGalleryItem item = GetGalleryItemForBounds(bounds);
                        if (item != null)
                        {
                            int row = item.Row;
                            int column = item.Column;

                            if (row != -1 && column != -1)
                            {
                                BringIntoViewportRect = GetItemRect(row, column);
                            }
                        }
                    }
                }

                // New pixel data invalidates every cached thumbnail.
                if (hints.HasFlag(DataChangeHints.NewData))
                {
                    visualCache.Clear();
                    InvalidateVisual();
                }
            }
        }

        /// <summary> Called when the document is attached		</summary>
        protected override void OnDocumentAttached(DocumentBase document)
        {
            // The subscriptions made here are removed in OnDocumentDetached, so the two must stay
            // paired.
            var imageDocument = document as ImageDocument;
            if (imageDocument != null)
            {
                imageDocument.ImageStructureChanged += ImageStructureChanged;
                imageDocument.RegionDataChanged += ImageDocumentRegionDataChanged;
            }
        }

        /// <summary> Called when the document is detached	</summary>
        protected override void OnDocumentDetached(DocumentBase document)
        {
            var imageDocument = document as ImageDocument;
            if (imageDocument != null)
            {
                imageDocument.ImageStructureChanged -= ImageStructureChanged;
                imageDocument.RegionDataChanged -= ImageDocumentRegionDataChanged;
            }
        }

        /// <summary>
        /// Called when image document bounds have changed.
        /// </summary>
        protected override void OnImageDocumentBoundsChanged()
        {
            // An inactive view only records the change; UpdateInvalidatedProperties replays it on
            // activation.
            if (!IsActive)
            {
                invalidatedProperties |= InvalidatedProperties.ImageAccessorBounds;
                return;
            }

            base.OnImageDocumentBoundsChanged();
            OnBoundsChanged();
        }

        /// <summary>
        /// Called when view has been activated.
        /// </summary>
        protected override void OnActivated()
        {
            // Deferred changes are replayed first. The theme handler is removed before being
            // added, so repeated activation never subscribes twice.
            base.OnActivated();
            UpdateInvalidatedProperties();
            ThemeManager.ThemeAppearanceChanged -= ThemeManager_ThemeAppearanceChanged;
            ThemeManager.ThemeAppearanceChanged += ThemeManager_ThemeAppearanceChanged;

            // Cached thumbnails overlapping the document bounds are re-rendered, picking up
            // changes made while the view was inactive.
            if (ImageDocumentBounds != null)
            {
                UpdateBitmapAsync(ImageDocumentBounds);
            }

            // isActive gates the document event handlers, which hand work to the dispatcher only
            // while the view is active.
            isActive = true;
        }

        /// <summary>
        /// Called when view has been deactivated.
        /// </summary>
        protected override void OnDeactivated()
        {
            // Drops the theme subscription and stops the document event handlers from doing work.
            base.OnDeactivated();
            ThemeManager.ThemeAppearanceChanged -= ThemeManager_ThemeAppearanceChanged;
            isActive = false;
        }

        /// <summary>
        /// Called when current image accessor has changed.
        /// </summary>
        /// <param name="oldImageAccessor">The old image accessor.</param>
        /// <param name="newImageAccessor">The new image accessor.</param>
        protected override void SetCurrentImageAccessorCore(ImageAccessor oldImageAccessor, ImageAccessor newImageAccessor)
        {
            // The histogram accessor changes only for the first accessor or when the B start
            // differs; other start changes keep it.
            if (newImageAccessor == null)
            {
                return;
            }

            if (oldImageAccessor == null || oldImageAccessor.Bounds.StartB != newImageAccessor.Bounds.StartB)
            {
                UpdateHistogramImageAccessor(oldImageAccessor, newImageAccessor);
            }
        }

        /// <summary>Gets the extent.</summary>
        /// <returns> See <see cref="System.Windows.Size"/>.</returns>
        protected override Size GetExtent()
        {
            // Scroll extent is the cell pitch times the subset counts.
            if (subsetDefinition != null)
            {
                return new Size(itemWidth * subsetDefinition.ColumnCount, itemHeight * subsetDefinition.RowCount);
            }

            return new Size(0, 0);
        }

        /// <summary>Called when the viewport has changed.</summary>
        protected override void OnViewportChanged()
        {
            // In one dimension the column count depends on the viewport width, so a viewport
            // change re-lays the grid.
            UpdateGeometry();
            InvalidateVisual();
        }

        /// <summary>
        /// Gets a value indicating whether this instance is visual dimension core. Row or column dimensions are always visual.
        /// </summary>
        /// <param name="dimension">The dimension.</param>
        /// <returns>
        /// 	<c>true</c> if this instance is visual dimension core; otherwise, <c>false</c>.
        /// </returns>
        protected override bool GetIsVisualDimensionCore(ImageDimension dimension)
        {
            // Axis dimensions count as visual, which makes OnImageAccessorBoundsChanged ignore
            // start changes along them.
            if (IsRowOrColumnDimension(dimension))
            {
                return true;
            }

            return base.GetIsVisualDimensionCore(dimension);
        }

        /// <summary>Gets a value indicating whether the given channel index is visible. All r/c channels are always visible.</summary>
        /// <param name="newVisibilityC"> See <see cref="System.Windows.Visibility"/>.</param>
        /// <returns> See <see cref="System.Windows.Visibility"/>.</returns>
        protected override Visibility GetVisibilityCOverride(Visibility newVisibilityC)
        {
            // Only with ShowMerged on and channels on an axis is the channel forced visible;
            // otherwise the base decision stands.
            if (!showMerged || !IsRowOrColumnDimension(ImageDimension.C))
            {
                return newVisibilityC;
            }

            // Return Visibility.Visible, because we want i.e.
            //   drive the row/column dimension of type channel
            //   to be always drawn
            return Visibility.Visible;
        }

        /// <summary>
        /// Called when the view zoom has changed.
        /// </summary>
        /// <param name="oldZoom">The old zoom.</param>
        protected override void OnZoomChanged(double oldZoom)
        {
            // The cell size is imageWidth * Zoom plus spacing, so every zoom change recomputes the
            // geometry.
            UpdateGeometry();
            InvalidateVisual();
        }

        /// <summary>Called when the image accessor bounds have changed.</summary>
        protected override void OnImageAccessorBoundsChanged()
        {
            // Compares the new accessor bounds with the clone kept from the last call. A change of
            // the X/Y window rebuilds the base image size and grid; otherwise only a changed start
            // along a non-visual dimension, or a dimension absent from the last bounds, needs a
            // repaint. The first call always repaints.
            if (ImageAccessorBounds != null)
            {
                bool invalidate = false;
                if (lastImageAccessorBounds == null)
                {
                    invalidate = true;
                }
                else
                {
                    if (ImageAccessorBounds.StartX != lastImageAccessorBounds.StartX
                    || ImageAccessorBounds.SizeX != lastImageAccessorBounds.SizeX
                    || ImageAccessorBounds.StartY != lastImageAccessorBounds.StartY
                    || ImageAccessorBounds.SizeY != lastImageAccessorBounds.SizeY)
                    {
                        UpdateImageWidthAndHeight();
                        UpdateGrid();
                        invalidate = true;
                    }
                    else
                    {
                        foreach (ImageDimensionRange range in ImageAccessorBounds)
                        {
                            ImageDimension rangeDimension = range.Dimension;
                            if (GetIsVisualDimension(rangeDimension))
                            {
                                // Do nothing, because visual dimensions do not influence the start of images.
                            }
                            else
                            {
                                if (lastImageAccessorBounds.Contains(rangeDimension))
                                {
                                    int lastStart = lastImageAccessorBounds.GetStart(rangeDimension);
                                    int newStart = range.Start;
                                    if (lastStart != newStart)
                                    {
                                        invalidate = true;
                                        break;
                                    }
                                }
                                else
                                {
                                    invalidate = true;
                                    break;
                                }
                            }
                        }
                    }
                }

                // A clone is kept so later changes to the accessor's bounds object cannot alter
                // the comparison base.
                lastImageAccessorBounds = ImageAccessorBounds.Clone();

                if (invalidate)
                {
                    InvalidateVisual();
                }
            }
        }

        /// <summary>
        /// Get Auto Zoom Factor
        /// </summary>
        protected override double GetAutoZoomFactor()
        {
            // Returns 1 without a subset definition or viewport.
            Rect fullViewPort = GetFullViewport();
            if (subsetDefinition == null || fullViewPort == Rect.Empty)
            {
                return 1;
            }

            int itemCount = subsetDefinition.ItemCount;

            // In one dimension the grid wraps, so the items are split into rows whose shape
            // follows the viewport's aspect.
            if (!subsetDefinition.Is2Dimensional)
            {
                double singleWidth = imageWidth * Zoom + DistanceX;
                double singleHeight = imageHeight * Zoom + DistanceY;
                double horizontalImagesFittingInViewport = fullViewPort.Width / singleWidth;
                double verticalImagesFittingInViewport = fullViewPort.Height / singleHeight;

                if (ActualShowMerged)
                {
                    ++itemCount;
                }

                // Example: 12 items with 4 cells fitting across and 2 down at the current zoom
                // give itemsPerRow = (int)sqrt(12 * 4 / 2) = 4 and numberOfRows = (int)(12 / 4 -
                // 0.5) = 2.
                int itemsPerRow = (int)Math.Sqrt(itemCount * horizontalImagesFittingInViewport / verticalImagesFittingInViewport);
                if (itemsPerRow < 1)
                {
                    itemsPerRow = 1;
                }

                int numberOfRows = (int)((double)itemCount / itemsPerRow - 0.5);
                if (numberOfRows < 1)
                {
                    // At least one row has to exist
                    numberOfRows = 1;
                }

                // Try several col/row-combinations and estimate the bigger zoom which showes all images
                double optimalZoom = 0;
                // Tries up to two extra columns and rows, here 4 to 6 by 2 to 4, keeps only grids
                // that hold all items, and returns the largest zoom among them.
                for (int i = 0; i < 3; ++i)
                {
                    for (int j = 0; j < 3; ++j)
                    {
                        if ((itemsPerRow + i) * (numberOfRows + j) >= itemCount)
                        {
                            double zoom = GetZoomForSuggestedColumnCountAndRowCount(itemsPerRow + i, numberOfRows + j, fullViewPort.Width, fullViewPort.Height);
                            if (zoom > optimalZoom)
                            {
                                optimalZoom = zoom;
                            }
                        }
                    }
                }

                if (optimalZoom != 0)
                {
                    return optimalZoom;
                }
            }
            else
            {
                // Fixed row and column count for the 2-dimensional case
                int columnCount = subsetDefinition.ColumnCount;
                int rowCount = subsetDefinition.RowCount;

                // The merged cell adds one column or row along the channel axis before the fit.
                if (ActualShowMerged)
                {
                    if (subsetDefinition.ColumnDimension == ImageDimension.C)
                    {
                        ++columnCount;
                    }
                    else if (subsetDefinition.RowDimension == ImageDimension.C)
                    {
                        ++rowCount;
                    }
                }

                return GetZoomForSuggestedColumnCountAndRowCount(columnCount, rowCount, fullViewPort.Width, fullViewPort.Height);
            }

            // Reached when every 1D candidate gave a zoom of zero or less, as when the viewport is
            // smaller than margins and spacing.
            return 1;
        }

        protected override void OnDataChanged(object oldData, object newData)
        {
            // A new document invalidates every cached thumbnail. Order matters: base image size
            // and inner zoom window first, then label arrays, which UpdateSubsetDefinition assigns
            // to the axes, then the accessor bounds, grid and navigation UI.
            base.OnDataChanged(oldData, newData);
            visualCache.Clear();

            var document = newData as ImageDocument;
            if (document != null)
            {
                UpdateImageWidthAndHeight();
                InitializeDimensionLabels(document.Bounds);
                UpdateSubsetDefinition(subsetDefinition.ColumnDimension, subsetDefinition.RowDimension);
                UpdateImageAccessorBoundsBasedOnViewAspect();
                UpdateGrid();
                UpdateDimensionNavigationUI(ImageDocumentBounds);
            }

            InvalidateVisual();
        }

        /// <summary> Finished mapping </summary>
        protected override void OnMappingAspectChanged()
        {
            // Display mapping changes alter every rendered pixel, so the cache is dropped.
            visualCache.Clear();
            InvalidateVisual();
        }

        /// <summary>Recalculates the visual core.</summary>
        protected override void RecalcVisualCore()
        {
            // The render panel is the visual; invalidating it leads to Render.
            SetVisual(panel);
            panel.Invalidate();
        }

        protected override void OnDocDataChanged()
        {
            // Rebuilds the axis choices and label arrays before picking default axes;
            // InitializeAxisDimensions reads the rebuilt DimensionCombinations, so it must come
            // last.
            GetGalleryDimensionCombinations();
            GetGalleryDimensionsForAxes();
            InitializeDimensionLabels(ImageDocumentBounds);
            InitializeAxisDimensions();
        }

        protected override void OnIsInnerZoomChanged()
        {
            // Zoom rectangle selection is offered only with inner zoom; turning inner zoom off
            // also leaves rectangle mode.
            base.OnIsInnerZoomChanged();

            if (IsInnerZoom)
            {
                AddCapabilities(ViewCapabilities.ZoomRectangle);
                OnPropertyChanged(() => CanZoomRectangle);
            }
            else
            {
                RemoveCapabilities(ViewCapabilities.ZoomRectangle);
                OnPropertyChanged(() => CanZoomRectangle);

                if (OperationMode == ViewOperationModes.Rectangle)
                {
                    OperationMode = ViewOperationModes.None;
                }
            }
        }

        /// <summary>
        /// Updates the subset definition.
        /// </summary>
        /// <param name="columnDimension">The column dimension.</param>
        /// <param name="rowDimension">The row dimension.</param>
        protected void UpdateSubsetDefinition(ImageDimension columnDimension, ImageDimension rowDimension)
        {
            // Central recompute after an axis change: stores the axes, derives Is2Dimensional and
            // the margin, then, when a render document exists, refreshes axis sizes, cell counts,
            // label arrays, range fields and creation mode options.
            subsetDefinition.ColumnDimension = columnDimension;
            subsetDefinition.RowDimension = rowDimension;

            // Two-dimensional only when both axes are in use; one Unknown axis gives a wrapped
            // strip.
            subsetDefinition.Is2Dimensional = rowDimension != ImageDimension.None
                                            && columnDimension != ImageDimension.None;

            // Same margin rule as ShowDimensionLabels: ruler margin only for a 2D grid without
            // labels.
            margin = subsetDefinition.Is2Dimensional && !ShowDimensionLabels
                   ? marginForRuler
                   : new Thickness(0, 0, 0, 0);

            OnPropertyChanged(() => Is2Dimensional);
            OnPropertyChanged(() => IsChannelsRowOrColumnDimension);

            ImageDocument renderDocument = GetRenderDocument();
            if (renderDocument != null)
            {
                // Sizes are at least 1, so an unused axis still counts as one cell.
                RowDimensionSize = Math.Max(1, renderDocument.Bounds.GetSize(rowDimension));
                ColumnDimensionSize = Math.Max(1, renderDocument.Bounds.GetSize(columnDimension));
                // Counts must follow the sizes just set, label arrays follow the axes, and range
                // fields and creation modes depend on both.
                UpdateSubsetDefinitionDependingOnSubsetMode();
                AssignRowAndColumnLabelArrays(subsetDefinition);
                UpdateRangeProperties();
                UpdateGalleryImageCreationModeItems();
            }
        }

        /// <summary>
        /// Called when plugin has new bitmap available.
        /// Returns true if all plugins are ready.
        /// </summary>
        protected override bool OnPluginNewBitmapAvailable()
        {
            // The layout is rebuilt only once every plugin is ready; the image size update keeps
            // the inner zoom window unless the height changed, and the cache is dropped because
            // plugin output replaces the pixels.
            bool result = base.OnPluginNewBitmapAvailable();
            if (result)
            {
                UpdateSubsetDefinition(subsetDefinition.ColumnDimension, subsetDefinition.RowDimension);
                UpdateImageWidthAndHeight(false);
                UpdateGalleryView();
                visualCache.Clear();
                InvalidateVisual();
            }

            return result;
        }

        /// <summary>
        /// Adjust min zoom Value if the aspect ratio is greater or lower than x:y => (imageWidth_x:imageHeight_y)
        /// </summary>
        /// <param name="minZoom">The minimum zoom</param>
        /// <returns>The adjusted min zoom</returns>
        protected override double AdjustMinZoom(double minZoom)
        {
            // Raises the minimum zoom to 2000 / SizeX but never above 0.5: an 8000-pixel-wide
            // image with a minimum of 0.2 gives 0.25, and a 1000-pixel-wide image gives 2, capped
            // to 0.5.
            if (ImageAccessorBounds != null)
            {
                minZoom = Math.Max(1.0 / (ImageAccessorBounds.SizeX / 2000.0), minZoom);
                minZoom = Math.Min(0.5, minZoom);
            }

            return minZoom;
        }

        protected override bool GetCanSetModeCloneCore()
        {
            // Clone mode is never offered in the gallery.
            return false;
        }

        #endregion //Protected & internal

        #region Private

        private static string GetFormattedTime(DateTime dateTime0, DateTime dateTime1)
        {
            // An empty unit format lets the seconds overload pick the unit.
            return GetFormattedTime(dateTime0, dateTime1, string.Empty);
        }

        private static string GetFormattedTime(DateTime dateTime0, DateTime dateTime1, string suggestedUnitFormat)
        {
            // Works on the difference of the two times in seconds.
            return GetFormattedTime((dateTime1 - dateTime0).TotalSeconds, suggestedUnitFormat);
        }

        /// <summary>
        /// Formats seconds in the suggested unit, or in the unit TimeSpanUnitItem suggests,
        /// starting with 'N2'; zero always uses seconds. While the value would show as zero,
        /// decimals are added one at a time up to six: 0.004 gives 0.4 at two decimals, below 1, so
        /// 'N3' is used.
        /// </summary>
        private static string GetFormattedTime(double seconds, string suggestedUnitFormat)
        {
            var time = TimeSpan.FromSeconds(seconds);
            var unitItem = TimeSpanUnitItem.FromSeconds(seconds);
            if (string.IsNullOrEmpty(suggestedUnitFormat))
            {
                suggestedUnitFormat = time.Ticks == 0 ? "s" : unitItem.SuggestedUnitFormat;
            }

            string numberFormat = "N2";
            var formatted = unitItem.GetFormattedValue(suggestedUnitFormat, numberFormat, CultureInfo.CurrentUICulture);
            if (time.Ticks != 0)
            {
                // Format as milliseconds
                var digits = 2;
                while (formatted.Value * Math.Pow(10, digits) < 1)
                {
                    if (digits > 5)
                    {
                        break;
                    }

                    ++digits;
                    numberFormat = "N" + digits;
                    formatted = unitItem.GetFormattedValue(suggestedUnitFormat, numberFormat, CultureInfo.CurrentUICulture);
                }
            }

            return formatted.Text;
        }

        /// <summary>
        /// Same scheme for distances, but decimals grow by two, from 'N2' to at most 'N8': 0.0005
        /// in the chosen unit gives 0.05 under 'N2', so 'N4' is used.
        /// </summary>
        private static string GetFormattedPosition(DistanceUnitItem distanceUnitItem, string suggestedUnitFormat)
        {
            if (string.IsNullOrEmpty(suggestedUnitFormat))
            {
                suggestedUnitFormat = distanceUnitItem.SuggestedUnitFormat;
            }

            string numberFormat = "N2";
            var formatted = distanceUnitItem.GetFormattedValue(suggestedUnitFormat, numberFormat, CultureInfo.CurrentUICulture);
            if (distanceUnitItem.TotalMeters != 0)
            {
                var digits = 2;
                while (formatted.Value * Math.Pow(10, digits) < 1)
                {
                    if (digits > 6)
                    {
                        break;
                    }

                    digits += 2;
                    numberFormat = "N" + digits;
                    formatted = distanceUnitItem.GetFormattedValue(suggestedUnitFormat, numberFormat, CultureInfo.CurrentUICulture);
                }
            }

            return formatted.Text;
        }

        /// <summary>
        /// Acquisition time of the accessor's first pixel sub-block, or DateTime.MinValue without
        /// accessor or sub-block, which CreateDimensionLabel treats as unknown;
        /// BeginImageMetadataAccess is called before the metadata is read.
        /// </summary>
        private static DateTime GetAcquisitionTimeStart(ImageAccessor imageAccessor)
        {
            DateTime acquisitionTimeStart = DateTime.MinValue;

            if (imageAccessor != null)
            {
                ImageSubBlock firstPixelSubBlock = imageAccessor.FirstPixelSubBlock;

                if (firstPixelSubBlock != null)
                {
                    firstPixelSubBlock.BeginImageMetadataAccess();
                    acquisitionTimeStart = firstPixelSubBlock.Metadata.AcquisitionTime;
                }
            }

            return acquisitionTimeStart;
        }

        /// <summary>
        /// Maps a dimension to its axis list entry with a localization key; unlisted dimensions
        /// yield null, which GetGalleryDimensionsForAxes skips.
        /// </summary>
        private static MetadataListItem GetDimensionMetadataListItem(ImageDimension imageDimension)
        {
            switch (imageDimension)
            {
                case ImageDimension.None:
                    return new MetadataListItem(imageDimension, "None", "ImageGalleryView_None");
                case ImageDimension.C:
                    return new MetadataListItem(imageDimension, "Channels", "ImageGalleryView_Channels");
                case ImageDimension.Z:
                    return new MetadataListItem(imageDimension, "Z-Stack", "ImageGalleryView_ZStack");
                case ImageDimension.T:
                    return new MetadataListItem(imageDimension, "Time Series", "ImageGalleryView_TimeSeries");
                case ImageDimension.R:
                    return new MetadataListItem(imageDimension, "Rotation", "ImageGalleryView_Rotation");
                case ImageDimension.H:
                    return new MetadataListItem(imageDimension, "Phase", "ImageGalleryView_Phase");
                case ImageDimension.I:
                    return new MetadataListItem(imageDimension, "Illumination", "ImageGalleryView_Illumination");
                case ImageDimension.V:
                    return new MetadataListItem(imageDimension, "SPIM View", "ImageGalleryView_SPIMView");
                default:
                    return null;
            }
        }

        /// <summary>
        /// Ruler brushes come from theme resources with system fallbacks;
        /// ThemeManager_ThemeAppearanceChanged reads them again.
        /// </summary>
        private static Brush GetRulerSeparatorBrushFromResources()
        {
            return System.Windows.Application.Current.TryFindResource("ImageGalleryViewModel_Ruler_Separator") as Brush ?? SystemColors.ControlBrush;
        }

        private static Brush GetRulerTextBrushFromResources()
        {
            return System.Windows.Application.Current.TryFindResource("ImageGalleryViewModel_Ruler_Text") as Brush ?? SystemColors.HighlightTextBrush;
        }

        private static Brush GetRulerLineBrushFromResources()
        {
            return System.Windows.Application.Current.TryFindResource("ImageGalleryViewModel_Ruler_Line") as Brush ?? SystemColors.ControlDarkDarkBrush;
        }

        private static Brush GetRulerBackgroundHighlightBrushFromResources()
        {
            return System.Windows.Application.Current.TryFindResource("ImageGalleryViewModel_Ruler_Background_Highlight") as Brush ?? Brushes.Transparent;
        }

        /// <summary>
        /// Maps a cell's position along an axis to the dimension index it shows. Without a subset
        /// both are equal. With one, each pair from SubsetInfoIterator is read as (relative index,
        /// dimension index), and a matching relative index returns its dimension index.
        /// </summary>
        private static int ConvertRelativeSubsetIndexToDimensionIndex(int relativeSubsetIndex, SubsetInfo.DimensionIndexSubset indexSubset)
        {
            if (indexSubset == null)
            {
                return relativeSubsetIndex;
            }

            int relativeStart = 0;
            int dimensionStart = 0;

            foreach (var subsetInfo in indexSubset.SubsetInfoIterator())
            {
                relativeStart = subsetInfo.Item1;
                dimensionStart = subsetInfo.Item2;
                if (subsetInfo.Item1 == relativeSubsetIndex)
                {
                    return subsetInfo.Item2;
                }
            }

            // One past the last relative index maps to one past the last dimension index, which
            // addresses the merged channel cell: if the last pair is (3, 6), relative index 4
            // gives 7. Any other unmatched index gives 0.
            if (relativeSubsetIndex == relativeStart + 1)
            {
                return dimensionStart + 1;
            }

            return 0;
        }

        /// <summary>
        /// Reverse lookup: the relative index whose pair holds dimensionIndex, the index itself
        /// without a subset, and 0 when the dimension index is not part of the subset.
        /// </summary>
        private static int ConvertDimensionIndexToRelativeSubsetIndex(int dimensionIndex, SubsetInfo.DimensionIndexSubset indexSubset)
        {
            if (indexSubset == null)
            {
                return dimensionIndex;
            }

            int relativeStart = 0;
            int dimensionStart = 0;

            foreach (var subsetInfo in indexSubset.SubsetInfoIterator())
            {
                relativeStart = subsetInfo.Item1;
                dimensionStart = subsetInfo.Item2;

                if (dimensionStart == dimensionIndex)
                {
                    return relativeStart;
                }
            }

            return 0;
        }

        /// <summary>
        /// Wraps one interval from start to end with the given step, a step of 0 or less becoming
        /// 1, into a SubsetInfo for a single dimension.
        /// </summary>
        private static SubsetInfo CreateSubsetInfo(ImageDimension dimension, int start, int end, int increment)
        {
            var indexSubset = new SubsetInfo.DimensionIndexSubset();
            indexSubset.AddInterval(start, end, increment > 0 ? increment : 1);

            return new SubsetInfo(
                new List<SubsetInfo.DimensionSubset>
                {
                    new SubsetInfo.DimensionSubset(
                        dimension,
                        indexSubset)
                });
        }

        private void ThemeManager_ThemeAppearanceChanged(object sender, EventArgs e)
        {
            // The ruler brushes are static, so this refresh applies to every gallery instance;
            // this one then repaints.
            rulerSeparatorBrush = GetRulerSeparatorBrushFromResources();
            rulerTextBrush = GetRulerTextBrushFromResources();
            rulerLineBrush = GetRulerLineBrushFromResources();
            rulerBackgroundHighlightBrush = GetRulerBackgroundHighlightBrushFromResources();

            InvalidateVisual();
        }

        private void ImageStructureChanged(object sender, EventArgs e)
        {
            // Document events may come from another thread; Dispatcher.Invoke runs the handler
            // synchronously on the application's UI thread, and only while the view is active.
            if (isActive)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(
                    new Action(
                    HandleImageStructureChanged));
            }
        }

        private void ImageDocumentRegionDataChanged(object sender, DataChangedEventArgs e)
        {
            // Region changes take the same dispatcher route, passing the event arguments on to
            // HandleRegionDataChanged.
            if (isActive)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() => HandleRegionDataChanged(e));
            }
        }

        private void UpdateInvalidatedProperties()
        {
            // Replays changes recorded while inactive, here only the accessor bounds, then clears
            // the record.
            if (invalidatedProperties == InvalidatedProperties.None)
            {
                return;
            }

            if (invalidatedProperties.HasFlag(InvalidatedProperties.ImageAccessorBounds))
            {
                OnImageDocumentBoundsChanged();
            }

            invalidatedProperties = InvalidatedProperties.None;
        }

        /// <summary>
        /// Setting for cells that show one channel: a clone with merging on and every channel
        /// selected, so the single channel in each cell's accessor is drawn whatever the view's
        /// channel selection is. With channel colors off each channel is drawn in grey.
        /// </summary>
        private DisplaySetting GetDisplaySettingForSingleChannelImages()
        {
            if (DisplaySetting == null)
            {
                return null;
            }

            var newDisplaySetting = DisplaySetting.Clone();
            newDisplaySetting.MergeChannels = true;

            foreach (ChannelSetting displayChannel in newDisplaySetting.Channels)
            {
                displayChannel.IsSelected = true;
            }

            if (!newDisplaySetting.ShowChannelColors)
            {
                foreach (ChannelSetting channel in newDisplaySetting.Channels)
                {
                    channel.ColorMode = ChannelColorModes.Grayscale;
                }
            }

            return newDisplaySetting;
        }

        /// <summary>
        /// Clone for the merged cell: with channels on an axis it selects and merges all channels
        /// and turns the range indicator off; otherwise it is an unchanged clone.
        /// </summary>
        private DisplaySetting GetDisplaySettingForMergedChannelImages()
        {
            if (DisplaySetting == null)
            {
                return null;
            }

            var newDisplaySetting = DisplaySetting.Clone();

            if (IsRowOrColumnDimension(ImageDimension.C))
            {
                newDisplaySetting.ShowRangeIndicator = false;
                newDisplaySetting.MergeChannels = true;

                foreach (ChannelSetting displayChannel in newDisplaySetting.Channels)
                {
                    displayChannel.IsSelected = true;
                }

                return newDisplaySetting;
            }

            return newDisplaySetting;
        }

        /// <summary>
        /// Draws the left row ruler and the top column ruler of a 2D grid. It first pops the
        /// content clip Render pushed, then pushes and pops a clip for each ruler in turn, leaving
        /// the context as it was before Render's push. Each segment gets a separator tick, a framed
        /// label box highlighted when its row or column holds a selected cell, and a label clipped
        /// to the segment.
        /// </summary>
        private void DrawRulers(DrawingContext drawingContext, int rowCount, int columnCount)
        {
            Rect visibleArea = GetFullViewport();
            if (visibleArea.IsEmpty)
            {
                return;
            }

            // helper var
            var rulerRect = new Rect(visibleArea.Left, visibleArea.Top, margin.Left, visibleArea.Height);
            var rulerColumn = new Rect(visibleArea.Left, visibleArea.Top, visibleArea.Width, margin.Top);
            // Pops the content clip that Render pushed under the same condition.
            drawingContext.Pop();

            Rect rulerContent = new Rect(rulerRect.Left, rulerColumn.Bottom - 1, margin.Left, panel.ActualHeight - margin.Top + 1);
            RectangleGeometry clip = new RectangleGeometry(rulerContent);
            drawingContext.PushClip(clip);

            Pen rulerTextPen = new Pen(rulerSeparatorBrush, 1);
            rulerTextPen.Freeze();

            Pen rulerLine = new Pen(rulerLineBrush, 1);
            rulerLine.Freeze();

            // rows
            if (subsetDefinition.RowDimension != ImageDimension.None)
            {
                // Create label array
                if (rowLabels == null)
                {
                    // Built only when no label array was assigned, from the dimension name and the
                    // 1-based dimension index, such as 'Z 4' for the fourth Z index; labels are
                    // looked up by dimension index.
                    rowLabels = new string[Math.Max(rowCount, rowDimensionSize + 1)];
                    for (int i = 0; i < rowLabels.Length; ++i)
                    {
                        rowLabels[i] = subsetDefinition.RowDimension.ToString() + " " + (i + 1).ToString(CultureInfo.CurrentCulture);
                    }
                }

                for (int r = 0; r < rowCount; ++r)
                {
                    double linePositionY = margin.Top + r * itemHeight;

                    Point separatorPoint1 = new Point(rulerRect.Left + 2, linePositionY);
                    Point separatorPoint2 = new Point(rulerRect.Left + margin.Left - 14, linePositionY);
                    drawingContext.DrawLine(rulerTextPen, separatorPoint1, separatorPoint2);

                    // The label box is a horizontal rectangle rotated -90 degrees about the row's
                    // bottom point, so it stands upright along the full row height.
                    double labelPositionX = rulerRect.Left + margin.Left - 9;
                    double labelPositionY = margin.Top + (r + 1) * itemHeight;

                    var linebreakSeparator = new Rect(labelPositionX, labelPositionY, itemHeight, 9);
                    Brush labelBackground = RowOrColumnContainsAnyItem(r, true) ? rulerBackgroundHighlightBrush : Brushes.Transparent;
                    var rotateTransform = new RotateTransform(-90, labelPositionX, labelPositionY);
                    drawingContext.PushTransform(rotateTransform);
                    drawingContext.DrawRectangle(labelBackground, rulerLine, linebreakSeparator);
                    drawingContext.Pop();

                    // Labels are looked up by dimension index, so under a step subset each row
                    // shows the label of the index it displays.
                    int rowIndex = ConvertRelativeSubsetIndexToDimensionIndex(r, subsetDefinition.RowDimension);
                    if (rowIndex < rowLabels.Length)
                    {
                        string label = rowLabels[rowIndex];

                        if (!string.IsNullOrEmpty(label))
                        {
                            // Each label is clipped to its row so long text cannot spill into
                            // neighbouring rows.
                            Rect clipRect = new Rect(rulerRect.Left, linePositionY, labelPositionX, itemHeight);
                            drawingContext.PushClip(new RectangleGeometry(clipRect));
                            var text = new FormattedText(label, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, TypeFace, 11, rulerTextBrush);
                            drawingContext.DrawText(text, new Point(rulerRect.Left + 5, margin.Top + (r + 0.5) * itemHeight - 0.5 * text.Height));
                            drawingContext.Pop();
                        }
                    }
                }
            }

            // Ends the left-ruler clip before the top ruler pushes its own.
            drawingContext.Pop();

            // define clip region for ruler top 
            rulerContent = new Rect(rulerRect.Right - 1, rulerColumn.Top, panel.ActualWidth - margin.Left + 1, margin.Top);
            clip = new RectangleGeometry(rulerContent);
            drawingContext.PushClip(clip);

            // columns
            if (subsetDefinition.ColumnDimension != ImageDimension.None)
            {
                // Create label array
                if (columnLabels == null)
                {
                    // Built only when no label array was assigned, numbering every dimension
                    // index from 1, since labels are looked up by dimension index.
                    columnLabels = new string[Math.Max(columnCount, columnDimensionSize + 1)];

                    for (int i = 0; i < columnLabels.Length; ++i)
                    {
                        columnLabels[i] = subsetDefinition.ColumnDimension.ToString() + " " + (i + 1).ToString(CultureInfo.CurrentCulture);
                    }
                }

                for (int c = 0; c < columnCount; ++c)
                {
                    double linePositionX = margin.Left + c * itemWidth;

                    Point separatorPoint1 = new Point(linePositionX, rulerColumn.Top + 2);
                    Point separatorPoint2 = new Point(linePositionX, rulerColumn.Top + margin.Top - 14);

                    drawingContext.DrawLine(rulerTextPen, separatorPoint1, separatorPoint2);

                    Brush labelBackground = RowOrColumnContainsAnyItem(c, false) ? rulerBackgroundHighlightBrush : Brushes.Transparent;
                    var linebreakSeparator = new Rect(margin.Left + c * itemWidth, rulerColumn.Top + margin.Top - 9, itemWidth, 9);
                    drawingContext.DrawRectangle(labelBackground, rulerLine, linebreakSeparator);

                    int columnIndex = ConvertRelativeSubsetIndexToDimensionIndex(c, subsetDefinition.ColumnDimension);
                    if (columnIndex < columnLabels.Length)
                    {
                        string label = columnLabels[columnIndex];

                        if (!string.IsNullOrEmpty(label))
                        {
                            Rect clipRect = new Rect(linePositionX, rulerColumn.Top, itemWidth, margin.Top);
                            drawingContext.PushClip(new RectangleGeometry(clipRect));
                            var text = new FormattedText(label, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, TypeFace, 11, rulerTextBrush);
                            // Column labels are centred horizontally in their segment, 2 pixels
                            // below the ruler top.
                            Point textPoint = new Point(margin.Left + (c + 0.5) * itemWidth - 0.5 * text.Width, rulerColumn.Top + 2);
                            drawingContext.DrawText(text, textPoint);
                            drawingContext.Pop();
                        }
                    }
                }
            }

            // Balances the top-ruler clip.
            drawingContext.Pop();
        }

        /// <summary>
        /// Draws the document's graphics for one cell, mapping image pixels of the inner zoom
        /// window onto the cell. With the translate pushed before the scale, a point is scaled
        /// first and then shifted: cell left 10, window left 100 and scale 0.2 put image x 100 at
        /// 10 and x 600 at 110. Measurements and graphic data are refreshed from the cell's
        /// accessor first, and the three pops undo clip, translate and scale.
        /// </summary>
        private void DrawImageOverlays(DrawingContext drawingContext, Rect rect, ImageDocument document, SubsetBounds bounds)
        {
            double scaleX = rect.Width / innerZoomRect.Width;
            double scaleY = rect.Height / innerZoomRect.Height;

            drawingContext.PushClip(new RectangleGeometry(rect));

            // new coordinate system
            drawingContext.PushTransform(new TranslateTransform(rect.Left - innerZoomRect.Left * scaleX, rect.Top - innerZoomRect.Top * scaleY));
            drawingContext.PushTransform(new ScaleTransform(scaleX, scaleY));

            var renderContext = new RenderContext();
            // The RenderContext receives only the vertical scale.
            renderContext.Scale = scaleY;

            ImageAccessor imageAccessor = document.CreateAccessor(bounds);
            GraphicLayerCollection layers = imageAccessor.GetLayers();

            FeatureMeasurer.Measure(imageAccessor, layers, imageAccessor.Metadata.DisplaySetting);
            GraphicsHelper.UpdateDataFrom(layers, imageAccessor);
            GraphicsHelper.UpdateImageAccessorBounds(layers, new[] { imageAccessor.Bounds });
            IVisualizeGraphicElement layersVisualizeGraphicElement = layers;
            if (layersVisualizeGraphicElement != null)
            {
                layersVisualizeGraphicElement.Render(drawingContext, renderContext);
            }

            drawingContext.Pop();
            drawingContext.Pop();
            drawingContext.Pop();
        }

        private void DrawZoomRectangle(DrawingContext drawingContext)
        {
            // Draws only while a rubber band is pending; Rect.Empty means none.
            if (selectionZoomRect != Rect.Empty)
            {
                drawingContext.DrawRectangle(SelectionBrush, SelectionZoomRectPen, selectionZoomRect);
            }
        }

        /// <summary>
        /// Fills the pre-sized label arrays in place, so ruler label arrays that alias them see the
        /// new text. Time labels are offsets from the first timestamp, all in the unit suggested by
        /// the first interval; focus labels are offsets from the first Z position; channel labels
        /// are the names, with the last slot holding the joined names for the merged cell.
        /// </summary>
        private void UpdateDimensionLabelArrays(ImageDocument imageDocument)
        {
            DimensionsMetadata dimensionsMetadata = imageDocument.Metadata.Information.Image.Dimensions;

            if (timeLabels != null && dimensionsMetadata.HasT && dimensionsMetadata.T.HasValidData)
            {
                var firstTime = dimensionsMetadata.T.GetTimestamp(0);

                if (!double.IsNaN(firstTime))
                {
                    // Get format unit for whole list by the increment between first and second time
                    string suggestedTimeUnitFormat = string.Empty;
                    if (timeLabels.Length > 1)
                    {
                        var secondTime = dimensionsMetadata.T.GetTimestamp(1);
                        if (!double.IsNaN(secondTime))
                        {
                            // Example: timestamps 0, 0.5 and 1.0 seconds all take the unit
                            // suggested for 0.5 seconds, so every label uses the same unit.
                            suggestedTimeUnitFormat = TimeSpanUnitItem.FromSeconds(secondTime - firstTime).SuggestedUnitFormat;
                        }
                    }

                    for (int i = 0; i < timeLabels.Length; ++i)
                    {
                        var time = dimensionsMetadata.T.GetTimestamp(i);
                        if (!double.IsNaN(time))
                        {
                            timeLabels[i] = GetFormattedTime(time - firstTime, suggestedTimeUnitFormat);
                        }
                    }
                }
            }

            if (focusLabels != null && dimensionsMetadata.HasZ && dimensionsMetadata.Z.HasValidData)
            {
                var firstPosition = dimensionsMetadata.Z.GetRelativePosition(0);
                if (!double.IsNaN(firstPosition))
                {
                    string suggestedPositionFormat = string.Empty;
                    if (focusLabels.Length > 1)
                    {
                        var secondPosition = dimensionsMetadata.Z.GetRelativePosition(1);
                        if (!double.IsNaN(secondPosition))
                        {
                            suggestedPositionFormat = DistanceUnitItem.FromMicrometers(secondPosition - firstPosition).SuggestedUnitFormat;
                        }
                    }

                    for (int i = 0; i < focusLabels.Length; ++i)
                    {
                        var position = dimensionsMetadata.Z.GetRelativePosition(i);
                        if (!double.IsNaN(position))
                        {
                            focusLabels[i] = GetFormattedPosition(DistanceUnitItem.FromMicrometers(position - firstPosition), suggestedPositionFormat);
                        }
                    }
                }
            }

            if (channelLabels != null)
            {
                DisplaySetting displaySetting = imageDocument.Metadata.DisplaySetting;
                int channelCount = channelLabels.Length;
                var mergedChannelNames = new StringBuilder();

                // The loop stops before the last slot, which InitializeDimensionLabels added for
                // the merged cell; channels without a name keep an empty label and are left out of
                // the joined text.
                for (int i = 0; i < channelCount - 1; ++i)
                {
                    if (i < displaySetting.Channels.Count)
                    {
                        ChannelSetting currentChannel = displaySetting.Channels[i];
                        channelLabels[i] = currentChannel.Name;
                        if (!string.IsNullOrEmpty(currentChannel.Name))
                        {
                            if (mergedChannelNames.Length > 0)
                            {
                                mergedChannelNames.Append(", ");
                            }

                            mergedChannelNames.AppendFormat("{0}", currentChannel.Name);
                        }
                    }
                }

                channelLabels[channelCount - 1] = mergedChannelNames.ToString();
            }
        }

        /// <summary>
        /// Builds a cell's label from the dimensions on the axes, one line each: channel names,
        /// then time, then Z position, and applies the case and decoration options.
        /// </summary>
        private FormattedText CreateDimensionLabel(ImageAccessor imageAccessor, SubsetBounds bounds, DateTime acquisitionTimeStart, TextAlignment textAlignment, double dataLabelFontSize)
        {
            Brush brush = DataLabelBrush;
            var text = new StringBuilder();

            if (IsRowOrColumnDimension(ImageDimension.C))
            {
                int channelCount = DisplaySetting.Channels.Count;

                // A multi-channel cell is the merged cell and lists every selected channel;
                // otherwise the name of the cell's one channel is shown.
                if (bounds.SizeC > 1)
                {
                    for (int i = 0; i < channelCount; i++)
                    {
                        if (DisplaySetting.Channels[i].IsSelected)
                        {
                            text.AppendLine(DisplaySetting.Channels[i].Name);
                        }
                    }
                }
                else if (bounds.StartC < channelCount)
                {
                    text.AppendLine(DisplaySetting.Channels[bounds.StartC].Name);
                }
            }

            if (IsRowOrColumnDimension(ImageDimension.T))
            {
                // With a known acquisition start, the time line is the difference between this
                // cell's first sub-block acquisition time and that start; otherwise the
                // precomputed label for the cell's T index is used.
                if (imageAccessor != null && acquisitionTimeStart != DateTime.MinValue)
                {
                    ImageSubBlock firstPixelSubBlock = imageAccessor.FirstPixelSubBlock;

                    if (firstPixelSubBlock != null)
                    {
                        firstPixelSubBlock.BeginImageMetadataAccess();
                        DateTime acquisitionTime = firstPixelSubBlock.Metadata.AcquisitionTime;
                        if (acquisitionTime != DateTime.MinValue)
                        {
                            text.AppendLine(GetFormattedTime(acquisitionTimeStart, acquisitionTime));
                        }
                    }
                }
                else
                {
                    if (bounds.StartT < timeLabels.Length)
                    {
                        text.AppendLine(timeLabels[bounds.StartT]);
                    }
                }
            }

            if (IsRowOrColumnDimension(ImageDimension.Z))
            {
                if (bounds.StartZ < focusLabels.Length)
                {
                    text.AppendLine(focusLabels[bounds.StartZ]);
                }
            }

            // creating the formatted text
            string labelText = text.ToString();
            string rawLabelText = labelText;
            // Uppercase and small caps both uppercase the text; rawLabelText keeps the original to
            // tell which characters were lowercase.
            if (IsFontUppercase || IsFontSmallCaps)
            {
                labelText = labelText.ToUpper(CultureInfo.CurrentUICulture);
            }

            var formattedText = new FormattedText(
                labelText,
                CultureInfo.CurrentUICulture,
                FlowDirection.LeftToRight,
                TypeFace,
                dataLabelFontSize,
                brush);
            formattedText.TextAlignment = textAlignment;

            TextDecorationCollection textDecorations = new TextDecorationCollection();
            if (IsFontStrikethrough)
            {
                textDecorations.Add(TextDecorations.Strikethrough);
            }

            if (IsFontUnderline)
            {
                textDecorations.Add(TextDecorations.Underline);
            }

            formattedText.SetTextDecorations(textDecorations);

            if (IsFontSmallCaps)
            {
                // Small caps: each originally lowercase character is shrunk by XHeight /
                // CapsHeight and drawn heavier; size 12 with cap height 0.7 and x-height 0.5 gives
                // about 8.6.
                for (int i = 0; i < rawLabelText.Length; ++i)
                {
                    if (char.IsLower(rawLabelText, i))
                    {
                        formattedText.SetFontSize(dataLabelFontSize / TypeFace.CapsHeight * TypeFace.XHeight, i, 1);
                        if (FontWeight == FontWeights.Bold)
                        {
                            formattedText.SetFontWeight(FontWeights.Heavy, i, 1);
                        }
                        else
                        {
                            formattedText.SetFontWeight(FontWeights.Medium, i, 1);
                        }
                    }
                }
            }

            return formattedText;
        }

        /// <summary>
        /// Rebuilds the preset axis pairs for this document: single channels, Z or time, then each
        /// supported two-dimensional pair. Only the channels entry starts selected, and each entry
        /// reports selection changes to GalleryDimension_PropertyChanged.
        /// </summary>
        private void GetGalleryDimensionCombinations()
        {
            DimensionCombinations.Clear();

            if (ImageDocumentBounds.IsMultiChannel)
            {
                string channels = Localizer.Instance.GetString("ImageGalleryView_Channels", "Channels");
                var dimension = new ImageGalleryDimension(ImageDimension.C, ImageDimension.None, channels, true);
                dimension.PropertyChanged += GalleryDimension_PropertyChanged;
                DimensionCombinations.Add(dimension);
            }

            if (ImageDocumentBounds.IsZStack)
            {
                string zStack = Localizer.Instance.GetString("ImageGalleryView_ZStack", "Z-Stack");
                var dimension = new ImageGalleryDimension(ImageDimension.Z, ImageDimension.None, zStack, false);
                dimension.PropertyChanged += GalleryDimension_PropertyChanged;
                DimensionCombinations.Add(dimension);
            }

            if (ImageDocumentBounds.IsTimeLapse)
            {
                string time = Localizer.Instance.GetString("ImageGalleryView_Time", "Time");
                var dimension = new ImageGalleryDimension(ImageDimension.T, ImageDimension.None, time, false);
                dimension.PropertyChanged += GalleryDimension_PropertyChanged;
                DimensionCombinations.Add(dimension);
            }

            if (ImageDocumentBounds.IsMultiChannel && ImageDocumentBounds.IsZStack)
            {
                string channelsAndZ = Localizer.Instance.GetString("ImageGalleryView_ChannelsAndZ", "Chann. & Z");
                var dimension = new ImageGalleryDimension(ImageDimension.C, ImageDimension.Z, channelsAndZ, false);
                dimension.PropertyChanged += GalleryDimension_PropertyChanged;
                DimensionCombinations.Add(dimension);
            }

            if (ImageDocumentBounds.IsMultiChannel && ImageDocumentBounds.IsTimeLapse)
            {
                string channelsAndTime = Localizer.Instance.GetString("ImageGalleryView_ChannelsAndTime", "Chann. & Time");
                var dimension = new ImageGalleryDimension(ImageDimension.C, ImageDimension.T, channelsAndTime, false);
                dimension.PropertyChanged += GalleryDimension_PropertyChanged;
                DimensionCombinations.Add(dimension);
            }

            if (ImageDocumentBounds.IsZStack && ImageDocumentBounds.IsTimeLapse)
            {
                string zAndT = Localizer.Instance.GetString("ImageGalleryView_ZAndTime", "Z & Time");
                var dimension = new ImageGalleryDimension(ImageDimension.Z, ImageDimension.T, zAndT, false);
                dimension.PropertyChanged += GalleryDimension_PropertyChanged;
                DimensionCombinations.Add(dimension);
            }

            // Without channels, Z or time a single None entry keeps the list from being empty; it
            // gets no handler.
            if (DimensionCombinations.Count == 0)
            {
                // create dummy
                string none = Localizer.Instance.GetString("ImageGalleryView_None", "None");
                var dimension = new ImageGalleryDimension(ImageDimension.T, ImageDimension.None, none, false);
                DimensionCombinations.Add(dimension);
            }
        }

        private void GetGalleryDimensionsForAxes()
        {
            // None comes first, so an axis can always be switched off.
            DimensionsListItems.Clear();
            DimensionsListItems.Add(GetDimensionMetadataListItem(ImageDimension.None));

            if (ImageDocumentBounds != null)
            {
                foreach (ImageDimensionRange imageDimension in ImageDocumentBounds)
                {
                    if (imageDimension.Size > 1)
                    {
                        MetadataListItem item = GetDimensionMetadataListItem(imageDimension.Dimension);
                        if (item != null)
                        {
                            DimensionsListItems.Add(item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Outside the Split sub type the axes reset to one dimension, choosing Z first, then time,
        /// then channels; if none applies, the current column dimension stays. The Split sub type
        /// keeps the current axes.
        /// </summary>
        private void InitializeAxisDimensions()
        {
            ImageDimension columnDimension = subsetDefinition.ColumnDimension;
            ImageDimension rowDimension = subsetDefinition.RowDimension;

            if (ViewerSubType != "Split")
            {
                rowDimension = ImageDimension.None;
                if (ImageDocumentBounds.IsZStack)
                {
                    columnDimension = ImageDimension.Z;
                }
                else if (ImageDocumentBounds.IsTimeLapse)
                {
                    columnDimension = ImageDimension.T;
                }
                else if (ImageDocumentBounds.IsMultiChannel)
                {
                    columnDimension = ImageDimension.C;
                }
            }

            SetGalleryAxisDimensions(new AxisDimensions(columnDimension, rowDimension));

            OnPropertyChanged(() => SelectedColumnDimension);
            OnPropertyChanged(() => SelectedRowDimension);
        }

        /// <summary>
        /// Zoom at which the grid fills the viewport: cell size minus spacing over the base image
        /// size, whichever axis is tighter. Example: 1000 wide, no margins, 4 columns, spacing 2
        /// and imageWidth 100 give (250 - 2) / 100 = 2.48.
        /// </summary>
        private double GetZoomForSuggestedColumnCountAndRowCount(int columnCount, int rowCount, double viewportWidth, double viewportHeight)
        {
            double singleWidth = (viewportWidth - margin.Left - margin.Right) / columnCount;
            double singleHeight = (viewportHeight - margin.Top - margin.Bottom) / rowCount;
            double zoomUsingWidth = (singleWidth - DistanceX) / imageWidth;
            double zoomUsingHeight = (singleHeight - DistanceY) / imageHeight;
            return Math.Min(zoomUsingWidth, zoomUsingHeight);
        }

        private void GalleryDimension_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (axisDimensionsLock)
            {
                // Guard against recursion in the following code segment.
                // Do not or the lock check in the parent if statement:
                // More transaction commands may be fired from the UI
                // after leaving the lock. E.g. if the "Swap X and Y Axis"-button is clicked,
                // even more events are to come from the "Axis X"-Dropdown and the "Axis Y"-Dropdown
                return;
            }

            try
            {
                axisDimensionsLock = true;

                var item = sender as ImageGalleryDimension;
                ImageDimension newColumnDimension;
                ImageDimension newRowDimension;

                // A selected entry applies its axes. A deselected entry, or a sender that is not
                // an entry, falls back to the first entry, or to the second when the first one
                // itself was deselected.
                if (item != null && item.IsSelected)
                {
                    newColumnDimension = item.AxisX;
                    newRowDimension = item.AxisY;
                }
                else
                {
                    int currentItemIndex = DimensionCombinations.IndexOf(item);
                    if (currentItemIndex == 0 && DimensionCombinations.Count > 1)
                    {
                        newColumnDimension = DimensionCombinations[1].AxisX;
                        newRowDimension = DimensionCombinations[1].AxisY;
                    }
                    else
                    {
                        newColumnDimension = DimensionCombinations[0].AxisX;
                        newRowDimension = DimensionCombinations[0].AxisY;
                    }
                }

                var axisDimensions = new AxisDimensions(newColumnDimension, newRowDimension);
                SetGalleryAxisDimensions(axisDimensions);
            }
            finally
            {
                axisDimensionsLock = false;
            }
        }

        /// <summary>
        /// Every axis change clears the selection and the subsets built from it, because cell
        /// positions then refer to other dimensions; only SwapXYAxis skips this through
        /// selectionClearLock so it can transpose the selection.
        /// </summary>
        private void SetGalleryAxisDimensions(AxisDimensions axisDimensions)
        {
            galleryAxisDimensions = axisDimensions;

            if (!selectionClearLock)
            {
                ClearSelectedItemsAndDimensionSubsets();
            }

            UpdateGalleryDimensions(galleryAxisDimensions);
        }

        /// <summary>
        /// Applies the axes under axisDimensionsLock, so the IsSelected changes and the
        /// Selected*Dimension setters below do not re-enter GalleryDimension_PropertyChanged or
        /// SetGalleryAxisDimensions.
        /// </summary>
        private void UpdateGalleryDimensions(AxisDimensions axisDimensions)
        {
            try
            {
                axisDimensionsLock = true;

                ImageDimension newColumnDimension = axisDimensions.ColumnDimension;
                ImageDimension newRowDimension = axisDimensions.RowDimension;

                foreach (ImageGalleryDimension dimension in DimensionCombinations)
                {
                    dimension.IsSelected = false;
                }

                // The matching combination is selected in listed order, meaning no swap, or in
                // reversed order, meaning swap; axes that match no entry leave swapXYAxis as it
                // was.
                foreach (ImageGalleryDimension dimension in DimensionCombinations)
                {
                    if (dimension.AxisX == newColumnDimension && dimension.AxisY == newRowDimension)
                    {
                        dimension.IsSelected = true;

                        // no need to set the subsetDefinition again -> just swap if currently swap = true
                        swapXYAxis = false;
                        OnPropertyChanged(() => SwapXYAxis);
                        break;
                    }

                    if (dimension.AxisX == newRowDimension && dimension.AxisY == newColumnDimension)
                    {
                        dimension.IsSelected = true;

                        // no need to set the subsetDefinition again -> just swap if currently swap = true
                        swapXYAxis = true;
                        OnPropertyChanged(() => SwapXYAxis);
                        break;
                    }
                }

                // Under the lock these setters only store and announce the values; their swap
                // check and subset reset are skipped.
                SelectedColumnDimension = newColumnDimension;
                SelectedRowDimension = newRowDimension;
                // Recomputes counts and labels for the new axes, then the navigation UI and grid.
                UpdateSubsetDefinition(newColumnDimension, newRowDimension);
                UpdateGalleryView();
            }
            finally
            {
                axisDimensionsLock = false;
            }
        }

        /// <summary>
        /// Sets the cell pitch and the panel size. Cells are the base image size times Zoom plus
        /// spacing: imageWidth 100, imageHeight 50, Zoom 2 and spacing 2 give 202 by 102. In one
        /// dimension the items wrap into as many columns as fit the viewport, at most the item
        /// count and at least 1, with enough rows for the rest, and these replace the counts in
        /// subsetDefinition.
        /// </summary>
        private void UpdateGeometry()
        {
            itemWidth = (imageWidth * Zoom) + DistanceX;
            itemHeight = (imageHeight * Zoom) + DistanceY;

            int columnCount = subsetDefinition.ColumnCount;
            int rowCount = subsetDefinition.RowCount;
            int itemCount = subsetDefinition.ItemCount;

            if (!subsetDefinition.Is2Dimensional)
            {
                if (ActualShowMerged)
                {
                    ++itemCount;
                }

                Rect fullViewport = GetFullViewport();
                if (!double.IsInfinity(fullViewport.Width) && Math.Abs(itemWidth) > float.Epsilon)
                {
                    // Example: 8 items, 7 plus the merged one, a 900-wide viewport and 202-wide
                    // cells give min(8, 4) = 4 columns and 8 / 4 = 2 rows; 9 items would need 3
                    // rows.
                    columnCount = Math.Min(itemCount, (int)((fullViewport.Width / itemWidth) + 2.220446049250313e-16));
                }

                columnCount = Math.Max(1, columnCount);

                subsetDefinition.ColumnCount = columnCount;

                rowCount = itemCount / columnCount;
                if (itemCount % columnCount != 0)
                {
                    ++rowCount;
                }

                subsetDefinition.RowCount = rowCount;
            }
            else if (ActualShowMerged)
            {
                // A 2D grid keeps its subset counts; only the panel size includes the extra merged
                // column or row.
                if (subsetDefinition.ColumnDimension == ImageDimension.C)
                {
                    ++columnCount;
                }
                else if (subsetDefinition.RowDimension == ImageDimension.C)
                {
                    ++rowCount;
                }
            }

            double width = margin.Left + margin.Right + columnCount * itemWidth;
            double height = margin.Top + margin.Bottom + rowCount * itemHeight;

            // lockRenderPanel makes Render ignore any render caused while the size changes.
            try
            {
                lockRenderPanel = true;
                panel.Width = width;
                panel.Height = height;
            }
            finally
            {
                lockRenderPanel = false;
            }
        }

        /// <summary>
        /// Divides by on-screen pixels per image pixel, taken from the height: an image 500 high
        /// shown 100 high gives 0.2, so item point (40, 20) becomes (200, 100). Without a current
        /// accessor the point is returned unchanged.
        /// </summary>
        private Point TransformItemPointToImagePoint(Point itemPoint)
        {
            double x = itemPoint.X;
            double y = itemPoint.Y;

            if (CurrentImageAccessor != null)
            {
                double imageZoom = (imageHeight * Zoom) / CurrentImageAccessor.Bounds.SizeY;
                return new Point(x / imageZoom, y / imageZoom);
            }

            return itemPoint;
        }

        /// <summary>
        /// Determines whether the specified dimension is the row or the column dimension.
        /// </summary>
        /// <param name="dimension">The dimension.</param>
        /// <returns>
        /// 	<c>true</c> if the specified dimension is a row or a column dimension; otherwise, <c>false</c>.
        /// </returns>
        private bool IsRowOrColumnDimension(ImageDimension dimension)
        {
            return dimension == subsetDefinition.RowDimension || dimension == subsetDefinition.ColumnDimension;
        }

        /// <summary>
        /// Transposes the selection: each new item is built with the old row as first and the old
        /// column as second argument, so each cell keeps its place in the swapped grid.
        /// </summary>
        private void SwapSelectedItemsXY()
        {
            var tmpSelectedItems = new List<ImageGalleryItem>();

            foreach (ImageGalleryItem item in selectedItems)
            {
                var newItem = new ImageGalleryItem(item.Row, item.Column);
                tmpSelectedItems.Add(newItem);
            }

            selectedItems = tmpSelectedItems;
        }

        /// <summary>
        /// Exchanges every row and column subset setting so each stays with its dimension after the
        /// swap. Fields are written directly rather than through the setters, which would rebuild
        /// subsets, clear the selection and re-lay the grid mid-swap; the notifications are raised
        /// by hand instead.
        /// </summary>
        private void SwapSubsetSelectionXY()
        {
            // (1) Swap subset infos
            SubsetInfo tmpSubsetInfo = rowSubsetInfoByStep;
            rowSubsetInfoByStep = columnSubsetInfoByStep;
            columnSubsetInfoByStep = tmpSubsetInfo;
            tmpSubsetInfo = rowSubsetInfoByRange;
            rowSubsetInfoByRange = columnSubsetInfoByRange;
            columnSubsetInfoByRange = tmpSubsetInfo;

            // (2) Swap subset increment
            int tmpSubsetIdx = rowSubsetIncrement;
            rowSubsetIncrement = columnSubsetIncrement;
            columnSubsetIncrement = tmpSubsetIdx;
            OnPropertyChanged(() => RowSubsetIncrement);
            OnPropertyChanged(() => ColumnSubsetIncrement);

            // (3) Swap subset range start
            tmpSubsetIdx = rowSubsetRangeStart;
            rowSubsetRangeStart = columnSubsetRangeStart;
            columnSubsetRangeStart = tmpSubsetIdx;
            OnPropertyChanged(() => RowSubsetRangeStart);
            OnPropertyChanged(() => ColumnSubsetRangeStart);

            // (4) Swap subset range end
            tmpSubsetIdx = rowSubsetRangeEnd;
            rowSubsetRangeEnd = columnSubsetRangeEnd;
            columnSubsetRangeEnd = tmpSubsetIdx;
            OnPropertyChanged(() => RowSubsetRangeEnd);
            OnPropertyChanged(() => ColumnSubsetRangeEnd);

            // (5) Swap dimension subset modes
            string tmpSubsetMode = selectedRowDimensionSubsetMode;
            selectedRowDimensionSubsetMode = selectedColumnDimensionSubsetMode;
            selectedColumnDimensionSubsetMode = tmpSubsetMode;
            OnPropertyChanged(() => SelectedRowDimensionSubsetMode);
            OnPropertyChanged(() => SelectedColumnDimensionSubsetMode);
            OnPropertyChanged(() => IsRowSubsetByStepEnabled);
            OnPropertyChanged(() => IsColumnSubsetByStepEnabled);
            OnPropertyChanged(() => IsRowSubsetByRangeEnabled);
            OnPropertyChanged(() => IsColumnSubsetByRangeEnabled);
        }

        /// <summary>
        /// Resizes the inner zoom window to image size / innerZoom while the normalized point stays
        /// fixed: window 0 to 1000, innerZoom 1.25 and point 0.5 give width 800 and left 0 + 0.5 *
        /// (1000 - 800) = 100, keeping image x 500 under the point.
        /// </summary>
        private void UpdateInnerZoomRectangle(Point normalizedReference)
        {
            int newWidth = Math.Max((int)(ImageAccessorBounds.SizeX / innerZoom + 0.5), 1);
            int newHeight = Math.Max((int)(ImageAccessorBounds.SizeY / innerZoom + 0.5), 1);

            int oldWidth = (int)innerZoomRect.Width;
            int oldHeight = (int)innerZoomRect.Height;

            int newX = (int)(innerZoomRect.X + normalizedReference.X * (oldWidth - newWidth) + 0.5);
            int newY = (int)(innerZoomRect.Y + normalizedReference.Y * (oldHeight - newHeight) + 0.5);

            UpdateInnerZoomRectangle(newX, newY, newWidth, newHeight);
        }

        /// <summary>
        /// Keeps the window inside the accessor bounds by moving it, not resizing it: a start
        /// before the bounds is moved to their start, and an end past them is moved back. Example:
        /// bounds 0 to 1000 and a 200-wide window starting at 900 start at 800 instead.
        /// </summary>
        private void UpdateInnerZoomRectangle(double startX, double startY, double sizeX, double sizeY)
        {
            SubsetBounds renderBounds = ImageAccessorBounds;

            if (startX < renderBounds.StartX)
            {
                startX = renderBounds.StartX;
            }
            else if ((startX + sizeX) > (renderBounds.StartX + renderBounds.SizeX))
            {
                startX = renderBounds.StartX + renderBounds.SizeX - sizeX;
            }

            if (startY < renderBounds.StartY)
            {
                startY = renderBounds.StartY;
            }
            else if ((startY + sizeY) > (renderBounds.StartY + renderBounds.SizeY))
            {
                startY = renderBounds.StartY + renderBounds.SizeY - sizeY;
            }

            innerZoomRect = new Rect(startX, startY, sizeX, sizeY);
            InvalidateVisual();
        }

        private void UpdateImageWidthAndHeight()
        {
            UpdateImageWidthAndHeight(true);
        }

        /// <summary>
        /// Base cell size at zoom 1: width 100 and height 100 divided by the aspect ratio,
        /// truncated, so 2000 by 1000 gives 100 by 50 and 1000 by 800 gives 100 by 80; zero-sized
        /// bounds count as square. The inner zoom window resets to the full image when forced, when
        /// the height changed, or when it has no width yet.
        /// </summary>
        private void UpdateImageWidthAndHeight(bool forceUpdateInnerZoomRect)
        {
            ImageAccessor renderImageAccessor = GetRenderImageAccessor();
            if (renderImageAccessor != null)
            {
                double aspectRatio = 1.0;
                int sizeX = renderImageAccessor.Bounds.SizeX;
                int sizeY = renderImageAccessor.Bounds.SizeY;
                if (sizeX > 0 && sizeY > 0)
                {
                    aspectRatio = (double)sizeX / sizeY;
                }

                int newHeight = (int)(100.0 / aspectRatio);

                if (forceUpdateInnerZoomRect || imageHeight != newHeight || DoubleUtility.IsZero(innerZoomRect.Width))
                {
                    var bounds = renderImageAccessor.Bounds;
                    innerZoomRect = new Rect(bounds.StartX, bounds.StartY, bounds.SizeX, bounds.SizeY);
                }

                imageWidth = 100;
                imageHeight = newHeight;
            }
        }

        private ImageAccessor GetRenderImageAccessor()
        {
            // The current accessor, or the plugin's render accessor when a plugin is active; the
            // plugin is initialized and queried under pluginlock.
            ImageAccessor renderImageAccessor = CurrentImageAccessor;
            lock (pluginlock)
            {
                InitializePlugin();
                if (Plugin != null)
                {
                    renderImageAccessor = Plugin.GetRenderImageAccessor(ImageAccessorBounds);
                }
            }

            return renderImageAccessor;
        }

        private ImageDocument GetRenderDocument()
        {
            // Defaults to the bound document; with a plugin, the document behind the plugin's
            // render accessor, or null when the plugin's first render fails.
            ImageDocument result = Data as ImageDocument;
            lock (pluginlock)
            {
                InitializePlugin();
                if (Plugin != null)
                {
                    // We need to render first in order for the plugin to be able to set its bounds
                    // Passing null as display setting turns off any enhancement rendering
                    if (Plugin.GetBitmapSource(CurrentImageAccessor, CurrentImageAccessor.Bounds, null, 1, true) == null)
                    {
                        return null;
                    }

                    ImageAccessor renderImageAccessor = Plugin.GetRenderImageAccessor(ImageAccessorBounds);
                    if (renderImageAccessor != null)
                    {
                        result = renderImageAccessor.Container as ImageDocument;
                    }
                }
            }

            return result;
        }

        private void OnBoundsChanged()
        {
            // Skips work when the document bounds match the bounds already handled.
            if (ImageDocumentBounds == null || ImageDocumentBounds.Matches(lastImageBounds))
            {
                return;
            }

            var imageBounds = ImageDocumentBounds.Clone();

            UpdateDimensionNavigationUI(imageBounds);

            bool channelZTGedChanged = false;
            // Axis choices and default axes are rebuilt only when the document gains or loses
            // channels, Z or time; label arrays, subset definition and grid are refreshed on every
            // change.
            if (lastImageBounds == null
                || lastImageBounds.IsMultiChannel != imageBounds.IsMultiChannel
                || lastImageBounds.IsTimeLapse != imageBounds.IsTimeLapse
                || lastImageBounds.IsZStack != imageBounds.IsZStack)
            {
                GetGalleryDimensionCombinations();
                GetGalleryDimensionsForAxes();
                channelZTGedChanged = true;
            }

            lastImageBounds = imageBounds;
            InitializeDimensionLabels(imageBounds);

            if (channelZTGedChanged)
            {
                InitializeAxisDimensions();
            }

            UpdateSubsetDefinition(subsetDefinition.ColumnDimension, subsetDefinition.RowDimension);
            UpdateGrid();
        }

        /// <summary>
        /// Allocates empty label arrays sized to the valid T, Z and C ranges, null for invalid
        /// ones; the channel array gets one extra slot for the merged cell.
        /// UpdateDimensionLabelArrays fills them in place.
        /// </summary>
        private void InitializeDimensionLabels(SubsetBounds bounds)
        {
            if (bounds == null)
            {
                return;
            }

            if (bounds.ValidT)
            {
                timeLabels = new string[bounds.SizeT];
            }
            else
            {
                timeLabels = null;
            }

            if (bounds.ValidZ)
            {
                focusLabels = new string[bounds.SizeZ];
            }
            else
            {
                focusLabels = null;
            }

            if (bounds.ValidC)
            {
                channelLabels = new string[bounds.SizeC + 1];
            }
            else
            {
                channelLabels = null;
            }
        }

        /// <summary>
        /// In a 2D grid the ruler label arrays alias the matching dimension arrays, so filling
        /// those fills the rulers; in one dimension both are null, since no rulers are drawn.
        /// </summary>
        private void AssignRowAndColumnLabelArrays(SubsetDefinition subsetDefinition)
        {
            if (subsetDefinition.Is2Dimensional)
            {
                ImageDimension columnDimension = subsetDefinition.ColumnDimension;
                switch (columnDimension)
                {
                    case ImageDimension.T:
                        columnLabels = timeLabels;
                        break;
                    case ImageDimension.Z:
                        columnLabels = focusLabels;
                        break;
                    case ImageDimension.C:
                        columnLabels = channelLabels;
                        break;
                }

                switch (subsetDefinition.RowDimension)
                {
                    case ImageDimension.T:
                        rowLabels = timeLabels;
                        break;
                    case ImageDimension.Z:
                        rowLabels = focusLabels;
                        break;
                    case ImageDimension.C:
                        rowLabels = channelLabels;
                        break;
                }
            }
            else
            {
                columnLabels = null;
                rowLabels = null;
            }
        }

        /// <summary>
        /// Calculates the normalized position of the mouse (clicked position) within a rendered gallery image, without taking spacing between images into account.
        /// </summary>
        /// <param name="mousePosition">The position of the mouse in visual container's coordinates.</param>
        /// <returns>The horizontal and vertical position normalized to [0,1]. Or (-1, -1), if the users has clicked in the margin or the next item.</returns>
        private Point GetPositionWithinItem(Point mousePosition)
        {
            // Check boundaries
            if (mousePosition.X < 0 || mousePosition.Y < 0 || mousePosition.X > panel.ActualWidth || mousePosition.Y > panel.ActualHeight)
            {
                return new Point(-1, -1);
            }

            mousePosition -= new Vector(margin.Left, margin.Top);

            // Same cell lookup as GetItemPosition; positions over the ruler strips or in the
            // spacing right of or below an image give (-1, -1).
            int line = (int)(mousePosition.X / itemWidth);
            int row = (int)(mousePosition.Y / itemHeight);

            Point positionRelativeToViewport = mousePosition - new Vector(Viewport.Left, Viewport.Top);

            if (positionRelativeToViewport.X < 0 && positionRelativeToViewport.Y < 0
            || positionRelativeToViewport.X < 0
            || positionRelativeToViewport.Y < 0)
            {
                return new Point(-1, -1);
            }

            // Calculate x and y of position relative to item
            double x = mousePosition.X - (line * itemWidth);
            double y = mousePosition.Y - (row * itemHeight);

            // Filter spaces between items
            double width = itemWidth - DistanceX;
            double height = itemHeight - DistanceY;
            if (x > width || y > height)
            {
                return new Point(-1, -1);
            }

            // Example: a 202-wide cell with spacing 2 shows the image 200 wide, so an offset of
            // 101 gives 0.505.
            double normalizedX = x / width;
            double normalizedY = y / height;

            return new Point(normalizedX, normalizedY);
        }

        /// <summary>
        /// In 2D the merged cell is the last row or column along the channel axis. In one dimension
        /// it is the slot right after the last item: with ItemCount 7 and 4 columns that is row 1,
        /// column 3, since 1 * 4 + 3 = 7.
        /// </summary>
        private bool GetIsMergedImage(int row, int column, int rowCount, int columnCount, bool showMerged, bool is2Dimensional)
        {
            if (showMerged)
            {
                if (is2Dimensional)
                {
                    return (subsetDefinition.RowDimension == ImageDimension.C && row == rowCount - 1)
                        || (subsetDefinition.ColumnDimension == ImageDimension.C && column == columnCount - 1);
                }
                else
                {
                    return row * columnCount + column == subsetDefinition.ItemCount;
                }
            }

            return false;
        }

        /// <summary>
        /// With channels on an axis, single-channel cells use the prepared single-channel setting
        /// and the merged cell uses the merged setting only when the view shows the range
        /// indicator, which that clone turns off; otherwise the view's own DisplaySetting is used.
        /// </summary>
        private DisplaySetting GetDisplaySettingForGalleryItem(bool isMerged, DisplaySetting singleChannelSetting, DisplaySetting mergedChannelsSetting)
        {
            DisplaySetting displaySetting = DisplaySetting;

            if (IsRowOrColumnDimension(ImageDimension.C))
            {
                if (!isMerged)
                {
                    displaySetting = singleChannelSetting;
                }
                else
                {
                    if (displaySetting.ShowRangeIndicator)
                    {
                        displaySetting = mergedChannelsSetting;
                    }
                }
            }

            return displaySetting;
        }

        /// <summary>
        /// Clone of the accessor bounds narrowed to one index along each axis in use; the starts
        /// are set per cell later.
        /// </summary>
        private SubsetBounds GetBoundsForSingleGalleryItem(SubsetBounds renderImageAccessorBounds)
        {
            SubsetBounds subBounds = renderImageAccessorBounds.Clone();
            if (subsetDefinition.ColumnDimension != ImageDimension.None)
            {
                subBounds.SetSize(subsetDefinition.ColumnDimension, 1);
            }

            if (subsetDefinition.RowDimension != ImageDimension.None)
            {
                subBounds.SetSize(subsetDefinition.RowDimension, 1);
            }

            return subBounds;
        }

        /// <summary>
        /// Replaces the X/Y window with the inner zoom rectangle rounded to whole pixels; an empty
        /// rectangle leaves the bounds unchanged.
        /// </summary>
        private void ClipBoundsByInnerZoomRect(SubsetBounds bounds)
        {
            if (innerZoomRect != Rect.Empty)
            {
                bounds.StartX = (int)(innerZoomRect.X + 0.5);
                bounds.StartY = (int)(innerZoomRect.Y + 0.5);
                bounds.SizeX = (int)(innerZoomRect.Width + 0.5);
                bounds.SizeY = (int)(innerZoomRect.Height + 0.5);
            }
        }

        /// <summary>
        /// Points the shared bounds at one cell. In 2D each axis gets its cell's dimension index
        /// plus the accessor start; in one dimension the linear index row * ColumnCount + column is
        /// mapped through the axis in use. The channel range then becomes all channels for
        /// multi-channel accessors, or one channel at the start just set.
        /// </summary>
        private void AdjustSubBoundsForCurrentGalleryItem(SubsetBounds subBounds, int row, int column, int startRow, int startColumn, bool is2Dimensional, bool isMultiChannelImageAccessor)
        {
            if (is2Dimensional)
            {
                int columnIndex = ConvertRelativeSubsetIndexToDimensionIndex(column, subsetDefinition.ColumnDimension);
                int rowIndex = ConvertRelativeSubsetIndexToDimensionIndex(row, subsetDefinition.RowDimension);
                subBounds.SetStart(subsetDefinition.ColumnDimension, columnIndex + startColumn);
                subBounds.SetStart(subsetDefinition.RowDimension, rowIndex + startRow);
            }
            else
            {
                int relSubsetIdx = row * subsetDefinition.ColumnCount + column;

                if (subsetDefinition.ColumnDimension != ImageDimension.None)
                {
                    int dimIdx = ConvertRelativeSubsetIndexToDimensionIndex(relSubsetIdx, subsetDefinition.ColumnDimension);
                    subBounds.SetStart(subsetDefinition.ColumnDimension, dimIdx + startColumn);
                }
                else if (subsetDefinition.RowDimension != ImageDimension.None)
                {
                    int dimIdx = ConvertRelativeSubsetIndexToDimensionIndex(relSubsetIdx, subsetDefinition.RowDimension);
                    subBounds.SetStart(subsetDefinition.RowDimension, dimIdx + startRow);
                }
            }

            if (isMultiChannelImageAccessor)
            {
                subBounds.StartC = 0;
                subBounds.SizeC = ImageDocumentBounds.SizeC;
            }
            else
            {
                subBounds.SizeC = 1;
            }
        }

        /// <summary>
        /// Picks the row or column index subset for the dimension, row first; a dimension on
        /// neither axis gives 0.
        /// </summary>
        private int ConvertRelativeSubsetIndexToDimensionIndex(int relativeSubsetIndex, ImageDimension dimension)
        {
            if (dimension == subsetDefinition.RowDimension)
            {
                return ConvertRelativeSubsetIndexToDimensionIndex(relativeSubsetIndex, subsetDefinition.RowIndexSubset);
            }

            if (dimension == subsetDefinition.ColumnDimension)
            {
                return ConvertRelativeSubsetIndexToDimensionIndex(relativeSubsetIndex, subsetDefinition.ColumnIndexSubset);
            }

            return 0;
        }

        /// <summary>
        /// Finds the cell showing the given bounds, or null when they span more than one index
        /// along an axis. In one dimension the relative index wraps into the grid: index 7 with 3
        /// columns is row 2, column 1.
        /// </summary>
        private ImageGalleryItem GetGalleryItemForBounds(SubsetBounds bounds)
        {
            if (bounds == null)
            {
                return null;
            }

            if (bounds.GetSize(subsetDefinition.ColumnDimension) > 1
            || bounds.GetSize(subsetDefinition.RowDimension) > 1)
            {
                return null;
            }

            int row;
            int column;

            int columnDimensionInt = bounds.GetStart(subsetDefinition.ColumnDimension);
            int rowDimensionInt = bounds.GetStart(subsetDefinition.RowDimension);

            if (subsetDefinition.Is2Dimensional)
            {
                column = ConvertDimensionIndexToRelativeSubsetIndex(
                    columnDimensionInt,
                    subsetDefinition.ColumnDimension);

                row = ConvertDimensionIndexToRelativeSubsetIndex(
                    rowDimensionInt,
                    subsetDefinition.RowDimension);
            }
            else
            {
                int dimensionInt = 0;
                if (subsetDefinition.ColumnDimension != ImageDimension.None)
                {
                    dimensionInt = ConvertDimensionIndexToRelativeSubsetIndex(
                        columnDimensionInt,
                        subsetDefinition.ColumnDimension);
                }
                else if (subsetDefinition.RowDimension != ImageDimension.None)
                {
                    dimensionInt = ConvertDimensionIndexToRelativeSubsetIndex(
                        rowDimensionInt,
                        subsetDefinition.RowDimension);
                }

                row = dimensionInt / subsetDefinition.ColumnCount;
                column = dimensionInt % subsetDefinition.ColumnCount;
            }

            return new ImageGalleryItem(column, row);
        }

        private int ConvertDimensionIndexToRelativeSubsetIndex(int dimensionIndex, ImageDimension dimension)
        {
            if (dimension == subsetDefinition.RowDimension)
            {
                return ConvertDimensionIndexToRelativeSubsetIndex(dimensionIndex, subsetDefinition.RowIndexSubset);
            }

            if (dimension == subsetDefinition.ColumnDimension)
            {
                return ConvertDimensionIndexToRelativeSubsetIndex(dimensionIndex, subsetDefinition.ColumnIndexSubset);
            }

            return 0;
        }

        /// <summary>
        /// 2D: every cell of the grid, with any merged row or column already in the counts. 1D: the
        /// item count plus one for the merged item.
        /// </summary>
        private int GetItemCountForRender(int rowCount, int columnCount, bool is2Dimensional, bool isShowMerged)
        {
            if (is2Dimensional)
            {
                return rowCount * columnCount;
            }

            int itemCount = subsetDefinition.ItemCount;
            if (isShowMerged)
            {
                ++itemCount;
            }

            return itemCount;
        }

        /// <summary>
        /// A step subset covers the whole dimension from 0 to size - 1 with the chosen increment;
        /// it is rebuilt only while the column axis is in use.
        /// </summary>
        private void UpdateColumnSubsetInfoByStep()
        {
            ImageDimension columnDimension = subsetDefinition.ColumnDimension;
            if (columnDimension != ImageDimension.None)
            {
                columnSubsetInfoByStep = CreateSubsetInfo(columnDimension, 0, columnDimensionSize - 1, columnSubsetIncrement);
            }

            UpdateForChangedSubsetInfo();
        }

        private void UpdateRowSubsetInfoByStep()
        {
            ImageDimension rowDimension = subsetDefinition.RowDimension;
            if (rowDimension != ImageDimension.None)
            {
                rowSubsetInfoByStep = CreateSubsetInfo(rowDimension, 0, rowDimensionSize - 1, rowSubsetIncrement);
            }

            UpdateForChangedSubsetInfo();
        }

        /// <summary>
        /// Range subsets turn the 1-based UI range into 0-based indices with step 1: range 2 to 5
        /// covers indices 1 to 4.
        /// </summary>
        private void UpdateColumnSubsetInfoByRange()
        {
            ImageDimension columnDimension = subsetDefinition.ColumnDimension;
            if (columnDimension != ImageDimension.None)
            {
                columnSubsetInfoByRange = CreateSubsetInfo(columnDimension, columnSubsetRangeStart - 1, columnSubsetRangeEnd - 1, 1);
            }

            UpdateForChangedSubsetInfo();
        }

        private void UpdateRowSubsetInfoByRange()
        {
            ImageDimension rowDimension = subsetDefinition.RowDimension;
            if (rowDimension != ImageDimension.None)
            {
                rowSubsetInfoByRange = CreateSubsetInfo(rowDimension, rowSubsetRangeStart - 1, rowSubsetRangeEnd - 1, 1);
            }

            UpdateForChangedSubsetInfo();
        }

        /// <summary>
        /// Selected cells refer to positions that change with the subset, so they are cleared
        /// before definition and grid are recomputed.
        /// </summary>
        private void UpdateForChangedSubsetInfo()
        {
            selectedItems.Clear();
            UpdateSubsetDefinitionDependingOnSubsetMode();
            UpdateGrid();
        }

        /// <summary>
        /// Discards both column subsets and resets step 1 and range 1 to size; fields are set
        /// directly so the setters' rebuild and grid update do not run, with notifications raised
        /// by hand. Without a render document or column axis only the subsets are discarded.
        /// </summary>
        private void ResetColumnSubsetProperties()
        {
            columnSubsetInfoByStep = null;
            columnSubsetInfoByRange = null;
            ImageDocument renderDocument = GetRenderDocument();
            if (renderDocument != null && selectedColumnDimension != ImageDimension.None)
            {
                columnSubsetIncrement = 1;
                OnPropertyChanged(() => ColumnSubsetIncrement);

                columnSubsetRangeStart = 1;
                OnPropertyChanged(() => ColumnSubsetRangeStart);

                int range = Math.Max(1, renderDocument.Bounds.GetSize(selectedColumnDimension));
                columnSubsetRangeEnd = range;
                OnPropertyChanged(() => ColumnSubsetRangeEnd);
            }
        }

        /// <summary>
        /// Row counterpart of ResetColumnSubsetProperties.
        /// </summary>
        private void ResetRowSubsetProperties()
        {
            rowSubsetInfoByStep = null;
            rowSubsetInfoByRange = null;
            ImageDocument renderDocument = GetRenderDocument();
            if (renderDocument != null && selectedRowDimension != ImageDimension.None)
            {
                rowSubsetIncrement = 1;
                OnPropertyChanged(() => RowSubsetIncrement);

                rowSubsetRangeStart = 1;
                OnPropertyChanged(() => RowSubsetRangeStart);

                int range = Math.Max(1, renderDocument.Bounds.GetSize(selectedRowDimension));
                rowSubsetRangeEnd = range;
                OnPropertyChanged(() => RowSubsetRangeEnd);
            }
        }

        /// <summary>
        /// Recomputes both axes' index subsets and counts, then the item count; callers update the
        /// grid afterwards.
        /// </summary>
        private void UpdateSubsetDefinitionDependingOnSubsetMode()
        {
            UpdateSubsetDefinitionForColumnDependingOnSubsetMode();
            UpdateSubsetDefinitionForRowDependingOnSubsetMode();
            subsetDefinition.ItemCount = subsetDefinition.RowCount * subsetDefinition.ColumnCount;
        }

        /// <summary>
        /// Uses the step or range subset when that mode is selected and its subset exists for the
        /// column dimension, taking the number of its indices within the dimension size as column
        /// count. Every other case, including mode All and an unused axis, clears the subset and
        /// shows the full size.
        /// </summary>
        private void UpdateSubsetDefinitionForColumnDependingOnSubsetMode()
        {
            bool hasValidSubsetDefinition = false;

            if (subsetDefinition.ColumnDimension != ImageDimension.None)
            {
                switch (selectedColumnDimensionSubsetMode)
                {
                    case "FitToScreen":
                        break;
                    case "SubsetByStep":
                        if (columnSubsetInfoByStep == null)
                        {
                            break;
                        }

                        SubsetInfo.DimensionIndexSubset indexSubsetByStep = columnSubsetInfoByStep.FindIndexInfo(selectedColumnDimension);
                        if (indexSubsetByStep == null)
                        {
                            break;
                        }

                        subsetDefinition.ColumnIndexSubset = indexSubsetByStep;
                        subsetDefinition.ColumnCount = indexSubsetByStep.CountItemsInRange(0, ColumnDimensionSize);
                        hasValidSubsetDefinition = true;
                        break;
                    case "SubsetByRange":
                        if (columnSubsetInfoByRange != null)
                        {
                            SubsetInfo.DimensionIndexSubset indexSubsetByRange = columnSubsetInfoByRange.FindIndexInfo(selectedColumnDimension);
                            if (indexSubsetByRange != null)
                            {
                                subsetDefinition.ColumnIndexSubset = indexSubsetByRange;
                                subsetDefinition.ColumnCount = indexSubsetByRange.CountItemsInRange(0, ColumnDimensionSize);
                                hasValidSubsetDefinition = true;
                            }
                        }

                        break;
                }
            }

            if (!hasValidSubsetDefinition)
            {
                subsetDefinition.ColumnIndexSubset = null;
                subsetDefinition.ColumnCount = ColumnDimensionSize;
            }
        }

        /// <summary>
        /// Row counterpart of the column method, with the same fallback to the full row size.
        /// </summary>
        private void UpdateSubsetDefinitionForRowDependingOnSubsetMode()
        {
            bool hasValidSubsetDefinition = false;

            if (subsetDefinition.RowDimension != ImageDimension.None)
            {
                switch (selectedRowDimensionSubsetMode)
                {
                    case "FitToScreen":
                        break;
                    case "SubsetByStep":
                        if (rowSubsetInfoByStep == null)
                        {
                            break;
                        }

                        SubsetInfo.DimensionIndexSubset indexSubsetByStep = rowSubsetInfoByStep.FindIndexInfo(selectedRowDimension);
                        if (indexSubsetByStep == null)
                        {
                            break;
                        }

                        subsetDefinition.RowIndexSubset = indexSubsetByStep;
                        subsetDefinition.RowCount = indexSubsetByStep.CountItemsInRange(0, RowDimensionSize);
                        hasValidSubsetDefinition = true;
                        break;
                    case "SubsetByRange":
                        if (rowSubsetInfoByRange != null)
                        {
                            SubsetInfo.DimensionIndexSubset indexSubsetByRange = rowSubsetInfoByRange.FindIndexInfo(selectedRowDimension);
                            if (indexSubsetByRange != null)
                            {
                                subsetDefinition.RowIndexSubset = indexSubsetByRange;
                                subsetDefinition.RowCount = indexSubsetByRange.CountItemsInRange(0, RowDimensionSize);
                                hasValidSubsetDefinition = true;
                            }
                        }

                        break;
                }
            }

            if (!hasValidSubsetDefinition)
            {
                subsetDefinition.RowIndexSubset = null;
                subsetDefinition.RowCount = RowDimensionSize;
            }
        }

        private void HandleImageStructureChanged()
        {
        }

        private void HandleRegionDataChanged(DataChangedEventArgs e)
        {
            // Re-renders cached thumbnails overlapping the changed region and remembers the
            // region.
            var imageDocument = Data as ImageDocument;
            if (imageDocument == null)
            {
                return;
            }

            SubsetBounds changedBounds = e.Bounds;
            UpdateBitmapAsync(changedBounds);
            lastBounds = changedBounds;
        }

        private void UpdateBitmapAsync(SubsetBounds updateBounds)
        {
            // Only bounds with valid X and Y ranges can be mapped onto cached bitmaps; others are
            // ignored.
            if (!updateBounds.ValidX || !updateBounds.ValidY)
            {
                return;
            }

            visualCache.UpdateCacheBitmaps(updateBounds, UpdateBitmapSourceAsync);
        }

        /// <summary>
        /// Re-renders the part of one cached bitmap covered by a changed region. The region is
        /// mapped to bitmap pixels with the item's scale, grown by one pixel on each side to cover
        /// rounding, clipped to the bitmap, and mapped back to image pixels for the accessor that
        /// supplies the new pixels.
        /// </summary>
        private void UpdateBitmapSourceAsync(VisualCacheItem cacheItem, SubsetBounds updateBounds)
        {
            if (cacheItem == null || updateBounds == null)
            {
                return;
            }

            ImageDocument imageDocument = GetRenderDocument();
            SubsetBounds bounds = cacheItem.Bounds;
            if (imageDocument == null || bounds == null)
            {
                return;
            }

            var displaySetting = DisplaySetting;

            // With channels on an axis the setting depends on whether the cached bitmap shows one
            // channel or all of them.
            if (IsRowOrColumnDimension(ImageDimension.C))
            {
                // Determine whether channelImageAccessor or overlayImageAccessor is shown
                bool isMultiChannelImageAccessor = bounds.SizeC > 1;
                var displaySettingForSingleChannelImages = GetDisplaySettingForSingleChannelImages();
                var displaySettingForMergedChannelImages = GetDisplaySettingForMergedChannelImages();
                displaySetting = GetDisplaySettingForGalleryItem(isMultiChannelImageAccessor, displaySettingForSingleChannelImages, displaySettingForMergedChannelImages);
            }

            double scale = cacheItem.Scale;
            // Example: scale 0.5, item StartX 0 and a change at x 100 with width 40 give left 50,
            // grown to 49, and width 20, grown to 22, which map back to StartX 98 and SizeX 44.
            int left = (int)((updateBounds.StartX - bounds.StartX) * scale);
            int top = (int)((updateBounds.StartY - bounds.StartY) * scale);
            int width = (int)(updateBounds.SizeX * scale);
            int height = (int)(updateBounds.SizeY * scale);
            --left;
            --top;
            width += 2;
            height += 2;
            left = Math.Max(0, left);
            top = Math.Max(0, top);
            width = Math.Max(width, 1);
            height = Math.Max(height, 1);

            var updateRect = new Int32Rect(left, top, width, height);

            if (cacheItem.Bitmap != null)
            {
                var extent = new Int32Rect(0, 0, (int)(cacheItem.Bitmap.Width + 0.5), (int)(cacheItem.Bitmap.Height + 0.5));
                updateRect = Int32RectExtensions.Intersect(updateRect, extent);
            }

            SubsetBounds newBounds = bounds.Clone();
            newBounds.StartX = (int)(updateRect.X / scale) + bounds.StartX;
            newBounds.StartY = (int)(updateRect.Y / scale) + bounds.StartY;
            newBounds.SizeX = (int)(updateRect.Width / scale + 0.5);
            newBounds.SizeY = (int)(updateRect.Height / scale + 0.5);

            ImageAccessor updateAccessor = imageDocument.CreateAccessor(newBounds);

            visualCache.UpdateWriteableBitmapAsync(cacheItem, displaySetting, updateAccessor, updateRect, Redraw);
        }

        private bool CanSetModeDrawOverlay(string category)
        {
            // Without EnabledTools everything is allowed; otherwise the category must appear
            // between pipes, so 'Scale' does not match '|ScaleBarGraphics|'.
            return EnabledTools == null || EnabledTools.Contains("|" + category + "|");
        }

        /// <summary>
        /// Debounces repaint requests from background fills: each call restarts a 100 ms timer, so
        /// a burst of writes yields one InvalidateVisual 100 ms after the last. The handler is
        /// detached before being attached, so it is never attached twice, and a cancelled fill only
        /// stops the timer.
        /// </summary>
        private void Redraw(bool wasCanceled)
        {
            updateTimer.Stop();
            updateTimer.Tick -= UpdateTimerTick;
            if (!wasCanceled)
            {
                updateTimer.Tick += UpdateTimerTick;
                updateTimer.Interval = TimeSpan.FromMilliseconds(100);
                updateTimer.Start();
            }
        }

        /// <summary>
        /// One-shot: stops and detaches itself before repainting.
        /// </summary>
        private void UpdateTimerTick(object sender, EventArgs e)
        {
            updateTimer.Stop();
            updateTimer.Tick -= UpdateTimerTick;
            InvalidateVisual();
        }

        #endregion //Private

        #region GalleryCreateImage

        /// <summary> Gets the creation mode list items. </summary>
        public MetadataListItemCollection CreationModeListItems
        {
            get { return creationModeListItems; }
        }

        /// <summary> Gets or sets the creation mode. </summary>
        public string CreationMode
        {
            get { return creationMode; }
            // Empty values and repeats are ignored; the dependent enabled flags are re-announced
            // with each change.
            set
            {
                if (!string.IsNullOrEmpty(value) && creationMode != value)
                {
                    creationMode = value;
                    OnPropertyChanged(() => CreationMode);
                    OnPropertyChanged(() => IsRangeEnabled);
                    OnPropertyChanged(() => CreateImageEnabled);
                    OnPropertyChanged(() => IsCreationModeGalleryViewEnabled);
                }
            }
        }

        /// <summary>Gets the GalleryImage creation mode list items.</summary>
        public MetadataListItemCollection GalleryImageCreationModeItems
        {
            get { return galleryImageCreationModeItems; }
        }

        /// <summary>Gets or sets the GalleryImage creation mode.</summary>
        public string GalleryImageCreationMode
        {
            get { return galleryImageCreationMode; }
            // Single image, time series or Z-stack output; GetSizeTForGalleryImage and
            // GetSizeZForGalleryImage read it.
            set
            {
                if (!string.IsNullOrEmpty(value) && galleryImageCreationMode != value)
                {
                    galleryImageCreationMode = value;
                    OnPropertyChanged(() => GalleryImageCreationMode);
                }
            }
        }

        /// <summary>Gets or sets a value that indicates whether channel image annotations or overlays are burnt-in as well.</summary>
        public bool AreAnnotationsBurntIn
        {
            get
            {
                return areAnnotationsBurntIn;
            }
            // When on, CreateGalleryImage renders overlays into the pixels; when off, it copies
            // them as editable graphics.
            set
            {
                if (areAnnotationsBurntIn != value)
                {
                    areAnnotationsBurntIn = value;
                    OnPropertyChanged(() => AreAnnotationsBurntIn);
                }
            }
        }

        /// <summary>Gets or sets the value that indicates whether the creation of a new image from a selection made in the gallery is enabled.</summary>
        public bool CreateSubsetImageFromSelectionEnabled
        {
            get { return createSubsetImageFromSelectionEnabled; }

            // Re-announces CreateImageEnabled, which depends on this flag in selection subset
            // mode.
            set
            {
                createSubsetImageFromSelectionEnabled = value;
                OnPropertyChanged(() => CreateSubsetImageFromSelectionEnabled);
                OnPropertyChanged(() => CreateImageEnabled);
            }
        }

        /// <summary> Gets or sets if the image should be created. </summary>
        public bool CreateImageEnabled
        {
            get
            {
                // Create image is not enabled while subset selection mode is active and the selection is false
                if ((creationMode == CreationModeSelectionSubset) && (!createSubsetImageFromSelectionEnabled))
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>Gets or sets the input image.</summary>
        public ImageDocument InputImage
        {
            get { return inputImage; }
            set
            {
                inputImage = value;
                OnPropertyChanged(() => InputImage);
            }
        }

        /// <summary>Gets or sets the output image.</summary>
        public ImageDocument OutputImage
        {
            get { return outputImage; }
            set
            {
                outputImage = value;
                OnPropertyChanged(() => OutputImage);
            }
        }

        /// <summary> Gets a value that indicates whether the range subset tab is enabled </summary>
        public bool IsRangeEnabled
        {
            // Range inputs apply only in range subset mode; GetSubsetInfoForCreateImage reads
            // this.
            get { return (creationMode == CreationModeRangeSubset) ? true : false; }
        }

        /// <summary> Gets a value that indicates whether the creation mode gallery tab is enabled </summary>
        public bool IsCreationModeGalleryViewEnabled
        {
            get { return (creationMode == CreationModeGalleryView) ? true : false; }
        }

        /// <summary>Gets a value indicating whether range column properties are visible.</summary>
        public bool RangeColumnPropertiesVisible
        {
            get
            {
                return rangeColumnPropertiesVisible;
            }
            set
            {
                rangeColumnPropertiesVisible = value;
                OnPropertyChanged(() => RangeColumnPropertiesVisible);
            }
        }

        /// <summary>Gets a value indicating whether range row properties are visible.</summary>
        public bool RangeRowPropertiesVisible
        {
            get
            {
                return rangeRowPropertiesVisible;
            }
            set
            {
                rangeRowPropertiesVisible = value;
                OnPropertyChanged(() => RangeRowPropertiesVisible);
            }
        }

        /// <summary>Gets a value indicating whether range properties separator is visible.</summary>
        public bool RangePropertiesSeparatorVisible
        {
            get
            {
                return rangePropertiesSeparatorVisible;
            }
            set
            {
                rangePropertiesSeparatorVisible = value;
                OnPropertyChanged(() => RangePropertiesSeparatorVisible);
            }
        }

        /// <summary>Gets or sets the range column label.</summary>
        public string RangeColumnLabel
        {
            get
            {
                return rangeColumnLabel;
            }
            set
            {
                if (value != null)
                {
                    rangeColumnLabel = value;
                    OnPropertyChanged(() => RangeColumnLabel);
                }
            }
        }

        /// <summary>Gets or sets the range row label.</summary>
        public string RangeRowLabel
        {
            get
            {
                return rangeRowLabel;
            }
            set
            {
                if (value != null)
                {
                    rangeRowLabel = value;
                    OnPropertyChanged(() => RangeRowLabel);
                }
            }
        }

        /// <summary>Gets or sets the range column min.</summary>
        public int RangeColumnMin
        {
            get
            {
                return rangeColumnMin;
            }
            set
            {
                rangeColumnMin = value;
                OnPropertyChanged(() => RangeColumnMin);
            }
        }

        /// <summary>Gets or sets the range column max.</summary>
        public int RangeColumnMax
        {
            get
            {
                return rangeColumnMax;
            }
            set
            {
                rangeColumnMax = value;
                OnPropertyChanged(() => RangeColumnMax);
            }
        }

        /// <summary>Gets or sets the range column start.</summary>
        public int RangeColumnStart
        {
            get
            {
                return rangeColumnStart;
            }
            set
            {
                rangeColumnStart = value;
                OnPropertyChanged(() => RangeColumnStart);
            }
        }

        /// <summary>Gets or sets the range column end.</summary>
        public int RangeColumnEnd
        {
            get
            {
                return rangeColumnEnd;
            }
            set
            {
                rangeColumnEnd = value;
                OnPropertyChanged(() => RangeColumnEnd);
            }
        }

        /// <summary>Gets or sets the range column step.</summary>
        public int RangeColumnStep
        {
            get
            {
                return rangeColumnStep;
            }
            set
            {
                rangeColumnStep = value;
                OnPropertyChanged(() => RangeColumnStep);
            }
        }

        /// <summary>Gets or sets the range row min.</summary>
        public int RangeRowMin
        {
            get
            {
                return rangeRowMin;
            }
            set
            {
                rangeRowMin = value;
                OnPropertyChanged(() => RangeRowMin);
            }
        }

        /// <summary>Gets or sets the range row max.</summary>
        public int RangeRowMax
        {
            get
            {
                return rangeRowMax;
            }
            set
            {
                rangeRowMax = value;
                OnPropertyChanged(() => RangeRowMax);
            }
        }

        /// <summary>Gets or sets the range row start.</summary>
        public int RangeRowStart
        {
            get
            {
                return rangeRowStart;
            }
            set
            {
                rangeRowStart = value;
                OnPropertyChanged(() => RangeRowStart);
            }
        }

        /// <summary>Gets or sets the range row end.</summary>
        public int RangeRowEnd
        {
            get
            {
                return rangeRowEnd;
            }
            set
            {
                rangeRowEnd = value;
                OnPropertyChanged(() => RangeRowEnd);
            }
        }

        /// <summary>Gets or sets the range row step.</summary>
        public int RangeRowStep
        {
            get
            {
                return rangeRowStep;
            }
            set
            {
                rangeRowStep = value;
                OnPropertyChanged(() => RangeRowStep);
            }
        }

        /// <summary> Create image </summary>
        /// <returns>The created subset image.</returns>
        public ImageDocument CreateImage()
        {
            // Shows a wait cursor for the whole creation; gallery view mode builds the composed
            // gallery image, the other modes a subset image.
            using (new OverrideCursor(Cursors.Wait))
            {
                if (CreationMode == CreationModeGalleryView)
                {
                    return CreateGalleryImage();
                }

                return CreateSubsetImage();
            }
        }

        /// <summary>
        /// Clear the list of selected items (=gallery images).
        /// </summary>
        public void ClearSelectedItemsAndDimensionSubsets()
        {
            // Clears both the cell selection and the dimension subsets
            // AddSelectionToDimensionSubsets gathered from it; no repaint is requested.
            selectedItems.Clear();
            dimensionSubsetsFromSelectedItems.Clear();
        }

        /// <summary>Clears the selected items.</summary>
        public void ClearSelectedItems()
        {
            // The gathered dimension subsets stay.
            selectedItems.Clear();
        }

        /// <summary>Selects all items.</summary>
        public void SelectAllItems()
        {
            // Selects every cell, including the merged channel row or column counted by RowCount
            // and ColumnCount, after clearing earlier subsets.
            ClearSelectedItemsAndDimensionSubsets();

            int columnCount = ColumnCount;
            int rowCount = RowCount;
            for (int i = 0; i < columnCount; ++i)
            {
                for (int j = 0; j < rowCount; ++j)
                {
                    selectedItems.Add(new ImageGalleryItem(i, j));
                }
            }

            InvalidateVisual();
        }

        /// <summary>
        /// Adds the specified item to the selected items
        /// </summary>
        /// <param name="item">The item to add.</param>
        public void AddItemToSelectedItems(ImageGalleryItem item)
        {
            // No duplicate check is made; RemoveItemFromSelectedItems removes one matching entry
            // per call.
            selectedItems.Add(item);
            InvalidateVisual();
        }

        /// <summary>
        /// Removes the specified item from the selected items
        /// </summary>
        /// <param name="item">The item to remove.</param>
        public void RemoveItemFromSelectedItems(ImageGalleryItem item)
        {
            // Items are matched by row and column, not by reference, and the loop breaks right
            // after removing, which keeps the enumeration valid.
            foreach (ImageGalleryItem selected in selectedItems)
            {
                if (item.Column == selected.Column && item.Row == selected.Row)
                {
                    selectedItems.Remove(selected);
                    break;
                }
            }

            InvalidateVisual();
        }

        /// <summary>
        /// Get the Subset Info for selected boundaries.
        /// </summary>
        /// <param name="boundary1">The x axis boundary.</param>
        /// <param name="boundary2">The y axis boundary.</param>
        public void AddSelectionToDimensionSubsets(ImageGalleryItem boundary1, ImageGalleryItem boundary2)
        {
            // Turns a selection between two cells into index intervals and adds them to the
            // selection subsets that GetSubsetInfoForCreateImage uses.
            int dimensionXStart = 0;
            int dimensionXEnd = 0;
            ImageDimension dimensionX = subsetDefinition.ColumnDimension;
            SubsetInfo.DimensionIndexSubset indexSubsetX = subsetDefinition.ColumnIndexSubset;

            int dimensionYStart = 0;
            int dimensionYEnd = 0;
            ImageDimension dimensionY = subsetDefinition.RowDimension;
            SubsetInfo.DimensionIndexSubset indexSubsetY = subsetDefinition.RowIndexSubset;

            int sizeChannel = 0;
            // sizeChannel is the index of the merged channel cell, which must not enter a subset.
            if (subsetDefinition.ColumnDimension == ImageDimension.C)
            {
                sizeChannel = columnDimensionSize; // or ColumnCount
            }
            else if (subsetDefinition.RowDimension == ImageDimension.C)
            {
                sizeChannel = rowDimensionSize; // or RowCount
            }

            if (subsetDefinition.Is2Dimensional)
            {
                // For two dimensional subset settings we only allow rectangular selections
                dimensionXStart = Math.Min(boundary1.Column, boundary2.Column);
                // Example: cells (column 3, row 0) and (column 1, row 2) select columns 1 to 3 and
                // rows 0 to 2.
                dimensionXEnd = Math.Max(boundary1.Column, boundary2.Column);
                dimensionYStart = Math.Min(boundary1.Row, boundary2.Row);
                dimensionYEnd = Math.Max(boundary1.Row, boundary2.Row);
            }
            else
            {
                // For one dimensional subset settings we allow almost any selection but will restrict it to spiral selections
                // Swap dimension info X to Y if dimension X is undefined
                if (subsetDefinition.ColumnDimension == ImageDimension.None)
                {
                    dimensionX = subsetDefinition.RowDimension;
                    dimensionY = ImageDimension.None;
                    indexSubsetX = subsetDefinition.RowIndexSubset;
                    indexSubsetY = null;
                }

                // Cache normalized one dimensional range values
                dimensionXStart = boundary1.Row * subsetDefinition.ColumnCount + boundary1.Column;
                dimensionXEnd = boundary2.Row * subsetDefinition.ColumnCount + boundary2.Column;

                // Swap if end < start
                if (dimensionXEnd < dimensionXStart)
                {
                    int tmp = dimensionXStart;
                    dimensionXStart = dimensionXEnd;
                    dimensionXEnd = tmp;
                }
            }

            // Dimension X handling
            if (dimensionX != ImageDimension.None)
            {
                // Overlay channel may be not added to the selection
                int dimensionIndexXStart = ConvertRelativeSubsetIndexToDimensionIndex(dimensionXStart, dimensionX);
                int dimensionIndexXEnd = ConvertRelativeSubsetIndexToDimensionIndex(dimensionXEnd, dimensionX);

                // The interval is skipped when it starts at the merged channel cell, and it keeps
                // the first increment of the axis's index subset, so a selection made while a step
                // subset is shown keeps that step.
                if (dimensionX != ImageDimension.C || dimensionIndexXStart != sizeChannel)
                {
                    // Increment is already existing if user is doing a range selection
                    int dimensionIncrementX = 1;
                    if (indexSubsetX != null && indexSubsetX.Intervals.Count > 0)
                    {
                        dimensionIncrementX = indexSubsetX.Intervals[0].Increment;
                    }

                    AddIntervalToDimensionSubset(dimensionX, dimensionIndexXStart, dimensionIndexXEnd, dimensionIncrementX);
                }
            }

            // Dimension Y handling
            if (dimensionY != ImageDimension.None)
            {
                // Overlay channel may be not added to the selection
                int dimensionIndexYStart = ConvertRelativeSubsetIndexToDimensionIndex(dimensionYStart, dimensionY);
                int dimensionIndexYEnd = ConvertRelativeSubsetIndexToDimensionIndex(dimensionYEnd, dimensionY);

                // Same rules for the row axis.
                if (dimensionY != ImageDimension.C || dimensionIndexYStart != sizeChannel)
                {
                    int dimensionIncrementY = 1;
                    if (indexSubsetY != null && indexSubsetY.Intervals.Count > 0)
                    {
                        dimensionIncrementY = indexSubsetY.Intervals[0].Increment;
                    }

                    AddIntervalToDimensionSubset(dimensionY, dimensionIndexYStart, dimensionIndexYEnd, dimensionIncrementY);
                }
            }
        }

        /// <summary>
        /// Get the subset info that fits to the gallery and image creation settings
        /// </summary>
        public SubsetInfo GetSubsetInfoForCreateImage()
        {
            // In range mode the 1-based range fields become 0-based intervals with their step for
            // each axis in use, as long as end is not before start; otherwise the subsets gathered
            // from the selection are used, and with none the result is empty.
            var dimensionSubsets = new List<SubsetInfo.DimensionSubset>();

            if (IsRangeEnabled)
            {
                if (subsetDefinition.ColumnDimension != ImageDimension.None && rangeColumnEnd - rangeColumnStart > -1)
                {
                    var columnIndexSubset = new SubsetInfo.DimensionIndexSubset();
                    columnIndexSubset.AddInterval(rangeColumnStart - 1, rangeColumnEnd - 1, rangeColumnStep);

                    SubsetInfo.DimensionSubset columnSubset = new SubsetInfo.DimensionSubset(subsetDefinition.ColumnDimension, columnIndexSubset);
                    dimensionSubsets.Add(columnSubset);
                }
                if (subsetDefinition.RowDimension != ImageDimension.None && rangeRowEnd - rangeRowStart > -1)
                {
                    var rowIndexSubset = new SubsetInfo.DimensionIndexSubset();
                    rowIndexSubset.AddInterval(rangeRowStart - 1, rangeRowEnd - 1, rangeRowStep);

                    SubsetInfo.DimensionSubset rowSubset = new SubsetInfo.DimensionSubset(subsetDefinition.RowDimension, rowIndexSubset);
                    dimensionSubsets.Add(rowSubset);
                }
            }
            else
            {
                if (dimensionSubsetsFromSelectedItems.Count > 0)
                {
                    dimensionSubsets = dimensionSubsetsFromSelectedItems;
                }
            }

            return new SubsetInfo(dimensionSubsets);
        }

        /// <summary>
        /// Matches on the item's Value when it is a non-empty string.
        /// </summary>
        private static MetadataListItem GetMetadataListItemByName(MetadataListItemCollection collection, string itemName)
        {
            foreach (MetadataListItem item in collection)
            {
                string name = item.Value as string;
                if (!string.IsNullOrEmpty(name) && name == itemName)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Adds the merged cell only in 2D and only for the channel axis; 1D counts are returned
        /// unchanged.
        /// </summary>
        private static int GetRowColumnCountHelper(int suggestedCount, ImageDimension dimension, bool is2Dimensional, bool isShowMerged)
        {
            if (is2Dimensional)
            {
                if (isShowMerged && dimension == ImageDimension.C)
                {
                    ++suggestedCount;
                }
            }

            return suggestedCount;
        }

        /// <summary>
        /// Composes one cell's bitmap with its graphics into a new frozen 96 dpi Pbgra32 bitmap of
        /// the same pixel size; the visual is offset by -roi so the roi's top-left lands at the
        /// bitmap origin.
        /// </summary>
        private BitmapSource RenderGraphicsLayer(BitmapSource backGround, Rect roi, GraphicLayerCollection layers, ImageAccessor imageAccessor)
        {
            var rtb = new RenderTargetBitmap(backGround.PixelWidth, backGround.PixelHeight, 96, 96, PixelFormats.Pbgra32);

            var graphicsVisual = new DrawingVisual();
            graphicsVisual.Offset = new Vector(-roi.Left, -roi.Top);
            RenderAnnotationGraphicElements(backGround, roi, layers, graphicsVisual, imageAccessor);

            DrawingVisual drawingVisual = graphicsVisual;
            rtb.Render(drawingVisual);
            rtb.Freeze();

            return rtb;
        }

        /// <summary>
        /// Draws the bitmap into the roi first so graphics lie over it, then every element of every
        /// layer, then the dimension label if labels are shown, scaled like the on-screen labels by
        /// roi height over inner zoom height.
        /// </summary>
        private void RenderAnnotationGraphicElements(BitmapSource bitmapSource, Rect rectOfImageAccessor, GraphicLayerCollection layers, DrawingVisual drawingVisual, ImageAccessor imageAccessor)
        {
            using (DrawingContext drawingContext = drawingVisual.RenderOpen())
            {
                // First render bitmap source as background
                drawingContext.DrawImage(bitmapSource, rectOfImageAccessor);

                var renderContext = new RenderContext();
                renderContext.Viewport = rectOfImageAccessor;
                foreach (GraphicLayer graphicLayer in layers)
                {
                    foreach (GraphicElement element in graphicLayer.Elements)
                    {
                        element.Render(drawingContext, renderContext);
                    }
                }

                // Render dimension lables if chosen by user
                if (ShowDimensionLabels)
                {
                    renderContext.Scale = 10;
                    DateTime acquisitionTimeStart = GetAcquisitionTimeStart(imageAccessor);
                    double scale = rectOfImageAccessor.Height / innerZoomRect.Height;
                    RenderDimensionLabel(drawingContext, imageAccessor.Bounds, acquisitionTimeStart, rectOfImageAccessor, imageAccessor, scale);
                }
            }
        }

        /// <summary>
        /// Keeps the output mode list in line with document and axes: Single Image always, Time
        /// Series only for time-lapse documents where time is not an axis, Z-Stack likewise for Z.
        /// If the selected mode was removed, Single Image is selected.
        /// </summary>
        private void UpdateGalleryImageCreationModeItems()
        {
            if (galleryImageCreationModeItems == null)
            {
                galleryImageCreationModeItems = new MetadataListItemCollection();
                galleryImageCreationModeItems.Add(new MetadataListItem(CreationModeSingleImage, "Single Image", "ImageGalleryView_SingleImage"));
            }

            ImageDocument imageDocument = GetRenderDocument();
            if (imageDocument != null)
            {
                MetadataListItem timeLapseItem = GetMetadataListItemByName(galleryImageCreationModeItems, CreationModeTimeLapse);
                if (imageDocument.Bounds.IsTimeLapse && !IsRowOrColumnDimension(ImageDimension.T))
                {
                    if (timeLapseItem == null)
                    {
                        galleryImageCreationModeItems.Add(new MetadataListItem(CreationModeTimeLapse, "Time Series", "ImageGalleryView_TimeSeries"));
                    }
                }
                else
                {
                    if (timeLapseItem != null)
                    {
                        galleryImageCreationModeItems.Remove(timeLapseItem);
                    }
                }

                MetadataListItem zStackItem = GetMetadataListItemByName(galleryImageCreationModeItems, CreationModeZStack);
                if (imageDocument.Bounds.IsZStack && !IsRowOrColumnDimension(ImageDimension.Z))
                {
                    if (zStackItem == null)
                    {
                        galleryImageCreationModeItems.Add(new MetadataListItem(CreationModeZStack, "Z-Stack", "ImageGalleryView_ZStack"));
                    }
                }
                else
                {
                    if (zStackItem != null)
                    {
                        galleryImageCreationModeItems.Remove(zStackItem);
                    }
                }

                OnPropertyChanged(() => GalleryImageCreationModeItems);
            }

            if (GetMetadataListItemByName(galleryImageCreationModeItems, GalleryImageCreationMode) == null)
            {
                GalleryImageCreationMode = CreationModeSingleImage;
            }
        }

        /// <summary>
        /// Derives range fields from the axes: a 0-based min and max from the document size along
        /// each axis, and a 1-based start and end covering it all with step 1. Example: 10 Z
        /// positions as columns give min 0, max 9, start 1, end 10. Other axes get an empty label,
        /// which hides their range inputs, and keep their previous min and max.
        /// </summary>
        private void UpdateRangeProperties()
        {
            string channelsStr = Localizer.Instance.GetString("ImageGalleryView_Channels", "Channels");
            string zStackStr = Localizer.Instance.GetString("ImageGalleryView_ZStack", "Z-Stack");
            string timeSeriesStr = Localizer.Instance.GetString("ImageGalleryView_TimeSeries", "Time Series");
            switch (subsetDefinition.ColumnDimension)
            {
                case ImageDimension.C:
                    RangeColumnLabel = channelsStr;
                    RangeColumnMin = 0;
                    RangeColumnMax = ImageDocumentBounds.SizeC - 1;
                    break;
                case ImageDimension.Z:
                    RangeColumnLabel = zStackStr;
                    RangeColumnMin = 0;
                    RangeColumnMax = ImageDocumentBounds.SizeZ - 1;
                    break;
                case ImageDimension.T:
                    RangeColumnLabel = timeSeriesStr;
                    RangeColumnMin = 0;
                    RangeColumnMax = ImageDocumentBounds.SizeT - 1;
                    break;
                default:
                    RangeColumnLabel = string.Empty;
                    break;
            }

            RangeColumnStart = RangeColumnMin + 1;
            RangeColumnEnd = RangeColumnMax + 1;
            RangeColumnStep = 1;

            switch (subsetDefinition.RowDimension)
            {
                case ImageDimension.C:
                    RangeRowLabel = channelsStr;
                    RangeRowMin = 0;
                    RangeRowMax = ImageDocumentBounds.SizeC - 1;
                    break;
                case ImageDimension.Z:
                    RangeRowLabel = zStackStr;
                    RangeRowMin = 0;
                    RangeRowMax = ImageDocumentBounds.SizeZ - 1;
                    break;
                case ImageDimension.T:
                    RangeRowLabel = timeSeriesStr;
                    RangeRowMin = 0;
                    RangeRowMax = ImageDocumentBounds.SizeT - 1;
                    break;
                default:
                    RangeRowLabel = string.Empty;
                    break;
            }

            RangeRowStart = RangeRowMin + 1;
            RangeRowEnd = RangeRowMax + 1;
            RangeRowStep = 1;

            RangeColumnPropertiesVisible = !string.IsNullOrEmpty(RangeColumnLabel);
            RangeRowPropertiesVisible = !string.IsNullOrEmpty(RangeRowLabel);
            RangePropertiesSeparatorVisible = RangeColumnPropertiesVisible && RangeRowPropertiesVisible;
        }

        private bool SelectedItemsContainItemAtPosition(int column, int row)
        {
            // Position match by column and row, used by Render to frame selected cells.
            foreach (ImageGalleryItem item in selectedItems)
            {
                if (item.Column == column && item.Row == row)
                {
                    return true;
                }
            }

            return false;
        }

        private ImageDocument CreateSubsetImage()
        {
            // Runs the CreateSubset function over the document with the subset string from
            // GetSubsetInfoForCreateImage, copying slide preview, label and prescan attachments;
            // failures are logged and the output document handed to the function is returned.
            SubsetInfo subsetInfo = GetSubsetInfoForCreateImage();

            var createSubsetFunction = new CreateSubset();
            createSubsetFunction.SubsetString = subsetInfo.SubsetString;

            var outputDocument = new ImageDocument();
            createSubsetFunction.Input = Data as ImageDocument;
            createSubsetFunction.Output = outputDocument;

            string[] docAttachmentNames =
                {
                    BinaryDataNames.SlidePreview,
                    BinaryDataNames.Label,
                    BinaryDataNames.Prescan
                };

            var builder = new GeneralizedFunctionBuilder(createSubsetFunction);
            builder
                .WithShowInJobManager()
                .WithCopyAttachments(docAttachmentNames)
                .WithLockedDocuments()
                .WithPyramid()
                .WithAuditTrail()
                .WithApplicationMetadata()
                .WithLocalEventLog();

            var executableFunction = builder.GetFunction();
            executableFunction.Execute();

            ProcessingExceptionHelper.LogIfFaulted(this, createSubsetFunction);

            return outputDocument;
        }

        /// <summary>
        /// Composes the gallery into one RGB24 document: each cell is rendered at full resolution
        /// with its display setting, copied into a shared pixel buffer at its grid position, and
        /// the buffer is written as one plane per T and Z index of the output. Returns null without
        /// render document, accessor, or at least one row and column. A progress job reports
        /// progress and allows cancelling.
        /// </summary>
        private ImageDocument CreateGalleryImage()
        {
            ImageDocument docInput = GetRenderDocument();
            ImageAccessor renderImageAccessor = GetRenderImageAccessor();

            bool is2Dimensional = subsetDefinition.Is2Dimensional;
            bool isShowMerged = showMerged && IsRowOrColumnDimension(ImageDimension.C);

            int rowCount = GetRowCountForGalleryImage(is2Dimensional, isShowMerged);
            int columnCount = GetColumnCountForGalleryImage(is2Dimensional, isShowMerged);

            if (docInput == null || renderImageAccessor == null || rowCount < 1 || columnCount < 1)
            {
                return null;
            }

            // singleBounds is describing the subbounds of the current AccessorBounds to create the single gallery image in a loop 

            SubsetBounds singleBounds = GetBoundsForSingleGalleryItem(renderImageAccessor.Bounds);
            // Every cell uses the inner zoom window, so the output shows what the cells show, at
            // full pixel size.
            ClipBoundsByInnerZoomRect(singleBounds);

            int singleWidth = singleBounds.SizeX;
            int singleHeight = singleBounds.SizeY;

            // One plane each unless the mode is Z-Stack or Time Series, which take all Z or T
            // indices.
            int numberOfZSlices = GetSizeZForGalleryImage(docInput.Bounds);
            int numberOfTimeSlices = GetSizeTForGalleryImage(docInput.Bounds);

            int startColumn = renderImageAccessor.Bounds.GetStart(subsetDefinition.ColumnDimension);
            int startRow = renderImageAccessor.Bounds.GetStart(subsetDefinition.RowDimension);

            int distX = (int)(distanceX + 0.5);
            int distY = (int)(distanceY + 0.5);

            // Copy from single items to gallery

            PixelType pixelType = PixelType.RGB24;
            // Example: 3 columns of 200-pixel cells with spacing 2 give 3 * 200 + 2 * 2 = 604
            // pixels; spacing lies only between cells.
            int fullWidth = columnCount * singleWidth + (columnCount - 1) * distX;
            int fullHeight = rowCount * singleHeight + (rowCount - 1) * distY;

            int fullBoundsRowSize = fullWidth * PixelHelper.GetBytesPerPixel(pixelType);
            int galleryBufferLength = fullBoundsRowSize * fullHeight;
            var resultedGalleryImagePixels = new byte[galleryBufferLength];

            // The buffer starts in the background color, which remains in the spacing and in
            // unused cells.
            PixelConverter.Fill(resultedGalleryImagePixels, 0, galleryBufferLength, pixelType, backgroundColor.R, backgroundColor.G, backgroundColor.B);

            var outputImageDocument = new ImageDocument();
            var fullImageBounds = new SubsetBounds(0, 0, fullWidth, fullHeight);
            fullImageBounds.SizeT = numberOfTimeSlices;
            fullImageBounds.SizeZ = numberOfZSlices;

            outputImageDocument.Initialize(pixelType, fullImageBounds);
            // Metadata is cloned from the input and its graphic layers cleared, so only overlays
            // added by AddOverlaysToGalleryImageDocument remain.
            outputImageDocument.SetMetadata(docInput.Metadata.Clone(false));

            outputImageDocument.Metadata.Layers.Clear();
            int itemCount = GetItemCountForRender(rowCount, columnCount, is2Dimensional, isShowMerged);

            // display setting for single channel images
            DisplaySetting displaySettingForSingleChannelImages = GetDisplaySettingForSingleChannelImages();

            // display setting for merged channel images
            DisplaySetting displaySettingForMergedChannelImages = GetDisplaySettingForMergedChannelImages();

            int progressCounter = 1;
            // Progress is processed cells over cells of all planes, kept between 0.1 and 0.99
            // until the job is removed.
            double totalProgressSteps = numberOfTimeSlices * numberOfZSlices * rowCount * columnCount;
            double progress = Math.Min(0.99, Math.Max(0.1, progressCounter / totalProgressSteps));
            bool notCancelled = true;
            Exception error = null;
            var progressJob = ProgressJob.Create(() => { return 100 * progress; }, () => { return error; }, () => { notCancelled = false; });
            progressJob.Name = "Create Gallery Image";
            progressJob.Message = "Create...";
            ApplicationJobManager.Instance.Add(progressJob);

            for (int t = 0; notCancelled && t < numberOfTimeSlices; ++t)
            {
                // T and Z move only when several planes are produced; otherwise the accessor's own
                // T and Z stay.
                if (numberOfTimeSlices > 1)
                {
                    singleBounds.StartT = docInput.Bounds.StartT + t;
                }

                for (int z = 0; notCancelled && z < numberOfZSlices; ++z)
                {
                    if (numberOfZSlices > 1)
                    {
                        singleBounds.StartZ = docInput.Bounds.StartZ + z;
                    }

                    int counter = 0;

                    for (int row = 0; notCancelled && row < rowCount; ++row)
                    {
                        for (int column = 0; column < columnCount; ++column)
                        {
                            if (itemCount == counter)
                            {
                                break;
                            }
                            bool isMergedImage = GetIsMergedImage(row, column, rowCount, columnCount, isShowMerged, is2Dimensional);
                            bool isMultiChannelImageAccessor = IsRowOrColumnDimension(ImageDimension.C) ? isMergedImage : true;
                            // Adjust the subImageAccessorBounds to current gallery item
                            AdjustSubBoundsForCurrentGalleryItem(
                                singleBounds, row, column, startRow, startColumn, is2Dimensional, isMultiChannelImageAccessor);
                            // Check for single channel image and adjust displaysetting if required
                            DisplaySetting displaySettingForGalleryItem = GetDisplaySettingForGalleryItem(
                                isMergedImage, displaySettingForSingleChannelImages, displaySettingForMergedChannelImages);

                            // Get ImageAccessor and the channel's bitmap
                            ImageAccessor subImageAccessor = docInput.CreateAccessor(singleBounds);

                            try
                            {
                            if (subImageAccessor != null)
                            {
                                // Create the image via bitmap (reversed)
                                // Bitmap is created with actual bitmap info, so it has to be converted structure, spp...
                                double scale = 1.0;
                                // Rendered at scale 1 with the cell's display setting, so colors
                                // and merging match the on-screen cells.
                                BitmapSource singleBitmap = displaySettingForGalleryItem.GetBitmapSource(subImageAccessor, singleBounds, scale);

                                if (singleBitmap != null)
                                {
                                    // Target rectangle in the buffer: column 2 of 200-pixel cells
                                    // with spacing 2 starts at x 404.
                                    Int32Rect roi = new Int32Rect((singleWidth + distX) * column, (singleHeight + distY) * row, singleWidth, singleHeight);

                                    if (isOverlayVisible)
                                    {
                                        var layers = subImageAccessor.GetLayers();
                                        FeatureMeasurer.Measure(subImageAccessor, layers, subImageAccessor.Metadata.DisplaySetting);
                                        GraphicsHelper.UpdateDataFrom(layers, subImageAccessor);
                                        GraphicsHelper.UpdateImageAccessorBounds(layers, new[] { subImageAccessor.Bounds });
                                        // Burnt-in overlays are drawn onto a copy of the bitmap,
                                        // converted to Bgr24 so the pixels copied below have three
                                        // bytes each; otherwise overlays are copied as graphics,
                                        // once, from the first plane only.
                                        if (areAnnotationsBurntIn)
                                        {
                                            singleBitmap = RenderGraphicsLayer(singleBitmap, new Rect(0, 0, singleWidth, singleHeight), layers, subImageAccessor);
                                            singleBitmap = new FormatConvertedBitmap(singleBitmap, PixelFormats.Bgr24, null, 0);
                                        }
                                        else if (t == 0 && z == 0)
                                        {
                                            AddOverlaysToGalleryImageDocument(outputImageDocument, layers, roi);
                                        }
                                    }

                                    int singleWidthRowSize = singleWidth * PixelHelper.GetBytesPerPixel(pixelType);
                                    byte[] imagePixels = new byte[singleWidthRowSize * singleHeight];

                                    // Copied through an ImageSubBlock so the cell's pixels land at
                                    // roi in the buffer with the buffer's row stride.
                                    singleBitmap.CopyPixels(Int32Rect.Empty, imagePixels, singleWidthRowSize, 0);

                                    var imageSubBlock = new ImageSubBlock();

                                    imageSubBlock.Initialize(pixelType, singleBounds);
                                    imageSubBlock.CopyPixelsFromArray(singleBounds, Int32Rect.Empty, imagePixels, singleWidthRowSize, 0, pixelType, Int32Rect.Empty, Int32Rect.Empty, BoundsOrigin.Global);
                                    imageSubBlock.CopyPixelsToArray(singleBounds, Int32Rect.Empty, resultedGalleryImagePixels, fullBoundsRowSize, 0, pixelType, roi, Int32Rect.Empty, null, BoundsOrigin.Global);
                                }
                            }
                            }
                            finally
                            {
                                if (subImageAccessor != null)
                                {
                                    subImageAccessor.Dispose();
                                }
                            }

                            ++counter;
                            ++progressCounter;

                            progress = Math.Min(0.99, Math.Max(0.1, progressCounter / totalProgressSteps));

                            // DoEvents lets the UI show progress and process a cancel click
                            // between cells.
                            DispatcherHelper.DoEvents();
                            if (!notCancelled)
                            {
                                error = new OperationCanceledException("Operation canceled by user.");
                                break;
                            }
                        }
                    }

                    // After each plane the whole buffer is written to the output at that T and Z;
                    // the buffer is reused, so each plane overwrites the same cell regions.
                    var fullImageAccessor = new SubsetBounds(0, 0, fullWidth, fullHeight);
                    fullImageAccessor.StartT = t;
                    fullImageAccessor.StartZ = z;
                    outputImageDocument.CreateAccessor().CopyPixelsFromArray(fullImageAccessor, Int32Rect.Empty, resultedGalleryImagePixels, fullBoundsRowSize, 0, pixelType, Int32Rect.Empty, Int32Rect.Empty, BoundsOrigin.Global);
                }
            }

            if (!notCancelled)
            {
                ApplicationJobManager.Instance.Remove(progressJob);
                return null;
            }

            // Input channel metadata no longer describes the composed pixels, so every input
            // channel is removed.
            for (int i = 0; i < docInput.Metadata.DisplaySetting.Channels.Count; ++i)
            {
                string channelId = docInput.Metadata.DisplaySetting.Channels[i].Id;
                outputImageDocument.Metadata.RemoveChannel(channelId);
            }

            // Remove dimension tracks: They get adjusted automatically according to new number of gallery images
            outputImageDocument.Metadata.Information.Image.Dimensions.Tracks.Clear();

            outputImageDocument.Metadata.DisplaySetting.ShowRangeIndicator = false;

            // Set the display setting - the gray/color mode of gallery images has already been taken into account during rendering
            outputImageDocument.Metadata.DisplaySetting.Channels.SetSize(1);
            outputImageDocument.Metadata.DisplaySetting.Channels[0].ColorMode = ChannelColorModes.Grayscale;

            // The single channel is described as RGB24 with 8-bit components to match the buffer.
            DimensionChannelMetadata channelMetadata = outputImageDocument.Metadata.Information.Image.Dimensions.Channels.Open(outputImageDocument.Metadata.DisplaySetting.Channels[0].Id);
            channelMetadata.PixelType = PixelType.RGB24;
            channelMetadata.ComponentBitCount = 8;
            outputImageDocument.Metadata.Information.Image.PixelType = PixelType.RGB24;
            outputImageDocument.Metadata.Information.Image.ComponentBitCount = 8;

            // Z scaling is dropped when the output has no Z stack.
            if (!outputImageDocument.Bounds.IsZStack)
            {
                if (outputImageDocument.Metadata.Scaling.Items.Contains("Z"))
                {
                    outputImageDocument.Metadata.Scaling.Items.Remove("Z");
                }
            }

            outputImageDocument.Metadata.Information.Application.Name = ApplicationInfo.Instance.Product;
            outputImageDocument.Metadata.Information.Application.Version = ApplicationInfo.Instance.Version.ToString();

            // GalleryImage: Clear sub type, because gallery document can not be restaured
            outputImageDocument.Metadata.Information.Document.SubType = string.Empty;

            // Set document to modified
            outputImageDocument.IsModified = true;
            ApplicationJobManager.Instance.Remove(progressJob);
            return outputImageDocument;
        }

        /// <summary>
        /// Copies graphics that touch the inner zoom window into the output document's matching
        /// layers, shifted from image to gallery coordinates by the cell offset minus the window
        /// origin: an element at x 150 in a window starting at 100, in a cell at x 604, lands at
        /// 654.
        /// </summary>
        private void AddOverlaysToGalleryImageDocument(ImageDocument imageDocument, GraphicLayerCollection layers, Int32Rect roi)
        {
            foreach (GraphicLayer layer in layers)
            {
                GraphicLayer newLayer = imageDocument.Metadata.Layers.EnsureLayer(layer.Usage);
                foreach (GraphicElement element in layer.Elements)
                {
                    if (element.IntersectsRect(innerZoomRect))
                    {
                        element.StrokeZoomWithImage = true;

                        // Frequent annotations become plain text boxes holding their current text
                        // with no data source, so the value shown now is fixed in the gallery
                        // image.
                        if (element is FrequentAnnotationsGraphics)
                        {
                            // convert FrequentAnnotationsGraphics to 2dTextBox to use the 2dTexBox binding
                            var newGraphic = new TextBoxGraphics();
                            newGraphic.CopyRenderPropertiesFrom(element);
                            newGraphic.Text = element.DataSourceText;
                            newGraphic.DataSource = null;
                            newGraphic.Left = element.Bounds.Left + roi.X - innerZoomRect.X;
                            newGraphic.Top = element.Bounds.Top + roi.Y - innerZoomRect.Y;
                            newLayer.Elements.Add(newGraphic);
                        }
                        else
                        {
                            // Other elements are cloned; the annotation text becomes Custom with
                            // its format set to the current measurement text, and the measurement
                            // display is turned off.
                            GraphicElement newGraphic = element.Clone();

                            GraphicElementText textElement = newGraphic.TextCollection.GetTextElement("Annotation");
                            if (textElement != null)
                            {
                                textElement.Name = "Custom";
                                if (element.MeasurementText != null)
                                {
                                    textElement.TextFormat = element.MeasurementText;
                                }
                            }

                            newGraphic.IsMeasurementVisible = false;
                            newGraphic.MoveElementToNewCenter(newGraphic.CenterX + roi.X - innerZoomRect.X, newGraphic.CenterY + roi.Y - innerZoomRect.Y);
                            newLayer.Elements.Add(newGraphic);
                        }
                    }
                }
            }
        }

        private int GetRowCountForGalleryImage(bool is2Dimensional, bool isShowMerged)
        {
            return GetRowColumnCountHelper(subsetDefinition.RowCount, subsetDefinition.RowDimension, is2Dimensional, isShowMerged);
        }

        private int GetColumnCountForGalleryImage(bool is2Dimensional, bool isShowMerged)
        {
            return GetRowColumnCountHelper(subsetDefinition.ColumnCount, subsetDefinition.ColumnDimension, is2Dimensional, isShowMerged);
        }

        private int GetSizeZForGalleryImage(SubsetBounds imageDocumentBounds)
        {
            // Full Z count only in Z-Stack mode; otherwise a single plane.
            return galleryImageCreationMode == CreationModeZStack ? imageDocumentBounds.SizeZ : 1;
        }

        private int GetSizeTForGalleryImage(SubsetBounds imageDocumentBounds)
        {
            // Full T count only in Time Series mode; otherwise a single plane.
            return galleryImageCreationMode == CreationModeTimeLapse ? imageDocumentBounds.SizeT : 1;
        }

        /// <summary>
        /// Adds to the dimension's existing selection subset or creates one; a single index is
        /// added as a distinct index, a longer span as an interval with the increment.
        /// </summary>
        private void AddIntervalToDimensionSubset(ImageDimension dimension, int start, int end, int increment)
        {
            SubsetInfo.DimensionIndexSubset subsetForDimension = null;
            foreach (SubsetInfo.DimensionSubset dimensionSubset in dimensionSubsetsFromSelectedItems)
            {
                if (dimensionSubset.Dimension == dimension)
                {
                    subsetForDimension = dimensionSubset.IndexSubset;
                }
            }

            if (subsetForDimension == null)
            {
                subsetForDimension = new SubsetInfo.DimensionIndexSubset();
                dimensionSubsetsFromSelectedItems.Add(new SubsetInfo.DimensionSubset(dimension, subsetForDimension));
            }

            if (start == end)
            {
                subsetForDimension.AddDistinctIndex(start);
            }
            else
            {
                subsetForDimension.AddInterval(start, end, increment);
            }
        }

        #endregion //GalleryCreateImage

        #region Fields

        /// <summary>
        /// Serializes plugin initialization and use in GetRenderImageAccessor and
        /// GetRenderDocument.
        /// </summary>
        private readonly object pluginlock = new object();
        /// <summary>
        /// Static, so every gallery instance shares these brushes; set at type initialization and
        /// replaced on theme change.
        /// </summary>
        private static Brush rulerSeparatorBrush = GetRulerSeparatorBrushFromResources();
        private static Brush rulerTextBrush = GetRulerTextBrushFromResources();
        private static Brush rulerLineBrush = GetRulerLineBrushFromResources();
        private static Brush rulerBackgroundHighlightBrush = GetRulerBackgroundHighlightBrushFromResources();
        private static Brush rulerBackgroundBrush = Brushes.Transparent;

        /// <summary>
        /// Current margin: the ruler margin for a 2D grid without labels, otherwise zero;
        /// GetItemRect and the hit tests offset by it.
        /// </summary>
        private Thickness margin;
        /// <summary>
        /// Room for the row ruler on the left and the column ruler on top.
        /// </summary>
        private Thickness marginForRuler = new Thickness(70, 30, 0, 0);
        /// <summary>
        /// Set by UpdateGeometry while it resizes the panel; Render returns at once while it is
        /// set.
        /// </summary>
        private bool lockRenderPanel;
        /// <summary>
        /// Cleared by the first completed render, which then calls FitToView once.
        /// </summary>
        private bool isFirstRenderPhase = true;

        /// <summary>
        /// Base cell image size at zoom 1; UpdateImageWidthAndHeight keeps the width at 100 and
        /// derives the height from the aspect ratio.
        /// </summary>
        private int imageWidth = 100;
        private int imageHeight = 80;
        /// <summary>
        /// Cell pitch including spacing, recomputed by UpdateGeometry.
        /// </summary>
        private double itemWidth;
        private double itemHeight;
        /// <summary>
        /// Inner zoom factor; 1 shows the whole image and DecreaseInnerZoom never goes below it.
        /// </summary>
        private double innerZoom = 1;

        private VisualCache visualCache = new VisualCache();
        /// <summary>
        /// Debounce timer driven by Redraw.
        /// </summary>
        private DispatcherTimer updateTimer = new DispatcherTimer();
        private GalleryRenderPanel panel = new GalleryRenderPanel();
        /// <summary>
        /// Grid definition read by layout, render, hit testing and image creation.
        /// </summary>
        private SubsetDefinition subsetDefinition = new SubsetDefinition();

        // X and Y axis dimensions
        private bool axisDimensionsLock;
        /// <summary>
        /// Last axes applied through SetGalleryAxisDimensions.
        /// </summary>
        private AxisDimensions galleryAxisDimensions = new AxisDimensions();
        private ObservableCollection<ImageGalleryDimension> dimensionCombinations = new ObservableCollection<ImageGalleryDimension>();
        private MetadataListItemCollection dimensionsListItems = new MetadataListItemCollection();
        /// <summary>
        /// Set only during SwapXYAxis so the selection survives the axis change.
        /// </summary>
        private bool selectionClearLock;
        /// <summary>
        /// Backing fields for the axis pickers; UpdateGalleryDimensions writes them without side
        /// effects under axisDimensionsLock.
        /// </summary>
        private ImageDimension selectedColumnDimension;
        private ImageDimension selectedRowDimension;

        // Subset Selection
        private MetadataListItemCollection dimensionSubsetModes = new MetadataListItemCollection(new object[]
                                                                                                     { 
                                                                                                         "All", Localizer.Instance.GetString("ImageGalleryView_All", "All"),
                                                                                                         "SubsetByStep", Localizer.Instance.GetString("ImageGalleryView_SubsetByStep", "Subset by Step"),
                                                                                                         "SubsetByRange", Localizer.Instance.GetString("ImageGalleryView_SubsetByRange", "Subset by Range")
                                                                                                     });

        /// <summary>
        /// Subset mode per axis; All shows every index.
        /// </summary>
        private string selectedColumnDimensionSubsetMode = "All";
        private string selectedRowDimensionSubsetMode = "All";
        private int columnDimensionSize;
        private int rowDimensionSize;

        // Subset Step
        private int columnSubsetIncrement;
        private int rowSubsetIncrement;

        // Subset Range
        private int columnSubsetRangeStart;
        private int rowSubsetRangeStart;
        private int columnSubsetRangeEnd;
        private int rowSubsetRangeEnd;

        /// <summary>
        /// Subsets built in step and range modes; null until built and reset when the axis
        /// dimension changes.
        /// </summary>
        private SubsetInfo columnSubsetInfoByStep;
        private SubsetInfo columnSubsetInfoByRange;

        private SubsetInfo rowSubsetInfoByStep;
        private SubsetInfo rowSubsetInfoByRange;

        // Subset Selection
        private List<ImageGalleryItem> selectedItems = new List<ImageGalleryItem>();
        /// <summary>
        /// Dimension intervals gathered from cell selections, used by GetSubsetInfoForCreateImage
        /// outside range mode.
        /// </summary>
        private List<SubsetInfo.DimensionSubset> dimensionSubsetsFromSelectedItems = new List<SubsetInfo.DimensionSubset>();

        // Dimension Labels
        private string[] columnLabels;
        /// <summary>
        /// Ruler labels; in 2D they alias the time, focus or channel label arrays.
        /// </summary>
        private string[] rowLabels;
        /// <summary>
        /// Label arrays sized by InitializeDimensionLabels and filled by
        /// UpdateDimensionLabelArrays; channelLabels has one extra slot for the merged cell.
        /// </summary>
        private string[] timeLabels;
        private string[] focusLabels;
        private string[] channelLabels;

        private bool showDimensionLabels;
        private bool swapXYAxis;

        private int debugCounter = 0;

        // see http://xaml.codeplex.com/wikipage?title=Data%20Binding%20Internals for a details on the automatic freezing and optimization
        private Brush dataLabelBrush;
        private Brush selectionBrush;
        private Pen selectionPen;
        private Pen selectionZoomRectPen;
        /// <summary>
        /// Image-pixel window shown in every cell; reset to the full bounds by
        /// UpdateImageWidthAndHeight.
        /// </summary>
        private Rect innerZoomRect;
        /// <summary>
        /// Pending rubber band in panel coordinates, Rect.Empty when none.
        /// </summary>
        private Rect selectionZoomRect;

        /// <summary>
        /// Starts true; OnActivated and OnDeactivated toggle it, and the document event handlers
        /// check it.
        /// </summary>
        private bool isActive = true;
        private bool isOverlayVisible;
        /// <summary>
        /// The merged channel cell is shown by default.
        /// </summary>
        private bool showMerged = true;

        private bool isFontUnderline;
        private bool isFontStrikethrough;
        private bool isFontUppercase;
        private bool isFontSmallCaps;

        // Data labels
        private MetadataListItemCollection dataLabelPositionListItems = new MetadataListItemCollection(new object[]
                                                                                                     {
                                                                                                         "TopLeft", Localizer.Instance.GetString("ImageGalleryView_TopLeft", "Top Left"),
                                                                                                         "TopRight", Localizer.Instance.GetString("ImageGalleryView_TopRight", "Top Right"),
                                                                                                         "BottomLeft", Localizer.Instance.GetString("ImageGalleryView_BottomLeft", "Bottom Left"),
                                                                                                         "BottomRight", Localizer.Instance.GetString("ImageGalleryView_BottomRight", "Bottom Right"),
                                                                                                         "UnderImage", Localizer.Instance.GetString("ImageGalleryView_BeneathImage", "Beneath Image")
                                                                                                     });

        private string dataLabelPosition = "TopLeft";
        private MetadataListItemCollection dataLabelFontNameListItems = new MetadataListItemCollection();
        private Color dataLabelColor = Colors.White;
        private string dataLabelFontName = "Calibri";
        private FontFamily fontFamily = new FontFamily("Calibri");
        /// <summary>
        /// Label size in points; NaN would request zoom-based sizing in Render.
        /// </summary>
        private double dataLabelFontSize = 11;
        private FontStyle fontStyle = FontStyles.Normal;
        private FontWeight fontWeight = FontWeights.Normal;
        /// <summary>
        /// Spacing in screen pixels between cells, also used as pixel spacing in the created
        /// gallery image.
        /// </summary>
        private double distanceX = 2;
        private double distanceY = 2;
        private Color backgroundColor = Colors.Gray;

        private Brush backgroundBrush;

        // Test
        private bool testMode;

        // Check actual ImageAccessor Bounds
        private SubsetBounds lastImageBounds;
        /// <summary>
        /// Bounds from the previous OnImageAccessorBoundsChanged, null before the first call.
        /// </summary>
        private SubsetBounds lastImageAccessorBounds;
        /// <summary>
        /// Last changed region passed to HandleRegionDataChanged.
        /// </summary>
        private SubsetBounds lastBounds = new SubsetBounds();

        private Rect bringIntoViewportRect;
        /// <summary>
        /// Changes deferred while the view is inactive.
        /// </summary>
        private ImageViewModel.InvalidatedProperties invalidatedProperties;

        // Gallery create image
        private MetadataListItemCollection creationModeListItems = new MetadataListItemCollection(new object[]
                                                                                                     {
                                                                                                         "SelectionSubset", Localizer.Instance.GetString("ImageGalleryView_SelectionSubset", "Selection Subset"),
                                                                                                         "RangeSubset", Localizer.Instance.GetString("ImageGalleryView_RangeSubset", "Range Subset"),
                                                                                                         "GalleryView", Localizer.Instance.GetString("ImageGalleryView_GalleryView", "Gallery View")
                                                                                                     });

        /// <summary>
        /// Starts in gallery view creation mode.
        /// </summary>
        private string creationMode = "GalleryView";
        private string galleryImageCreationMode = "SingleImage";
        /// <summary>
        /// Created lazily by UpdateGalleryImageCreationModeItems.
        /// </summary>
        private MetadataListItemCollection galleryImageCreationModeItems;
        private bool areAnnotationsBurntIn;
        private bool createSubsetImageFromSelectionEnabled = true;
        private ImageDocument inputImage;
        private ImageDocument outputImage;

        private bool rangeColumnPropertiesVisible;
        private bool rangeRowPropertiesVisible;
        private bool rangePropertiesSeparatorVisible;
        private string rangeColumnLabel;
        private string rangeRowLabel;
        private int rangeColumnMin;
        private int rangeColumnMax;
        private int rangeColumnStart;
        private int rangeColumnEnd;
        private int rangeColumnStep;
        private int rangeRowMin;
        private int rangeRowMax;
        private int rangeRowStart;
        private int rangeRowEnd;
        private int rangeRowStep;

        #endregion //Fields
    }
}
