/*
 * Shows one document as a canvas holding an image and a graphic layers control, where the image
 * draws a single bitmap tile of the region around the viewport. Setting the document, zoom or
 * viewport calls EnsureCurrentBitmapTile, which picks the tile rectangle, allocates a new bitmap
 * and has DisplayPixelCreator fill it in the background; OnUpdateImage writes the pixels on the
 * GUI thread and swaps the tile into the drawing group. Data and display setting changes go
 * through UpdateBitmapAsync, which repaints only the affected part of the current tile.
 * BeginUpdate and EndUpdate bracket each background job: they cancel the previous job, hold
 * updateLock so that new tile requests are deferred through updatePending, and report the count,
 * elapsed time and rate through Info.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Zenlelio.Micro.Document;
using CyriTix;
using CyriTix.View;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Utilities;



namespace Zenlelio.Micro.ViewModels
{
    /// <summary>
    /// Provides a view model for a two-dimensional image document view.
    /// </summary>
    public class GenericImageDocument2dViewModel : ViewModelBase
    {


        #region Constructor and initialization

        /// <summary>
        /// Initializes a new instance of the <see cref="GenericImageDocument2dViewModel"/> class.
        /// </summary>
        public GenericImageDocument2dViewModel()
        {
            // The image is added before the layers control, so the layers draw above the tile;
            // Stretch.None with top-left alignment keeps the drawing at its natural size in canvas
            // coordinates.
            this.canvas = new Canvas();
            this.drawingImage = new DrawingImage();
            this.drawingGroup = new DrawingGroup();
            this.drawingImage.Drawing = drawingGroup;
            this.image = new Image();
            this.image.Source = this.drawingImage;
            this.image.Stretch = Stretch.None;
            this.image.HorizontalAlignment = HorizontalAlignment.Left;
            this.image.VerticalAlignment = VerticalAlignment.Top;
            this.layersControl = new GraphicLayersControl();
            this.canvas.Children.Add(image);
            this.canvas.Children.Add(layersControl);
            // Assigning through the property rather than the field also subscribes
            // ViewAspectPropertyChanged.
            this.ViewAspect = new DimensionViewAspect();
        }


        /// <summary>
        /// The setter moves the PropertyChanged subscription from the old aspect to the new one;
        /// assigning the same instance does nothing, and null simply detaches. No change
        /// notification is raised.
        /// </summary>
        public DimensionViewAspect ViewAspect
        {
            get { return viewAspect; }
            set
            {
                if (viewAspect != value)
                {
                    if ( viewAspect != null )
                    {
                        viewAspect.PropertyChanged -= this.ViewAspectPropertyChanged;
                    }

                    viewAspect = value;

                    if ( viewAspect != null )
                    {
                        viewAspect.PropertyChanged += this.ViewAspectPropertyChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the current display setting.
        /// </summary>
        public DisplaySetting DisplaySetting
        {
            get { return displaySetting; }
            set
            {
                displaySetting = value;
                this.OnPropertyChanged("DisplaySetting");
                // DataMapping is notified together with DisplaySetting, so bindings to it read the
                // value again.
                this.OnPropertyChanged("DataMapping");
            }
        }



        /// <summary>
        /// Gets or sets the value indicating whether to show or hide the graphic layers.
        /// </summary>
        public bool ShowLayers
        {
            // Visibility is tied to the existence of the control: hiding removes it from the
            // canvas and drops it, and showing creates a new one whose ItemsSource is filled from
            // the current accessor's layers.
            get { return layersControl != null; }
            set
            {
                if (value)
                {
                    if (layersControl == null)
                    {
                        this.layersControl = new GraphicLayersControl();
                        this.canvas.Children.Add(this.layersControl);

                        if (this.imageAccessor != null)
                            this.layersControl.ItemsSource = this.imageAccessor.GetLayers();
                    }
                }
                else
                {
                    if (layersControl != null && this.canvas.Children.Contains(layersControl))
                    {
                        this.canvas.Children.Remove(layersControl);
                        layersControl = null;
                    }
                }
            }
        }



        #endregion


        #region Public Properties

        /// <summary>
        /// Gets or sets a value indicating whether the view should show the newly acquired images or stay on the current one.
        /// </summary>
        public bool FollowAcquisition { get; set; }

        /// <summary>
        /// Gets or sets the bounds that define the canvas size; if not set, the document bounds are used.
        /// </summary>
        public SubsetBounds ImageAccessorBounds { get; set; }


        public string Info
        {
            get { return this.info; }
            set
            {
                this.info = value;
                this.OnPropertyChanged(nameof(Info));
            }
        }



        public double RulerWidth
        {
            get
            {
                return rulerWidth;
            }
        }



        public string RulerText
        {
            get
            {
                // The ruler is rulerWidth screen units long, so it covers rulerWidth / zoom image
                // pixels; at zoom 0.5 the 100-unit ruler reads "200 px".
                return string.Format("{0:N0} px", rulerWidth / zoom);
            }
        }



        public ImageDocument ImageDocument
        {
            get { return this.imageDocument; }
            set
            {
                // Any running pixel job is stopped before the event handlers move to the new
                // document.
                this.CancelCurrentOperation();

                if ( this.imageDocument != null )
                {
                    imageDocument.Closed -= ImageDocumentClosed;
                    imageDocument.DataChanged -= ImageDocumentDataChanged;
                    imageDocument.RegionDataChanged -= ImageDocumentRegionDataChanged;
                    if ( this.displaySetting != null )
                        this.displaySetting.PropertyChanged -= DisplaySetting_PropertyChanged;
                }

                this.imageDocument = value;

                if ( this.imageDocument != null )
                {
                    imageDocument.DataChanged += ImageDocumentDataChanged;
                    imageDocument.RegionDataChanged += ImageDocumentRegionDataChanged;
                    imageDocument.Closed += ImageDocumentClosed;

                    // The order matters: AdjustSizes syncs the aspect and display setting,
                    // UpdateViewSubset builds the accessor from that aspect, and clearing Bitmap
                    // makes EnsureCurrentBitmapTile build a new tile even if the viewport is
                    // unchanged.
                    this.AdjustSizes();
                    this.UpdateViewSubset();
                    this.currentBitmapTile.Bitmap = null;
                    this.EnsureCurrentBitmapTile();
                }

                this.OnPropertyChanged("ImageDocument");
            }
        }


        /// <summary>
        /// Gets and sets the current zoom factor.
        /// </summary>
        public double Zoom
        {
            get { return this.zoom; }
            set
            {
                this.zoom = value;
                this.OnPropertyChanged("Zoom");
                this.OnPropertyChanged("ImageBounds");
                this.OnPropertyChanged(nameof(RulerWidth));
                this.OnPropertyChanged(nameof(RulerText));

                // No range is checked here; EnsureCurrentBitmapTile derives the tile's prescale
                // from this value.
                this.EnsureCurrentBitmapTile();
            }
        }

        /// <summary>
        /// Gets and sets the zoom value relative to 100 percentage zoom.
        /// </summary>
        public double ZoomRelative
        {
            get
            {
                // The scale is ten steps per doubling: zoom 1 gives 0, zoom 2 gives 10 and zoom
                // 0.5 gives -10; setting 5 gives a zoom of about 1.414. Zoom must be positive for
                // the logarithm.
                return Math.Log(zoom, 2) * 10;
            }

            set
            {
                Zoom = Math.Pow(2, value / 10.0);
                OnPropertyChanged("ZoomRelative");
            }
        }


        /// <summary>
        /// Gets and sets the viewport. The viewport represents the actual visible part of the view.
        /// </summary>
        public Rect Viewport
        {
            get { return this.viewport; }
            set
            {
                this.viewport = value;
                this.OnPropertyChanged("Viewport");
                this.OnPropertyChanged("ImageRect");

                // The viewport is clipped against the image rectangle later, so it is in the same
                // coordinates as the document bounds.
                this.EnsureCurrentBitmapTile();
            }
        }



        /// <summary>
        /// Gets the rectangle of the viewport, limited in width and height to the size of the current image.
        /// </summary>
        public Rect ImageRect
        {
            get
            {
                // Left and top are truncated and the size grows by one to cover partial pixels:
                // viewport (10.7, 20.2, 99.5 x 50.3) gives (10, 20, 100 x 51). Only the size, not
                // the position, is then capped at the document size.
                var width = (int)(viewport.Width + 1);
                var height = (int)(viewport.Height + 1);
                var left = (int)viewport.Left;
                var top = (int)viewport.Top;

                if ( this.ImageDocument != null )
                {
                    width = Math.Min(this.ImageDocument.Bounds.SizeX, width);
                    height = Math.Min(this.ImageDocument.Bounds.SizeY, height);
                }

                return new Rect(left, top, width, height);
            }
        }

        public Canvas Canvas
        {
            get { return this.canvas; }
        }
        #endregion



        #region Public methods

        /// <summary>
        /// The current document should be activated.
        /// </summary>
        public void Activate()
        {
        }

        /// <summary>
        /// The current document should be deactivated and is not visible.
        /// </summary>
        public void Deactivate()
        {

        }

        #endregion



        #region Helper methods

        void DisplaySetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if ( e.PropertyName != "CurrentImageAccessor" )
            {
                // Every display setting change except CurrentImageAccessor repaints the whole
                // document bounds; UpdateBitmapAsync clips that to the current tile.
                this.UpdateBitmapAsync(this.imageDocument.Bounds);
            }

        }




        void ImageDocumentClosed(object sender, DocumentCloseEventArgs e)
        {
            // Closing stops the running job, drops the tile bitmap and resets the pending flag and
            // the update count.
            this.CancelCurrentOperation();
            this.currentBitmapTile.Bitmap = null;
            this.updatePending = false;
            this.updateCount = 0;

            if ( this.imageDocument != null )
            {
                this.imageDocument.Closed -= ImageDocumentClosed;
                if ( this.displaySetting != null )
                    this.displaySetting.PropertyChanged -= DisplaySetting_PropertyChanged;
                this.imageDocument = null;
            }
        }



        void ImageDocumentDataChanged(object sender, EventArgs eventArgs)
        {
            DataChangedEventArgs e = eventArgs as DataChangedEventArgs ?? new DataChangedEventArgs(DataChangeHints.All);
            // A dimension change rebuilds everything just as assigning a new document does, while
            // an appearance change only repaints. If both hints are set, the dimension branch
            // wins.
            if ( e.Hints.HasFlag(DataChangeHints.DimensionChanged) )
            {
                this.AdjustSizes();
                this.UpdateViewSubset();
                this.currentBitmapTile.Bitmap = null;
                this.EnsureCurrentBitmapTile();
            }
            else if ( e.Hints.HasFlag(DataChangeHints.Appearance) )
            {
                this.UpdateBitmapAsync(this.imageDocument.Bounds);
            }
        }

        void ImageDocumentRegionDataChanged(object sender, DataChangedEventArgs e)
        {
            // Only the changed region is repainted, clipped later to the current tile.
            this.UpdateBitmapAsync(e.Bounds);
        }




        /// <summary>
        /// This is the image rectangle intersected with the viewport. While the viewport is at most
        /// one unit wide, as before layout, the whole image rectangle is returned.
        /// </summary>
        Rect GetActiveViewport()
        {
            var result = GetImageRect();
            var currentViewport = viewport;

            if ( currentViewport.Width > 1.0 )
                result.Intersect(currentViewport);

            return result;
        }


        /// <summary>
        /// With an "S" dimension in the aspect, the scene-aware subset bounds are used; otherwise
        /// the full document bounds. Without a document the result is a zero-size rectangle at the
        /// origin.
        /// </summary>
        Rect GetImageRect()
        {
            SubsetBounds bounds = null;

            if ( imageDocument != null )
            {
                if (ViewAspect.Dimensions.Contains("S"))
                    bounds = this.GetSubsetBounds();
                else
                    bounds = this.imageDocument.Bounds;
            }

            if ( bounds != null )
            {
                return new System.Windows.Rect(bounds.StartX, bounds.StartY, bounds.SizeX, bounds.SizeY);
            }

            return new Rect();
        }

        /// <summary>
        /// Adjusts the canvas and image sizes to the document and synchronizes the view aspect and display setting.
        /// </summary>
        void AdjustSizes()
        {
            // The canvas and image take their size from ImageAccessorBounds when set, else from
            // the document bounds.
            SubsetBounds acquisitionBounds = this.ImageAccessorBounds ?? this.imageDocument.Bounds;

            int width = acquisitionBounds.SizeX;
            int height = acquisitionBounds.SizeY;

            this.canvas.Width = width;
            this.canvas.Height = height;
            this.image.Width = width;
            this.image.Height = height;

            // Raising updateLock makes the aspect's change events during Synchronize be ignored,
            // and any tile request be deferred. The finally block releases the lock even if
            // synchronizing throws.
            Interlocked.Increment(ref updateLock);
            try
            {
                this.ViewAspect.Synchronize(this.imageDocument.Bounds, new ImageDimension[] { ImageDimension.X,
                                                                                              ImageDimension.Y,
                                                                                              ImageDimension.M,
                                                                                              ImageDimension.C},
                                                                       new ImageDimension[] { ImageDimension.S });

                // Removing from the previous setting before adding leaves exactly one
                // subscription, also when the same setting object is assigned again.
                if ( this.displaySetting != null )
                    this.displaySetting.PropertyChanged -= DisplaySetting_PropertyChanged;
                this.DisplaySetting = this.imageDocument.Metadata.DisplaySetting;
                this.DisplaySetting.PropertyChanged += DisplaySetting_PropertyChanged;
            }
            finally
            {
                Interlocked.Decrement(ref updateLock);
            }
        }


        /// <summary>
        /// Called when changes to the view aspect have been made
        /// </summary>
        void ViewAspectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes that arrive while the lock is held are dropped, not marked pending.
            if ( updateLock > 0 )
                return;

            // Only a ModificationId change rebuilds the accessor and repaints the whole document.
            if (e.PropertyName == nameof(DimensionViewAspect.ModificationId) &&
                this.imageDocument != null)
            {
                this.UpdateViewSubset();
                this.UpdateBitmapAsync(imageDocument.Bounds);
            }
        }


        /// <summary>
        /// Updates the image accessor according to the current view aspect.
        /// </summary>
        void UpdateViewSubset()
        {
            if ( this.imageDocument == null )
                return;

            // The accessor built here serves only the layers control; tile pixels come from
            // accessors created in the rendering methods.
            this.imageAccessor = this.imageDocument.CreateAccessor(this.ViewAspect.GetSubsetBounds(imageDocument.Bounds,
                                                                                                   d => d == ImageDimension.C));

            if ( this.layersControl != null )
                this.layersControl.ItemsSource = this.imageAccessor.GetLayers();
        }



        /// <summary>
        /// Update the current bitmap tile.
        /// </summary>
        void EnsureCurrentBitmapTile()
        {
            // While a job or AdjustSizes holds the lock, the request is recorded, and EndUpdate
            // runs it again once the job ends without being canceled, or no job is left.
            if ( updateLock > 0 )
            {
                updatePending = true;
                return;
            }

            var prescale = 1.0;

            if ( this.Zoom < 1.0 )
            {
                // Below zoom 1 the tile is rendered at 1/n resolution, where n is 1/zoom truncated
                // and rounded down to an even number: zoom 0.3 gives 3.33, then 3, then 2, so
                // prescale is 0.5; zoom 0.6 gives n = 0, raised to 1, so prescale is 1; zoom 0.1
                // gives prescale 0.1.
                prescale = 1.0 / Math.Max(1.0, ((int)(1.0 / this.Zoom) / 2) * 2);
            }

            var viewport = this.GetActiveViewport();

            // An existing tile is kept only when its stored viewport equals the active viewport
            // exactly.
            if ( this.currentBitmapTile.Bitmap != null )
            {
                if ( viewport == this.currentBitmapTile.Viewport )
                    return;
            }


            if ( viewport.IsEmpty )
                return;

            // The result becomes empty when the viewport lies wholly outside the image.
            viewport.Intersect(this.viewport);

            if ( viewport.IsEmpty )
                return;

            // Ensure a 30% border for the image
            double len = this.viewport.Width * 0.3;
            // 30% of the viewport width is added on all four sides, also vertically: a 1000-wide
            // viewport grows by 300 on each side before it is clipped to the image.
            viewport.Inflate(len, len);

            viewport.Intersect(this.GetImageRect());
            var int32Rect = new Int32Rect((int)viewport.Left, (int)viewport.Top, (int)viewport.Width, (int)viewport.Height);

            if ( int32Rect.IsEmpty )
                return;

            // BeginUpdate cancels the previous job and takes the lock; EndUpdate, passed to the
            // job below, releases it.
            this.BeginUpdate();


            // The tile bounds are the scene-aware subset bounds clipped in X and Y to the inflated
            // rectangle.
            var t = GetSubsetBounds();
            t.Intersect(new SubsetBounds(int32Rect));
           
                var pretilebounds = t;


            // Image coordinates are scaled into bitmap coordinates, with sizes rounded and kept at
            // least 1: bounds (200, 100, 1001 x 600) at prescale 0.5 give (100, 50, 501 x 300).
            int startX = (int)(pretilebounds.StartX * prescale);
            int startY = (int)(pretilebounds.StartY * prescale);
            int sizeX = (int)(pretilebounds.SizeX * prescale + 0.5);
            int sizeY = (int)(pretilebounds.SizeY * prescale + 0.5);

            sizeX = Math.Max(sizeX, 1);
            sizeY = Math.Max(sizeY, 1);

            // Each side is capped at 5000 with one uniform factor: 8000 x 3000 gives factors 0.625
            // and 1, so the bitmap becomes 5000 x 1875.
            int maxSizeX = Math.Min(sizeX, 5000);
            int maxSizeY = Math.Min(sizeY, 5000);

            double scaleX = (double)maxSizeX / sizeX;
            double scaleY = (double)maxSizeY / sizeY;

            var scaleTotal = Math.Min(scaleX, scaleY);

            sizeX = (int)(sizeX * scaleTotal);
            sizeY = (int)(sizeY * scaleTotal);

            var unscale = 1.0 / prescale;

            var tile = new BitmapTile();
            tile.Bounds = pretilebounds;
            tile.PreScale = prescale;
            tile.BitmapRect = new Int32Rect(startX, startY, sizeX, sizeY);
            // Dividing by prescale maps the bitmap rectangle back into image coordinates: at
            // prescale 0.5, startX 100 becomes 200.
            tile.Viewport = new Rect(startX * unscale, startY * unscale, sizeX * unscale, sizeY * unscale);
            tile.Bitmap = new WriteableBitmap(sizeX, sizeY, 96, 96, PixelFormats.Bgra32, null);
            tile.Drawing = new ImageDrawing { };
            // The new tile replaces the current one at once; the previous drawing stays visible
            // until OnUpdateImage swaps it out.
            this.currentBitmapTile = tile;

            // The job fills the whole new bitmap from an accessor over the tile bounds with the
            // document's display setting, reusing and storing the pixel buffer. Each delivered
            // block goes to OnUpdateImage with this tile captured, and EndUpdate runs on
            // completion with the canceled flag.
            bitmapPixels = DisplayPixelCreator.UpdatePixelsAsync(this.bitmapPixels,
                                                                 new Int32Rect(0, 0, sizeX, sizeY),
                                                                 this.imageDocument.CreateAccessor(pretilebounds),
                                                                 this.imageDocument.Metadata.DisplaySetting,
                (rect, array, stride, updateBounds) => OnUpdateImage(tile, rect, array, stride), this.cancel.Token, EndUpdate);
        }



        /// <summary>
        /// Pixels arriving from the job are written on the bitmap's dispatcher. Each call adds the
        /// tile drawing and, when the group then holds more than one child, removes the oldest, so
        /// only the newest tile stays shown.
        /// </summary>
        void OnUpdateImage(BitmapTile tile, Int32Rect rect, Array array, int stride)
        {
            if ( tile.Bitmap != null &&
                 tile.Bitmap.Dispatcher != null )
            {
                // Invoke as part of GUI thread, so that all pixel operations are happening on that thread
                tile.Bitmap.Dispatcher.Invoke(() =>
                {
                    if ( tile.Bitmap != null )
                    {
                        tile.Bitmap.WritePixels(rect, array, stride, 0);

                        tile.Drawing.ImageSource = tile.Bitmap;
                        tile.Drawing.Rect = tile.Viewport;

                        this.drawingGroup.Children.Add(tile.Drawing);

                        if ( this.drawingGroup.Children.Count > 1 )
                            this.drawingGroup.Children.RemoveAt(0);


                        // A DrawingImage shows its drawing from the drawing's own top-left corner,
                        // so this translation moves the tile back to its position on the canvas.
                        this.image.RenderTransform = new TranslateTransform(tile.Viewport.Left, tile.Viewport.Top);
                    }
                });
            }
        }

        /// <summary>
        /// Updates the view image bitmap asynchronously.
        /// </summary>
        /// <param name="updateBounds">The bounds of the region to update.</param>
        void UpdateBitmapAsync(SubsetBounds updateBounds)
        {
            // Updates with invalid bounds, or with no document or aspect, are ignored; while
            // locked they are marked pending and an empty tile replaces the current one, so it is
            // rebuilt while a running job still shows its own tile; without a tile bitmap there
            // is nothing to patch.
            if (this.imageDocument == null || viewAspect == null || !updateBounds.ValidX || !updateBounds.ValidY)
                return;

            if (updateLock > 0)
            {
                updatePending = true;
                this.currentBitmapTile = new BitmapTile();
                return;
            }

            var bitmap = this.currentBitmapTile.Bitmap;

            if (bitmap == null)
                return;

            // The update region is clipped first to the subset bounds and then to the tile's area
            // in image coordinates.
            var bounds = GetSubsetBounds();
            bounds.Intersect(updateBounds);
            
                var viewport = currentBitmapTile.Viewport;

                var viewBounds = new SubsetBounds((int)viewport.Left, (int)currentBitmapTile.Viewport.Top, (int)currentBitmapTile.Viewport.Width, (int)currentBitmapTile.Viewport.Height);

                bounds.Intersect(viewBounds);



            // An empty intersection returns before BeginUpdate, so the running job and the lock
            // are left untouched.
            if (bounds.GetTotalSize() == 0)
                return;

            this.BeginUpdate();

            var prescale = this.currentBitmapTile.PreScale;

            // The region is mapped to bitmap coordinates with the tile's prescale, clipped to the
            // tile's bitmap rectangle and mapped back, so the accessor reads the area that matches
            // those pixels: at prescale 0.5, startX 101 becomes 50 and then 100.
            var startX = (int)(bounds.StartX * prescale);
            var startY = (int)(bounds.StartY * prescale);
            var sizeX = (int)(bounds.SizeX * prescale);
            var sizeY = (int)(bounds.SizeY * prescale);
            sizeX = Math.Max(sizeX, 1);
            sizeY = Math.Max(sizeY, 1);

            var localRect = new Int32Rect(startX, startY, sizeX, sizeY);

            localRect = Int32RectExtensions.Intersect(localRect, this.currentBitmapTile.BitmapRect);

            bounds.StartX = (int)(localRect.X / prescale);
            bounds.StartY = (int)(localRect.Y / prescale);
            bounds.SizeX = (int)(localRect.Width / prescale + 0.5);
            bounds.SizeY = (int)(localRect.Height / prescale + 0.5);

            // Offsets are taken from the tile bitmap's origin: a BitmapRect at X 200 and a region
            // at X 250 write from column 50.
            var currentStartX = localRect.X - currentBitmapTile.BitmapRect.X;
            var currentStartY = localRect.Y - currentBitmapTile.BitmapRect.Y;

            // The callback writes into the bitmap captured above, not whatever tile is current
            // when the pixels arrive.
            this.bitmapPixels = DisplayPixelCreator.UpdatePixelsAsync(this.bitmapPixels,
                                                                      new Int32Rect(currentStartX, currentStartY, localRect.Width, localRect.Height),
                                                                      this.imageDocument.CreateAccessor(bounds),
                                                                      this.imageDocument.Metadata.DisplaySetting,
                (rect, array, stride, bound) =>
                {
                    if (bitmap.Dispatcher != null)
                    {
                        bitmap.Dispatcher.Invoke(() =>
                        {
                            bitmap.WritePixels(rect, array, stride, 0);
                        });
                    }
                }, this.cancel.Token, this.EndUpdate);
        }




        /// <summary>
        /// Scene is part of the bounds unless the aspect has an "S" dimension, the document is
        /// multi-scene, and that dimension is not currently visual. In that case the bounds are
        /// replaced by the bounds of the accessor's sub-blocks.
        /// </summary>
        SubsetBounds GetSubsetBounds()
        {
            bool isMultiScene = true;
            bool multiple = this.ViewAspect.Dimensions.Contains("S") && this.ImageDocument.Bounds.IsMultiScene;

            if (multiple)
            {
                var scene = this.ViewAspect.Dimensions["S"];
                isMultiScene = scene.IsVisualDimensionCurrently;
            }

            var bounds = this.ViewAspect.GetSubsetBounds(this.imageDocument.Bounds,
                                                         d => d == ImageDimension.X || d == ImageDimension.Y ||
                                                              d == ImageDimension.M || d == ImageDimension.C ||
                                                              (isMultiScene && d == ImageDimension.S));

            if ( !isMultiScene )
            {
                var accessor = this.imageDocument.CreateAccessor(bounds);
                var subblocks = accessor.GetSubBlocks(null, 1.0, 0.0001);
                bounds = subblocks.Bounds;
            }
            return bounds;
        }

        /// <summary>
        /// Jobs started earlier keep the canceled token; later jobs get the new source.
        /// </summary>
        void CancelCurrentOperation()
        {
            this.cancel.Cancel();
            this.cancel = new CancellationTokenSource();
        }

        /// <summary>
        /// Canceling first means the previous job ends as canceled and will not rerun the pending
        /// request.
        /// </summary>
        void BeginUpdate()
        {
            this.CancelCurrentOperation();
            Interlocked.Increment(ref updateLock);
            stopwatch.Restart();
        }

        void EndUpdate(bool wasCanceled)
        {
            // The lock and the pending flag are handled on the GUI thread, where tile requests
            // set the flag.
            Canvas.Dispatcher.Invoke(() =>
            {
                // Each finished job releases one lock count and counts as one update.
                Interlocked.Decrement(ref updateLock);
                ++updateCount;

                // A canceled job leaves the request to the job that replaced it; when no job is
                // left, the request runs again.
                if (this.updatePending && (!wasCanceled || updateLock == 0))
                {
                    this.updatePending = false;

                    // The deferred tile request is queued on the canvas dispatcher so it runs on
                    // the GUI thread.
                    Canvas.Dispatcher.BeginInvoke((ThreadStart)(() =>
                    {
                        EnsureCurrentBitmapTile();
                    }));
                }
            });

            this.stopwatch.Stop();

            // The rate uses the updates since the previous EndUpdate over the elapsed time, and
            // only when that gap is under one second: one update 40 ms after the last gives 25
            // fps.
            var d = DateTime.UtcNow - lastFpsTime;
            var fps = 0.0;

            if ( d.TotalMilliseconds < 1000.0 )
            {
                var numUpdates = updateCount - lastUpdateCount;

                if ( numUpdates > 0 )
                {
                    fps = 1000 * numUpdates / d.TotalMilliseconds;
                }
            }

            lastUpdateCount = updateCount;
            lastFpsTime = DateTime.UtcNow;

            // For example "12 35.20 ms, 25.00 fps": total updates, time since the latest
            // BeginUpdate, and the rate.
            Info = String.Format("{0:N0} {1:N2} ms, {2:N2} fps", updateCount, stopwatch.Elapsed.TotalMilliseconds, fps);
        }
        #endregion



        #region Member fields
        /// <summary>
        /// A token source shared by all jobs, replaced on every cancel.
        /// </summary>
        CancellationTokenSource cancel = new CancellationTokenSource();
        ImageDocument imageDocument;
        Canvas canvas;
        DrawingGroup drawingGroup;
        DrawingImage drawingImage;
        Image image;
        double zoom = 1.0f;
        /// <summary>
        /// Above zero while a render job or AdjustSizes is running; tile requests are deferred or
        /// dropped then.
        /// </summary>
        int updateLock;
        Rect viewport;
        string info;
        Stopwatch stopwatch = new Stopwatch();
        ImageAccessor imageAccessor;
        GraphicLayersControl layersControl;
        DisplaySetting displaySetting;
        DimensionViewAspect viewAspect;
        double rulerWidth = 100;
        /// <summary>
        /// Starts as an empty tile so it can be read before the first render; a null Bitmap means
        /// no usable tile.
        /// </summary>
        BitmapTile currentBitmapTile = new BitmapTile();
        /// <summary>
        /// Set when a tile request was deferred by the lock; EndUpdate clears it and reruns
        /// EnsureCurrentBitmapTile.
        /// </summary>
        bool updatePending;
        int updateCount;
        /// <summary>
        /// Pixel buffer passed to and returned by each job so it can be reused.
        /// </summary>
        byte[] bitmapPixels;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first reported rate is 0.
        /// </summary>
        DateTime lastFpsTime;
        int lastUpdateCount;
        #endregion
    }
}
