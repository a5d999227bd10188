/*
 * Turns a Z-stack image document into three orthogonal slices: an X-Y plane at the current Z, an
 * X-Z plane at the current Y and a Y-Z plane at the current X. Each slice is built as a small
 * ImageDocument by taking the per-pixel maximum over a slab of the chosen cut width or, in
 * projection mode, over the whole stack. Setters and base-view overrides call
 * TryToStartOrthoUpdate, which passes the render bounds and document to a BackgroundWorker. Its
 * DoWork runs UpdateOrthoCuts and the Create*OrthoCut methods. RunWorkerCompleted turns the cut
 * documents into BitmapSources and starts another run if positions, widths or mode moved on in the
 * meantime. The same cut documents feed the 3-D distance overlays and the export of a new image,
 * which can also step the view through every time point.
 */
namespace CyriTix.ViewModels
{
    using Zenlelio.Micro;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Media.Media3D;
    using Zenlelio.Micro.Application;
    using Zenlelio.Micro.Document;
    using DocumentContainerArea = Zenlelio.Micro.Application.DocumentContainerArea;
    using Zenlelio.Micro.Graphics;
    using CyriTix.View;
    using Zenlelio.Micro.Metadata;
    using Zenlelio.Micro.Processing;
    using Zenlelio.Micro.Processing.Numerics;
    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Utilities;

    /// <summary>
    /// Represents a view of a Z-stack image with 2D and 3D projections of the image as orthogonal cut planes.
    /// </summary>
    [DataContextEntry("ImageOrthoViewModel")]
    public partial class ImageOrthoViewModel : ImageViewModel
    {
        #region Member variables

        /// <summary>
        /// A Z/X (or Z/Y) voxel length ratio above this value is replaced by DefaultScale in
        /// ScaleZForXCut and ScaleZForYCut. For example, a Z step 60 times the pixel size is drawn
        /// unstretched rather than 60 times as tall.
        /// </summary>
        private const int MaxScaleZ = 50;
        /// <summary>
        /// Used as the Z stretch when metadata gives no usable ratio, and as the auto-zoom factor
        /// for an empty extent. ResampleCutDocumentIfNecessary skips resampling when the scale is
        /// close to this value.
        /// </summary>
        private const double DefaultScale = 1.0;
        /// <summary>
        /// Gap in display pixels that GetExtent adds between the Z-scaled band and the X-Y pane.
        /// </summary>
        private const double MarginUnit = 6.0;

        /// <summary>
        /// Accessor start coordinates at which the current cuts were built. UpdateOrthoCuts writes
        /// them on the worker thread, and RunWorkerCompleted compares them with the live bounds to
        /// decide on another run. ReadPixel and the export overlays read them as the cross-hair
        /// position.
        /// </summary>
        private int cutPositionX;
        private int cutPositionY;
        private int cutPositionZ;
        /// <summary>
        /// Requested slab widths in voxels, set through the CutWidth properties. The default of 1
        /// builds a single plane.
        /// </summary>
        private int cutWidthX = 1;
        private int cutWidthY = 1;
        private int cutWidthZ = 1;
        /// <summary>
        /// Slab widths the last built cuts actually used. A difference from the requested cutWidth
        /// values makes UpdateOrthoCuts rebuild only that cut.
        /// </summary>
        private int currentCutWidthX = 1;
        private int currentCutWidthY = 1;
        private int currentCutWidthZ = 1;

        /// <summary>
        /// Snapshot of the render accessor bounds. OnImageAccessorBoundsChanged compares the starts
        /// of non-spatial dimensions against it to detect, for example, a new time index that makes
        /// the cached projections stale.
        /// </summary>
        private SubsetBounds currentImageAccessorBounds;
        /// <summary>
        /// Bounds of the last cut build after AdjustRenderImageAccessorBounds. It stays null until
        /// the first build, so SetCenter*, ReadPixel and the overlays fall back to
        /// ImageDocumentBounds until then.
        /// </summary>
        private SubsetBounds cutBitmapBounds;

        /// <summary>
        /// Bitmaps the view binds to. Each one is produced from the matching cut document by
        /// UpdateCutVisuals.
        /// </summary>
        private BitmapSource cutBitmapX;
        private BitmapSource cutBitmapY;
        private BitmapSource cutBitmapZ;

        /// <summary>
        /// Set on the worker thread when a cut document has been replaced, and cleared once
        /// UpdateCutVisuals has turned it into a bitmap. They start true so the first visual pass
        /// renders the initial empty documents.
        /// </summary>
        private bool bitmapXReadyToRender = true;
        private bool bitmapYReadyToRender = true;
        private bool bitmapZReadyToRender = true;

        /// <summary>
        /// These start as empty documents rather than null, so the null checks in UpdateCutVisuals
        /// and CreateNewImage pass before the first build. Create*OrthoCut replaces each one whole;
        /// it never edits it in place.
        /// </summary>
        private ImageDocument cutXDocument = new ImageDocument();
        private ImageDocument cutYDocument = new ImageDocument();
        private ImageDocument cutZDocument = new ImageDocument();

        /// <summary>
        /// Projection results are held weakly, so the garbage collector may drop them. The getters
        /// then return null and the next projection request recomputes the result.
        /// OnImageAccessorBoundsChanged also clears the targets when a non-spatial start changes.
        /// </summary>
        private WeakReference maxIntensityProjectionX = new WeakReference(null);
        private WeakReference maxIntensityProjectionY = new WeakReference(null);
        private WeakReference maxIntensityProjectionZ = new WeakReference(null);

        /// <summary>
        /// Height of the Z direction in display pixels after stretching by ScaleZ. The export
        /// overlays use it for pane sizes.
        /// </summary>
        private int sizeZScaled;

        /// <summary>
        /// Requested projection mode, bound to the view.
        /// </summary>
        private bool isMaximumIntensityProjection;
        /// <summary>
        /// True only after a projection build finished without cancellation. A difference from
        /// isMaximumIntensityProjection forces all three cuts to be rebuilt.
        /// </summary>
        private bool isCurrentMIP;

        /// <summary>
        /// While true, SetStart and SetEnd are offered through CanSetStart and CanSetEnd, and
        /// exported overlays include the measurement line.
        /// </summary>
        private bool isDistanceMeasureMode;

        /// <summary>
        /// Opacity copied into the cut-line graphics of exported images. Changing it rebuilds
        /// nothing.
        /// </summary>
        private double cutLinesOpacity = 0.5;

        /// <summary>
        /// Null until the first distance is computed; DistanceString shows "0.0" until then.
        /// </summary>
        private DistanceUnitItem distance3DUnitItem;

        /// <summary>
        /// Points in data coordinates, taken from the accessor start values by SetFirstMeasurePoint
        /// and SetSecondMeasurePoint.
        /// </summary>
        private Vector3D firstMeasurePoint;
        private Vector3D secondMeasurePoint;

        /// <summary>
        /// Only the point setters write these flags, and only to true. Update3dDistance and the
        /// overlays require both to be true.
        /// </summary>
        private bool isFirstPointValid;
        private bool isSecondPointValid;

        /// <summary>
        /// While true, TryToStartOrthoUpdate returns at once. It is set around calls that move the
        /// current index, so the bounds notifications they cause do not start a worker.
        /// </summary>
        private bool lockRecalcVisual;
        /// <summary>
        /// Records a full-rebuild request that arrived while the worker was busy or the plugin was
        /// not ready. RunWorkerCompleted passes it to the next run and clears it only after that
        /// run has started.
        /// </summary>
        private bool forceUpdate;

        /// <summary>
        /// Replaced by a fresh worker for every run. The instance created here has no handlers and
        /// only answers IsBusy and CancellationPending until the first run.
        /// </summary>
        private BackgroundWorker backgroundWorker = new BackgroundWorker();
        /// <summary>
        /// Job shown in the application job list during a run. Created in DoWork and removed in
        /// RunWorkerCompleted.
        /// </summary>
        private ProgressJob progressJob;

        /// <summary>
        /// Flags collected while the view is inactive. UpdateInvalidatedProperties replays them on
        /// activation.
        /// </summary>
        private InvalidatedProperties invalidatedProperties;

        /// <summary>
        /// The keys must match the cases in CreateNewImage; an unknown key produces no document.
        /// UpdateImageCreationModeItems replaces this list once the bounds are known.
        /// </summary>
        private MetadataListItemCollection imageCreationModeItems = new MetadataListItemCollection(
            "CurrentView", Localizer.Instance.GetString("ImageOrthoView_CurrentView", "Current View"),
            "TimeLapse", Localizer.Instance.GetString("ImageOrthoView_TimeSeries", "Time Series"),
            "ZTimeLapse", Localizer.Instance.GetString("ImageOrthoView_ZTimeSeries", "X-Y Time Series"),
            "YTimeLapse", Localizer.Instance.GetString("ImageOrthoView_YTimeSeries", "X-Z Time Series"),
            "XTimeLapse", Localizer.Instance.GetString("ImageOrthoView_XTimeSeries", "Y-Z Time Series"));
        /// <summary>
        /// Default export mode, which composes the three current panes into one image.
        /// </summary>
        private string imageCreationMode = "CurrentView";

        /// <summary>
        /// Alternates between picking the start point and picking the end point. SetStart turns it
        /// off and SetEnd turns it back on.
        /// </summary>
        private bool isSetStartEnabled = true;
        /// <summary>
        /// Tells whether the last distance was multiplied by metadata scaling. When false,
        /// DistanceString labels the value as pixels.
        /// </summary>
        private bool isDistanceScaled = true;

        #endregion

        #region Constructors

        /// <summary>
        /// The constructor subscribes to the dimension collection so the DimensionView properties
        /// can be re-announced. OnDispose removes that subscription.
        /// </summary>
        public ImageOrthoViewModel()
            : base(false)
        {
            this.SetCapabilities(ImageViewModel.ViewCapabilities.ChangeInterpolation | ImageViewModel.ViewCapabilities.RangeIndicator | ImageViewModel.ViewCapabilities.Navigator);

            // Hides the Graphics options panel for this view.
            this.OptionsVisibilities.RegisterDataContext("Graphics", Visibility.Collapsed);

            this.ViewAspect.Dimensions.CollectionChanged += this.OnDimensionsCollectionChanged;
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets the current cut playne for the XZ plane projection as BitmapSource.
        /// </summary>
        public BitmapSource CutBitmapX
        {
            get { return this.cutBitmapX; }

            // UpdateCutVisuals calls this with the bitmap of the cut at the current X position.
            // That cut has Z across its columns and Y down its rows, as built by CreateXOrthoCut.
            // Raising the change is what makes the bound image refresh.
            set
            {
                this.cutBitmapX = value;
                this.OnPropertyChanged("CutBitmapX");
            }
        }

        /// <summary>
        /// Gets the current cut playne for the YZ plane projection as BitmapSource.
        /// </summary>
        public BitmapSource CutBitmapY
        {
            get { return this.cutBitmapY; }

            // Receives the bitmap of the cut at the current Y position, with X across and Z down.
            set
            {
                this.cutBitmapY = value;
                this.OnPropertyChanged("CutBitmapY");
            }
        }

        /// <summary>
        /// Gets the current cut playne for the XY plane projection as BitmapSource.
        /// </summary>
        public BitmapSource CutBitmapZ
        {
            get { return this.cutBitmapZ; }

            // Receives the bitmap of the X-Y cut at the current Z position. UpdateCutVisuals may
            // refit the view when its pixel size changes.
            set
            {
                this.cutBitmapZ = value;
                this.OnPropertyChanged("CutBitmapZ");
            }
        }

        /// <summary>
        /// Gets or sets the cutWidth in the X dimension.
        /// </summary>
        public int CutWidthX
        {
            get
            {
                return this.cutWidthX;
            }

            // Acts only on a real change. It requests an incremental update, so UpdateOrthoCuts
            // rebuilds only the cut whose width now differs from currentCutWidthX. The change then
            // marks the view state as modified.
            set
            {
                if (this.cutWidthX != value)
                {
                    this.cutWidthX = value;
                    this.OnPropertyChanged("CutWidthX");
                    this.TryToStartOrthoUpdate(false);
                    this.SetModified();
                }
            }
        }

        /// <summary>
        /// Gets or sets the cutWidth in the Y dimension.
        /// </summary>
        public int CutWidthY
        {
            get
            {
                return this.cutWidthY;
            }

            // Same pattern as CutWidthX; only the X-Z cut is rebuilt.
            set
            {
                if (this.cutWidthY != value)
                {
                    this.cutWidthY = value;
                    this.OnPropertyChanged("CutWidthY");
                    this.TryToStartOrthoUpdate(false);
                    this.SetModified();
                }
            }
        }

        /// <summary>
        /// Gets or sets the cutWidth in the Z dimension.
        /// </summary>
        public int CutWidthZ
        {
            get
            {
                return this.cutWidthZ;
            }

            // Same pattern as CutWidthX; only the X-Y cut is rebuilt.
            set
            {
                if (this.cutWidthZ != value)
                {
                    this.cutWidthZ = value;
                    this.OnPropertyChanged("CutWidthZ");
                    this.TryToStartOrthoUpdate(false);
                    this.SetModified();
                }
            }
        }

        /// <summary>
        /// Gets the aspect ratio of the voxel length between the X and the Z direction.
        /// </summary>
        public double ScaleZ
        {
            // Alias for the X-cut ratio. ReadPixel, GetExtent, UpdateSizeZScaled and the overlays
            // use this one value for both side panes, while export resamples the Y cut with
            // ScaleZForYCut.
            get
            {
                return this.ScaleZForXCut;
            }
        }

        /// <summary>
        /// Gets the aspect ratio of the voxel length between the X and the Z direction.
        /// </summary>
        public double ScaleZForXCut
        {
            get
            {
                // Prefers the document behind the plugin's render accessor, so the ratio matches
                // what is displayed. Otherwise the view's own data is used.
                ImageDocument imageDocument = this.Data as ImageDocument;
                if (this.Plugin != null && imageDocument != null)
                {
                    ImageAccessor renderAccessor = this.Plugin.GetRenderImageAccessor(imageDocument.Bounds);
                    if (renderAccessor != null)
                    {
                        imageDocument = renderAccessor.Container as ImageDocument;
                    }
                }

                double scale = DefaultScale;

                if (imageDocument != null)
                {
                    // The ratio is computed only when both scaling items have the same runtime
                    // type, for example two distance units. Otherwise DefaultScale is returned.
                    UnitItem scaleZ = imageDocument.Metadata.Scaling["Z"];
                    UnitItem scaleX = imageDocument.Metadata.Scaling["X"];
                    if (scaleZ.GetType() == scaleX.GetType())
                    {
                        double sizeZValue = scaleZ.Value;
                        // A reciprocal value is first turned into a length per voxel as 1 / (value
                        // × size). For example, value 2 over 10 planes gives 0.05.
                        if (scaleZ.IsReciprocal)
                        {
                            sizeZValue = 1.0 / (sizeZValue * this.ImageDocumentBounds.SizeZ);
                        }

                        double sizeXValue = scaleX.Value;
                        if (scaleX.IsReciprocal)
                        {
                            sizeXValue = 1.0 / (sizeXValue * this.ImageDocumentBounds.SizeX);
                        }

                        // The result is never below 1, so the Z pane is only ever stretched. For
                        // example, Z 0.5 and X 0.1 give 5, while Z 0.05 and X 0.1 give 0.5, which
                        // becomes 1.
                        scale = Math.Max(1.0, sizeZValue / sizeXValue);
                        if (scale > MaxScaleZ)
                        {
                            scale = DefaultScale;
                        }
                    }
                }

                return scale;
            }
        }

        /// <summary>
        /// Gets the aspect ratio of the voxel length between the Y and the Z direction.
        /// </summary>
        public double ScaleZForYCut
        {
            get
            {
                // Mirrors ScaleZForXCut for the Y axis. If the render accessor's container is not
                // an ImageDocument, the cast yields null and DefaultScale is returned.
                IImageContainer imageContainer = this.Data as IImageContainer;
                if (this.Plugin != null && imageContainer != null)
                {
                    ImageAccessor renderAccessor = this.Plugin.GetRenderImageAccessor(imageContainer.Bounds);
                    if (renderAccessor != null)
                    {
                        imageContainer = renderAccessor.Container as ImageDocument;
                    }
                }

                double scale = DefaultScale;

                if (imageContainer != null)
                {
                    UnitItem scaleZ = imageContainer.Metadata.Scaling["Z"];
                    UnitItem scaleY = imageContainer.Metadata.Scaling["Y"];
                    if (scaleZ.GetType() == scaleY.GetType())
                    {
                        double sizeZValue = scaleZ.Value;
                        if (scaleZ.IsReciprocal)
                        {
                            sizeZValue = 1.0 / (sizeZValue * this.ImageDocumentBounds.SizeZ);
                        }

                        double sizeYValue = scaleY.Value;
                        if (scaleY.IsReciprocal)
                        {
                            sizeYValue = 1.0 / (sizeYValue * this.ImageDocumentBounds.SizeY);
                        }

                        scale = Math.Max(1.0, sizeZValue / sizeYValue);
                        if (scale > MaxScaleZ)
                        {
                            scale = DefaultScale;
                        }
                    }
                }

                return scale;
            }
        }

        /// <summary>
        /// Gets the size of the Z dimension scaled with the current scale.
        /// </summary>
        public int SizeZScaled
        {
            // Written only by UpdateSizeZScaled. The property raises a change only when the
            // integer value differs.
            get
            {
                return this.sizeZScaled;
            }

            set
            {
                if (this.sizeZScaled != value)
                {
                    this.sizeZScaled = value;
                    this.OnPropertyChanged("SizeZScaled");
                }
            }
        }

        /// <summary>
        /// Gets or sets if the image is shown in "MaximumIntensityProjection" mode.
        /// </summary>
        public bool IsMaximumIntensityProjection
        {
            get
            {
                return this.isMaximumIntensityProjection;
            }

            set
            {
                // On a real change the property notifies the view and, when switching off during a
                // run, requests cancellation of that run. UpdateOrthoCuts then rebuilds all cuts
                // the next time the mode differs from isCurrentMIP.
                if (this.isMaximumIntensityProjection != value)
                {
                    this.isMaximumIntensityProjection = value;
                    this.OnPropertyChanged("IsMaximumIntensityProjection");
                    if (!value && this.backgroundWorker.IsBusy)
                    {
                        // Cancellation is enabled only here, because CreateNewBackgroundWorker
                        // leaves it off and BackgroundWorker.CancelAsync throws while it is off.
                        this.backgroundWorker.WorkerSupportsCancellation = true;
                        this.backgroundWorker.CancelAsync();
                    }

                    // If the worker is still busy winding down, nothing starts here.
                    // RunWorkerCompleted sees the mode mismatch and starts the next run.
                    this.TryToStartOrthoUpdate(false);
                }
            }
        }

        /// <summary>
        /// Gets or sets the opacity of the cutting rectangle.
        /// </summary>
        public double CutLinesOpacity
        {
            get
            {
                return this.cutLinesOpacity;
            }

            set
            {
                // Only stored and announced; exported overlays read it when they are created.
                this.cutLinesOpacity = value;
                this.OnPropertyChanged("CutLinesOpacity");
            }
        }

        /// <summary>
        /// Gets the string to the ImageCreationModeItems.
        /// </summary>
        public MetadataListItemCollection ImageCreationModeItems
        {
            get
            {
                return this.imageCreationModeItems;
            }
        }

        /// <summary>
        /// Gets or sets the string to the ImageCreationMode.
        /// </summary>
        public string ImageCreationMode
        {
            get
            {
                return this.imageCreationMode;
            }

            set
            {
                // Null is ignored. Any other string is kept, and CreateNewImage builds a document
                // only for the five known keys.
                if (value != null)
                {
                    this.imageCreationMode = value;
                    this.OnPropertyChanged("ImageCreationMode");
                }
            }
        }

        /// <summary>
        /// Gets the ImageDocument of the maximum intensity projection of the X plane.
        /// </summary>
        public ImageDocument MaxIntensityProjectionX
        {
            get
            {
                // Returns null both when nothing was cached and when the garbage collector
                // reclaimed the projection. Create*OrthoCut treats null as "compute it again".
                return this.maxIntensityProjectionX == null ? null : this.maxIntensityProjectionX.Target as ImageDocument;
            }
        }

        /// <summary>
        /// Gets the ImageDocument of the maximum intensity projection of the Y plane.
        /// </summary>
        public ImageDocument MaxIntensityProjectionY
        {
            get
            {
                return this.maxIntensityProjectionY == null ? null : this.maxIntensityProjectionY.Target as ImageDocument;
            }
        }

        /// <summary>
        /// Gets the ImageDocument of the maximum intensity projection of the Z plane.
        /// </summary>
        public ImageDocument MaxIntensityProjectionZ
        {
            get
            {
                return this.maxIntensityProjectionZ == null ? null : this.maxIntensityProjectionZ.Target as ImageDocument;
            }
        }

        /// <summary>
        /// Gets the extent.
        /// </summary>
        public Size ViewExtent
        {
            get
            {
                // Recomputed from GetExtent on every read; this property raises no change
                // notification of its own.
                return this.GetExtent();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the measure mode is enabled. 
        /// </summary>
        public bool IsDistanceMeasureMode
        {
            get
            {
                return this.isDistanceMeasureMode;
            }

            set
            {
                if (this.isDistanceMeasureMode != value)
                {
                    this.isDistanceMeasureMode = value;
                    // Entering the mode always resets to start-point picking. Leaving it keeps
                    // both points and the distance.
                    if (this.isDistanceMeasureMode)
                    {
                        this.IsSetStartEnabled = true;
                    }

                    this.OnPropertyChanged("IsDistanceMeasureMode");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether a starting point for the measure can be specified.
        /// </summary>
        public bool IsSetStartEnabled
        {
            get
            {
                return this.isSetStartEnabled;
            }

            set
            {
                if (this.isSetStartEnabled != value)
                {
                    this.isSetStartEnabled = value;
                    this.OnPropertyChanged("IsSetStartEnabled");
                }
            }
        }

        /// <summary>
        /// Gets the string of the calculated 3-D distance.
        /// </summary>
        public string DistanceString
        {
            get
            {
                // Null means no distance has been computed yet, so the fixed "0.0" is shown.
                if (this.distance3DUnitItem != null)
                {
                    // Scaled distances use the unit item's own formatting, which follows the
                    // metadata unit.
                    if (this.isDistanceScaled)
                    {
                        return this.distance3DUnitItem.GetFormattedValue(null, null, CultureInfo.CurrentUICulture).Text;
                    }

                    // Unscaled distances were built from raw voxel differences in
                    // Update3dDistance, so the number is labelled as pixels. It is formatted with
                    // the UI culture's default number of decimals.
                    string valueString = string.Format(CultureInfo.CurrentUICulture, "{0:N}", this.distance3DUnitItem.TotalMeters);
                    return valueString + " pixels";
                }

                return "0.0";
            }
        }

        /// <summary>
        /// Gets or sets the 3-D distance for the measurement.
        /// </summary>
        public DistanceUnitItem Distance3DUnitItem
        {
            get
            {
                return this.distance3DUnitItem;
            }

            set
            {
                // No equality check, so every assignment raises both notifications. DistanceString
                // is derived from this value.
                this.distance3DUnitItem = value;

                this.OnPropertyChanged("Distance3DUnitItem");
                this.OnPropertyChanged("DistanceString");
            }
        }

        /// <summary>
        /// Gets or sets a point of the measurment for the start. The value is in the data space.
        /// </summary>
        public Vector3D FirstMeasurePoint
        {
            get
            {
                return this.firstMeasurePoint;
            }

            set
            {
                // Equal values change nothing, including the validity flag. A new value marks the
                // point valid and refreshes its display string.
                if (this.firstMeasurePoint != value)
                {
                    this.firstMeasurePoint = value;
                    this.isFirstPointValid = true;
                    this.OnPropertyChanged("FirstMeasurePoint");
                    this.OnPropertyChanged("StartPointString");
                    this.SetModified();
                }
            }
        }

        /// <summary>
        /// Gets or sets a point of the measurment for the end. The value is in the data space.
        /// </summary>
        public Vector3D SecondMeasurePoint
        {
            get
            {
                return this.secondMeasurePoint;
            }

            set
            {
                // Same pattern as FirstMeasurePoint for the end point and EndPointString.
                if (this.secondMeasurePoint != value)
                {
                    this.secondMeasurePoint = value;
                    this.isSecondPointValid = true;
                    this.OnPropertyChanged("SecondMeasurePoint");
                    this.OnPropertyChanged("EndPointString");
                    this.SetModified();
                }
            }
        }

        /// <summary>                      
        /// Gets a value indicating whether if the first measurement point is valid.
        /// </summary>
        public bool IsFirstPointValid
        {
            get
            {
                return this.isFirstPointValid;
            }
        }

        /// <summary>                      
        /// Gets a value indicating whether if the seconde measurement point is valid.
        /// </summary>
        public bool IsSecondPointValid
        {
            get
            {
                return this.isSecondPointValid;
            }
        }

        /// <summary>
        /// Gets the string of the start point of the distance.
        /// </summary>
        public string StartPointString
        {
            get
            {
                // Shows blank placeholders until a start point has been set, and formats numbers
                // with the UI culture.
                if (this.isFirstPointValid)
                {
                    return string.Format(CultureInfo.CurrentUICulture, "x: {0} | y: {1} | z: {2}", this.firstMeasurePoint.X, this.firstMeasurePoint.Y, this.firstMeasurePoint.Z);
                }

                return "x:   | y:   | z:   ";
            }
        }

        /// <summary>
        /// Gets the string of the end point of the distance.
        /// </summary>
        public string EndPointString
        {
            get
            {
                // Same layout as StartPointString, with placeholders while no end point has been
                // set.
                if (this.isSecondPointValid)
                {
                    return "x: " + this.secondMeasurePoint.X + " | y: " + this.secondMeasurePoint.Y + " | z: " + this.secondMeasurePoint.Z;
                }

                return "x:   | y:   | z:   ";
            }
        }

        /// <summary>
        /// Gets a value indicating whether the measure start point can be set.
        /// </summary>
        public bool CanSetStart
        {
            get
            {
                // Start and end picking alternate: SetStart turns isSetStartEnabled off and SetEnd
                // turns it back on. Outside measure mode both are false.
                return this.IsDistanceMeasureMode && this.isSetStartEnabled;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the measure end point can be set.
        /// </summary>
        public bool CanSetEnd
        {
            get
            {
                return this.IsDistanceMeasureMode && !this.isSetStartEnabled;
            }
        }

        /// <summary>
        /// Gets the bounds of the ImageAccessor of the cut bitmap.
        /// </summary>
        public SubsetBounds CutBitmapBounds
        {
            get
            {
                // Null until the first cut build has finished.
                return this.cutBitmapBounds;
            }
        }

        /// <summary>
        /// Gets the X dimension view.
        /// </summary>
        public ImageDimensionView DimensionViewX
        {
            get
            {
                // Returns null when the view aspect has no such dimension.
                // OnDimensionsCollectionChanged re-announces all three properties whenever the
                // collection changes.
                if (this.Dimensions.Contains("X"))
                {
                    return this.Dimensions["X"];
                }

                return null;
            }
        }
        
        /// <summary>
        /// Gets the Y dimension view.
        /// </summary>
        public ImageDimensionView DimensionViewY
        {
            get
            {
                if (this.Dimensions.Contains("Y"))
                {
                    return this.Dimensions["Y"];
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the Z dimension view.
        /// </summary>
        public ImageDimensionView DimensionViewZ
        {
            get
            {
                if (this.Dimensions.Contains("Z"))
                {
                    return this.Dimensions["Z"];
                }

                return null;
            }
        }
        #endregion

        #region Public static methods

        /// <summary>
        /// Determines if the Z-ortho-view supports the given document.
        /// </summary>
        /// <param name="document">The document to check for support.</param>
        /// <returns>True if the document is supported; otherwise false.</returns>
        public static bool SupportsDocument(DocumentBase document)
        {
            // Accepts only image documents.
            ImageDocument imageDocument = document as ImageDocument;
            if (imageDocument == null)
            {
                return false;
            }

            // The "PSF" subtype is accepted even when its bounds are not a Z-stack.
            if (imageDocument.DocumentSubType == "PSF")
            {
                return true;
            }

            return imageDocument.Bounds.IsZStack;
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Sets X dimension of the current view to the cut center.
        /// </summary>
        public void SetCenterX()
        {
            if (this.Dimensions != null)
            {
                if (this.Dimensions.Contains("X"))
                {
                    // Prefers the bounds of the last cut build, so a narrowed scene or block is
                    // centred on its own extent.
                    SubsetBounds currentBounds = (this.cutBitmapBounds != null) ? this.cutBitmapBounds : this.ImageDocumentBounds;
                    if (currentBounds != null)
                    {
                        // The offset places the centre inside a sub-range that starts after the
                        // document start, and is clamped at 0. Assigning Current can feed back
                        // into accessor-bounds notifications, which is why OnBoundsChanged locks
                        // updates around these calls.
                        int offsetX = Math.Max(0, currentBounds.StartX - this.ImageDocumentBounds.StartX);
                        // For example, with Minimum 1, StartX 0 and SizeX 512, the offset is 0 and
                        // Current becomes 1 + 256 + 0 = 257.
                        this.Dimensions["X"].Current = this.Dimensions["X"].Minimum + (int)(0.5 * currentBounds.SizeX) + offsetX;
                    }
                }
            }
        }

        /// <summary>
        /// Sets Y dimension of the current view to the cut center.
        /// </summary>
        public void SetCenterY()
        {
            if (this.Dimensions != null)
            {
                if (this.Dimensions.Contains("Y"))
                {
                    // Same calculation as SetCenterX for the Y dimension.
                    SubsetBounds currentBounds = (this.cutBitmapBounds != null) ? this.cutBitmapBounds : this.ImageDocumentBounds;
                    if (currentBounds != null)
                    {
                        int offsetY = Math.Max(0, currentBounds.StartY - this.ImageDocumentBounds.StartY);
                        this.Dimensions["Y"].Current = this.Dimensions["Y"].Minimum + (int)(0.5 * currentBounds.SizeY) + offsetY;
                    }
                }
            }
        }

        /// <summary>
        /// Sets Z dimension of the current view to the cut center.
        /// </summary>
        public void SetCenterZ()
        {
            if (this.Dimensions != null)
            {
                if (this.Dimensions.Contains("Z"))
                {
                    // Same calculation as SetCenterX for the Z dimension.
                    SubsetBounds currentBounds = (this.cutBitmapBounds != null) ? this.cutBitmapBounds : this.ImageDocumentBounds;
                    if (currentBounds != null)
                    {
                        int offsetZ = Math.Max(0, currentBounds.StartZ - this.ImageDocumentBounds.StartZ);
                        this.Dimensions["Z"].Current = this.Dimensions["Z"].Minimum + (int)(0.5 * currentBounds.SizeZ) + offsetZ;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the first measure point to the current position.
        /// </summary>
        public void SetStart()
        {
            // The point comes from the current accessor start, not from a mouse position. If an
            // earlier end point exists, the distance is recomputed against it right away.
            this.SetFirstMeasurePoint();
            this.Update3dDistance();
            // Switching to end picking must come last so CanSetEnd becomes true only after the
            // start is stored.
            this.IsSetStartEnabled = false;
        }

        /// <summary>
        /// Sets the second measure point and calculates the distance in 3-D.
        /// </summary>
        public void SetEnd()
        {
            // The distance is computed before switching back, so the next SetStart begins a new
            // measurement.
            this.SetSecondMeasurePoint();
            this.Update3dDistance();
            this.IsSetStartEnabled = true;
        }

        /// <summary>
        /// Creates a new Image based on cached cuts.
        /// </summary>
        public void Create()
        {
            // Uses the mode chosen in the UI, so all five creation keys are possible here.
            this.CreateNewImage(this.imageCreationMode);
        }

        /// <summary>
        /// Creates a new Image based on cached cuts.
        /// </summary>
        public void CreateImage()
        {
            // Always exports the composed current view, whatever mode is selected.
            this.CreateNewImage("CurrentView");
        }

        /// <summary>
        /// Reads the pixel.
        /// </summary>
        /// <param name="left">The left position.</param>
        /// <param name="top">The top position.</param>
        /// <param name="cutIndicator">The cut indicator.</param>
        public object ReadPixel(int left, int top, int cutIndicator)
        {
            // Maps a position inside one of the three panes back to a voxel and reads it for every
            // selected display channel. Documents that are not Z-stacks yield "-", and unknown
            // pane indices yield "--".
            ImageDocument imageDocument = this.Data as ImageDocument;
            if (imageDocument == null || !imageDocument.Bounds.IsZStack)
            {
                return "-";
            }

            // Bounds precedence runs from low to high: whole-document accessor, then last cut
            // bounds, then the plugin's render accessor, so coordinates match what is displayed.
            SubsetBounds currentBounds = imageDocument.CreateAccessor().Bounds;
            if (this.cutBitmapBounds != null)
            {
                currentBounds = this.cutBitmapBounds;
            }

            if (this.Plugin != null)
            {
                ImageAccessor renderAccessor = this.Plugin.GetRenderImageAccessor(imageDocument.Bounds);
                if (renderAccessor != null)
                {
                    currentBounds = renderAccessor.Bounds.Clone();
                }
            }

            int x = 0;
            int y = 0;
            int z = 0;
            // Pane 0 is the Y-Z cut (X fixed), pane 1 the X-Z cut (Y fixed) and pane 2 the X-Y cut
            // (Z fixed).
            switch (cutIndicator)
            {
                case 0:
                    x = this.cutPositionX;
                    y = currentBounds.StartY + top;
                    // Columns of the Y-Z pane run from the last Z plane backwards and are divided
                    // by the Z stretch. For example, SizeZ 20, StartZ 0, ScaleZ 4 and left 10 give
                    // 10/4 + 0.5 = 3, so z = 19 - 3 = 16.
                    z = currentBounds.StartZ + currentBounds.SizeZ - 1 - (int)(left / this.ScaleZ + 0.5);
                    break;
                case 1:
                    x = currentBounds.StartX + left;
                    y = this.cutPositionY;
                    // Rows of the X-Z pane run forward in Z. With ScaleZ 4, top 10 rounds to 3, so
                    // z = StartZ + 3.
                    z = currentBounds.StartZ + (int)(top / this.ScaleZ + 0.5);
                    break;
                case 2:
                    x = currentBounds.StartX + left;
                    y = currentBounds.StartY + top;
                    z = this.cutPositionZ;
                    break;
                default:
                    return "--";
            }

            // Builds a 1×1×1 region; the channel start is set per selected channel below.
            SubsetBounds cbounds = new SubsetBounds(x, y, 1, 1);
            cbounds.StartZ = z;
            cbounds.SizeZ = 1;
            cbounds.SizeC = 1;

            PixelInfoGroup pixels = new PixelInfoGroup();
            // The index in the display setting is used directly as the C start, so display
            // channels and document channels must be in the same order.
            for (int channelIndex = 0; channelIndex < this.DisplaySetting.Channels.Count; channelIndex++)
            {
                ChannelSetting channel = this.DisplaySetting.Channels[channelIndex];
                if (channel.IsSelected)
                {
                    cbounds.StartC = channelIndex;
                    object pixel = null;

                    // Without a plugin the voxel is read from the document. With a plugin, it
                    // reads from an accessor limited to that voxel, so it can return what it
                    // renders.
                    if (this.Plugin == null)
                    {
                        pixel = imageDocument.CreateAccessor().ReadPixel(cbounds);
                    }
                    else
                    {
                        ImageAccessor accessor = imageDocument.CreateAccessor(cbounds);
                        pixel = this.Plugin.ReadPixel(accessor, cbounds.StartX, cbounds.StartY);
                    }

                    pixels.Add(new PixelInfo(pixel, channel));
                }
            }

            return pixels;
        }

        /// <summary>
        /// Updates the size of the Z dimension scaled with the current scale.
        /// </summary>
        public void UpdateSizeZScaled()
        {
            ImageDocument imageDocument = this.Data as ImageDocument;
            if (imageDocument == null)
            {
                return;
            }

            // Metadata SizeZ is only the fallback when no document bounds are known.
            int sizeZ = imageDocument.Metadata.Information.Image.SizeZ;
            if (this.ImageDocumentBounds != null)
            {
                sizeZ = this.ImageDocumentBounds.SizeZ;
            }

            // Rounded to the nearest pixel. For example, ScaleZ 2.5 and 30 planes give 75 + 0.5,
            // which truncates to 75.
            this.SizeZScaled = (int)(this.ScaleZ * sizeZ + 0.5);
        }
        #endregion

        #region Protected methods

        /// <summary>
        /// Performs the actual core of the RecalcVisualOverride method.
        /// </summary>
        protected override void RecalcVisualCore()
        {
            // Only re-renders cut documents flagged as ready; it never recomputes cuts.
            this.UpdateCutVisuals(false);
        }

        /// <summary>
        ///  Gets the size of the extent of the view.
        /// </summary>
        /// <returns>The size of the extent.</returns>
        protected override Size GetExtent()
        {
            // The layout is one Z-scaled band across the top and one down the side, around the X-Y
            // pane, so both directions get the same band. For example, 20 planes at ScaleZ 2 give
            // 40 + 6 + 2 = 48, and an X-Y bitmap of 512×256 makes the extent 560×304.
            if (this.ImageDocumentBounds != null)
            {
                double zSize = Math.Round(ImageDocumentBounds.SizeZ * this.ScaleZ);

                // gets the size of the gap between the ortho panes
                double width = zSize + MarginUnit + 2.0;
                double height = width;

                // Y has always the same size, except stack has only one plane (single focal plane or cut planes (in IsFlatImage then))
                if (cutBitmapZ != null && cutBitmapZ.PixelWidth > 1.0 && cutBitmapZ.PixelHeight > 1.0)
                {
                    width += cutBitmapZ.PixelWidth;
                    height += cutBitmapZ.PixelHeight;
                }
                else
                {
                    // Falls back to the document size while the X-Y bitmap is missing or only one
                    // pixel in either direction.
                    width += this.ImageDocumentBounds.SizeX;
                    height += this.ImageDocumentBounds.SizeY;
                }

                return new Size(width, height);
            }

            return new Size(0, 0);
        }

        /// <summary>
        /// Gets the auto zoom factor.
        /// </summary>
        /// <returns>The auto zoom factor.</returns>
        protected override double GetAutoZoomFactor()
        {
            // Picks the smaller of the two fits so the whole extent is visible. For example, a
            // viewport of 1000×600 and an extent of 560×304 give min(1.79, 1.97) = 1.79.
            Size extent = this.GetExtent();
            if (extent.Width != 0 && extent.Height != 0)
            {
                Rect viewportWindow = this.GetFullViewport();

                double xFactor = viewportWindow.Width / extent.Width;
                double yFactor = viewportWindow.Height / extent.Height;

                return Math.Min(xFactor, yFactor);
            }
                
            // An empty extent, before any bounds are known, keeps zoom at 1.
            return DefaultScale;
        }

        /// <summary>
        /// Gets a value indicating whether the specified dimension's value is the same in all views.
        /// </summary>
        /// <param name="dimension">The dimension to evaluate.</param>
        /// <returns>True if the specified dimension value is the same in all views.</returns>
        protected override bool GetIsVisualDimensionCore(ImageDimension dimension)
        {
            // Only channel and M apply to all panes alike; X, Y and Z each differ per pane.
            return (dimension == ImageDimension.C || dimension == ImageDimension.M);
        }

        /// <summary>
        /// Called when [image accessor bounds changed].
        /// </summary>
        protected override void OnImageAccessorBoundsChanged()
        {
            // Decides whether a bounds change needs a full rebuild or only the incremental check
            // that TryToStartOrthoUpdate(false) leads to.
            bool needUpdate = false;
            ImageAccessor renderAccessor = this.GetRenderImageAccessor();
            if (renderAccessor != null)
            {
                // The first notification takes a snapshot and forces a full rebuild.
                if (this.currentImageAccessorBounds == null)
                {
                    this.currentImageAccessorBounds = renderAccessor.Bounds.Clone();
                    needUpdate = true;
                }
                else
                {
                    foreach (ImageDimensionRange range in renderAccessor.Bounds)
                    {
                        ImageDimension dimension = range.Dimension;
                        // Moving the cross-hair changes only X, Y or Z starts, and channel changes
                        // only affect rendering. Those go through the incremental path, where
                        // UpdateOrthoCuts compares the cut positions.
                        if (dimension != ImageDimension.X && dimension != ImageDimension.Y && dimension != ImageDimension.Z && dimension != ImageDimension.C)
                        {
                            int start = this.currentImageAccessorBounds.GetStart(dimension);

                            // A new start in any other dimension, for example the next time point,
                            // makes the weakly cached projections stale. It also forces a full
                            // rebuild. The scan stops at the first difference.
                            if (start != range.Start)
                            {
                                this.currentImageAccessorBounds.SetStart(dimension, range.Start);
                                this.maxIntensityProjectionX.Target = null;
                                this.maxIntensityProjectionY.Target = null;
                                this.maxIntensityProjectionZ.Target = null;
                                needUpdate = true;
                                break;
                            }
                            else if (dimension == ImageDimension.S)
                            {
                                // For the S dimension a changed size is checked as well, when its
                                // start is unchanged.
                                int size = this.currentImageAccessorBounds.GetSize(dimension);
                                if (size != range.Size)
                                {
                                    this.currentImageAccessorBounds.SetSize(dimension, range.Size);
                                    needUpdate = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            // The base handler runs only for changes this view treats as substantial.
            if (needUpdate)
            {
                base.OnImageAccessorBoundsChanged();
            }

            // Always requests at least an incremental update, which rebuilds nothing if positions
            // and widths are unchanged.
            this.TryToStartOrthoUpdate(needUpdate);

            this.SetModified();
        }

        /// <summary>
        /// Called when [data changed].
        /// </summary>
        /// <param name="oldData"> The old data.</param>
        /// <param name="newData"> The new data.</param>
        protected override void OnDataChanged(object oldData, object newData)
        {
            base.OnDataChanged(oldData, newData);

            // When the data is cleared, only the base handler runs.
            if (newData == null)
            {
                return;
            }

            // A new document is recentred first, so the forced rebuild uses the centre position.
            this.OnBoundsChanged();
            this.TryToStartOrthoUpdate(true);
        }

        /// <summary>
        /// Called when [zoom changed].
        /// </summary>
        /// <param name="oldZoom">The old zoom.</param>
        protected override void OnZoomChanged(double oldZoom)
        {
            // Zoom only marks the view state as modified; the cuts are not rebuilt.
            this.SetModified();
        }

        /// <summary>
        /// Handles the OnMappingAspectChanged event.
        /// </summary>
        protected override void OnMappingAspectChanged()
        {
            // Display mapping changed, so all three bitmaps are re-rendered from the existing cut
            // documents with the new channel settings.
            this.UpdateCutVisuals(true);
        }

        /// <summary>
        /// Gets the histogram image accessor. 
        /// </summary>
        /// <param name="currentImageAccessor">The current image accessor.</param>
        /// <returns>The histogram image accessor.</returns>
        protected override ImageAccessor GetHistogramImageAccessor(ImageAccessor currentImageAccessor)
        {
            ImageAccessor histogramAccessor = null;
            ImageDocument imageDocument = this.Data as ImageDocument;

            if (imageDocument != null && currentImageAccessor != null)
            {
                // The histogram covers the whole current X-Y plane. X and Y are widened to the
                // document extent while the current Z plane is kept.
                SubsetBounds bounds = currentImageAccessor.Bounds.Clone();
                int startZ = bounds.StartZ;
                // This adjustment resets Z to the full stack, so the saved start Z is restored and
                // the size set to 1. It may also update the dimension views' ranges.
                bounds = this.AdjustRenderImageAccessorBounds(bounds);
                bounds.StartZ = startZ;
                bounds.SizeZ = 1;

                if (this.ViewerPlugin != null)
                {
                    histogramAccessor = (this.ViewerPlugin as CyriTix.View.ViewerPlugin).GetRenderImageAccessor(bounds);
                }

                if (histogramAccessor == null)
                {
                    // Falls back to the document when the viewer plugin gives no accessor.
                    histogramAccessor = imageDocument.CreateAccessor(bounds);
                }
            }

            return histogramAccessor;
        }

        /// <summary>
        /// Called when the document's data has been changed.
        /// </summary>
        /// <param name="bounds">The affected bounds.</param>
        /// <param name="hints">Hints describing the invalidated data.</param>
        protected override void OnDocumentDataChanged(SubsetBounds bounds, DataChangeHints hints)
        {
            base.OnDocumentDataChanged(bounds, hints);

            // Changes that arrive while disposed or inactive are dropped here. The base handler
            // has already run.
            if (this.IsDisposed || !this.IsActive)
            {
                return;
            }

            ImageDocument imageDocument = this.Data as ImageDocument;
            if (imageDocument != null)
            {
                bool need3DUpdate = false;
                // New or removed sub-blocks can change the extent, so the view is recentred before
                // the forced rebuild.
                if (hints.HasFlag(DataChangeHints.SubBlocks))
                {
                    this.OnBoundsChanged();
                    need3DUpdate = true;
                }

                if (hints.HasFlag(DataChangeHints.ContentOnly))
                {
                    need3DUpdate = true;
                }

                // Other hints lead to an incremental check only.
                this.TryToStartOrthoUpdate(need3DUpdate);
            }
        }

        /// <summary>
        /// Called when the image document bounds have been changed.
        /// </summary>
        protected override void OnImageDocumentBoundsChanged()
        {
            // While inactive, the change is only recorded and is replayed by
            // UpdateInvalidatedProperties on activation.
            if (!this.IsActive)
            {
                this.invalidatedProperties |= InvalidatedProperties.ImageAccessorBounds;
            }
            else
            {
                base.OnImageDocumentBoundsChanged();
            }
        }

        /// <summary>
        /// When implemented in a derived class, this method allows derived types to handle the activation of the context.
        /// </summary>
        protected override void OnActivated()
        {
            base.OnActivated();

            // Replays bounds or scaling changes that were missed while inactive.
            this.UpdateInvalidatedProperties();
        }

        /// <summary>
        /// Called when the plugin's scaling has been changed.
        /// </summary>        
        protected override void OnScalingChanged()
        {
            base.OnScalingChanged();

            // Scaling changes the Z stretch. While inactive this is deferred; otherwise the scaled
            // size is updated and all cuts are rebuilt.
            if (!this.IsActive)
            {
                this.invalidatedProperties |= InvalidatedProperties.Scaling;
                return;
            }

            this.UpdateSizeZScaled();
            this.TryToStartOrthoUpdate(true);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        protected override void OnDispose()
        {
            // Balances the subscription made in the constructor.
            this.ViewAspect.Dimensions.CollectionChanged -= this.OnDimensionsCollectionChanged;

            base.OnDispose();
        }

        /// <summary>
        /// Will be called if new bitmap parms are available.
        /// </summary>
        /// <returns>True if event has been handled.</returns>
        protected override bool OnPluginNewBitmapAvailable()
        {
            bool handled = base.OnPluginNewBitmapAvailable();

            // Once the plugin has a bitmap, the render accessor becomes available. The view is
            // then recentred and fully rebuilt from render data.
            if (handled)
            {
                this.UpdateSizeZScaled();
                this.SetCenterX();
                this.SetCenterY();
                this.SetCenterZ();
                this.TryToStartOrthoUpdate(true);
            }

            return handled;
        }
        #endregion

        #region Private static methods

        /// <summary>
        /// Runs on the worker thread. The job is registered with the job manager only when an
        /// application context exists, and the early 1% report makes the progress visible at once.
        /// </summary>
        private static ProgressJob InitializeAndStartProgressJob(BackgroundWorker worker)
        {
            // initialize and start JobmanagerJob
            ProgressJob job = ProgressJob.Create(worker);
            job.Name = Localizer.Instance.GetString("ImageOrthoView_OrthoCalculation", "Ortho Calculation");
            job.Message = Localizer.Instance.GetString("ImageOrthoView_Calculate", "Calculate...");
            job.Update();
            if (ApplicationContext.Current != null)
            {
                ApplicationJobManager.Instance.Add(job);
            }

            worker.ReportProgress(1);
            return job;
        }

        /// <summary>
        /// The order matters: DoWork reads bounds, document and force flag from indices 0, 1 and 2.
        /// </summary>
        private static object[] InitializeArgumentsForBackgroundWorker(SubsetBounds currentBounds, ImageDocument document, bool forceUpdate)
        {
            return new object[] { currentBounds, document, forceUpdate };
        }

        /// <summary>
        /// Each cut gets one third of the bar, in the order UpdateOrthoCuts builds them: X, then Y,
        /// then Z. Within a third, progress runs over all channel-by-plane steps.
        /// </summary>
        private static int CalculateProgress(ImageDimension dimension, int currentC, int sizeC, int currentZ, int sizeZ)
        {
            double progress = 0.01;

            int totalCSectionCount = sizeC * sizeZ;
            int currentCSectionCount = (currentC * sizeZ) + currentZ;

            // The very first step of each cut, and an empty stack, keep the 1% floor.
            if (currentCSectionCount > 0 && totalCSectionCount != 0)
            {
                double progressBase = 1.0 / 3.0;
                switch (dimension)
                {
                    case ImageDimension.X:
                        progress = progressBase * currentCSectionCount / totalCSectionCount;
                        break;
                    case ImageDimension.Y:
                        progress = progressBase * (1.0 + (double)currentCSectionCount / totalCSectionCount);
                        break;
                    case ImageDimension.Z:
                        progress = progressBase * (2.0 + (double)currentCSectionCount / totalCSectionCount);
                        break;
                }
            }

            // For example, the Y cut at channel 1 of 2 and plane 5 of 10 gives 15/20. Then 1/3 ×
            // 1.75 = 0.583, which becomes 58. The result is clamped to 1–99, so only DoWork's
            // final report reaches 100.
            return (int)(Math.Min(Math.Max(1.0, progress * 100.0), 99.0) + 0.5);
        }

        /// <summary>
        /// Composes one channel at one time point of a single-pane export. The cut is copied at
        /// cutStart inside a buffer the size of the new image.
        /// </summary>
        private static ImageSubBlock GetSubBlockForNewImage(int channelIndex, int timeIndex, SubsetBounds newImageBounds, Point cutStart, ImageDocument cutDocument, byte[] pixelsArray, ImageAccessor renderImageAccessor)
        {
            if (newImageBounds == null)
            {
                return null;
            }

            PixelType pType = cutDocument.PixelType;
            int byStri = newImageBounds.SizeX * PixelHelper.GetBytesPerPixel(pType);
            // Callers pass one buffer for all channels and time points. Areas outside the cut keep
            // the zeros from allocation, while the cut area is overwritten on every call.
            if (pixelsArray == null)
            {
                pixelsArray = new byte[byStri * newImageBounds.SizeY];
            }

            ImageSubBlock subBlock = new ImageSubBlock();

            FillPixelsArrayWithCutData(cutDocument, channelIndex, pixelsArray, byStri, (int)cutStart.X, (int)cutStart.Y, pType);

            // Each sub-block holds exactly one channel and one time index, so the export gets one
            // block per channel per time point.
            SubsetBounds newSubBlockBounds = newImageBounds.Clone();
            newSubBlockBounds.SizeC = 1;
            newSubBlockBounds.StartC = channelIndex;
            newSubBlockBounds.SizeT = 1;
            newSubBlockBounds.StartT = timeIndex;
            subBlock.Initialize(pType, newSubBlockBounds);
            subBlock.CopyPixelsFromArray(newSubBlockBounds, Int32Rect.Empty, pixelsArray, byStri, 0, pType, Int32Rect.Empty, Int32Rect.Empty);

            // The acquisition time comes from the accessor of the time point being exported.
            subBlock.Metadata.AcquisitionTime = renderImageAccessor.AcquisitionTime;
            return subBlock;
        }

        /// <summary>
        /// Copies one channel of a cut document into the rectangle at the given offset. The
        /// destination stride is the new image's line width, not the cut's.
        /// </summary>
        private static void FillPixelsArrayWithCutData(ImageDocument cutDocument, int channelIndex, byte[] pixelsArray, int pixelsArrayStride, int offsetX, int offsetY, PixelType pixelType)
        {
            if (pixelsArray == null)
            {
                return;
            }

            SubsetBounds cutXBounds = cutDocument.Bounds.Clone();
            cutXBounds.StartC = channelIndex;
            cutXBounds.SizeC = 1;

            // The destination rectangle has the cut's own size, so the offset plus the cut size
            // must fit inside the buffer.
            Int32Rect destinationRect = new Int32Rect(offsetX, offsetY, cutXBounds.SizeX, cutXBounds.SizeY);
            cutDocument.CreateAccessor().CopyPixelsToArray(cutXBounds, Int32Rect.Empty, pixelsArray, pixelsArrayStride, 0, pixelType, destinationRect, Int32Rect.Empty, null);
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Called on activation. Both kinds of deferred change lead to one forced rebuild.
        /// </summary>
        private void UpdateInvalidatedProperties()
        {
            if (this.invalidatedProperties == InvalidatedProperties.None)
            {
                return;
            }

            bool need3DUpdate = false;
            if (this.invalidatedProperties.HasFlag(InvalidatedProperties.ImageAccessorBounds))
            {
                this.OnBoundsChanged();
                need3DUpdate = true;
            }

            if (this.invalidatedProperties.HasFlag(InvalidatedProperties.Scaling))
            {
                this.UpdateSizeZScaled();
                need3DUpdate = true;
            }

            if (need3DUpdate)
            {
                this.TryToStartOrthoUpdate(true);
            }

            // Flags are cleared only after they have been replayed.
            this.invalidatedProperties = InvalidatedProperties.None;
        }

        /// <summary>
        /// Recentres the cross-hair and refreshes the derived state after the document extent
        /// changes. It starts no update itself; every caller follows it with
        /// TryToStartOrthoUpdate(true).
        /// </summary>
        private void OnBoundsChanged()
        {
            try
            {
                // Setting the current index within the view aspect may cause a change in the view scalings, which lead to an error for block cut dimensions
                this.lockRecalcVisual = true;
                this.SetCenterX();
                this.SetCenterY();
                this.SetCenterZ();

                // This method tells the aspect to update its ImageAccessorBounds with our current dimension and mapping settings
                this.UpdateImageAccessorBoundsBasedOnViewAspect();
            }
            finally
            {
                this.lockRecalcVisual = false;
            }

            // The snapshot is taken after recentring, so OnImageAccessorBoundsChanged compares
            // against the new position.
            ImageAccessor renderAccessor = this.GetRenderImageAccessor();
            if (renderAccessor != null)
            {
                this.currentImageAccessorBounds = renderAccessor.Bounds.Clone();
            }

            // Also refreshes the export modes, since whether the data is a time series may have
            // changed.
            this.UpdateSizeZScaled();
            this.UpdateImageCreationModeItems();
        }

        /// <summary>
        /// Returns null while the plugin has no bitmap for the current accessor. Callers treat that
        /// as "not ready" and skip building cuts.
        /// </summary>
        private ImageAccessor GetRenderImageAccessor()
        {
            // Preferably the Plugin's RenderAccessor because we display, what's in the Plugin's cache
            this.InitializePlugin();

            ImageAccessor renderAccessor = null;

            if (this.Plugin != null && this.CurrentImageAccessor != null)
            {
                BitmapSource render = this.Plugin.GetBitmapSource(this.CurrentImageAccessor, this.CurrentImageAccessor.Bounds, this.DisplaySetting, 1.0);
                if (render == null)
                {
                    return null;
                }

                renderAccessor = this.Plugin.GetRenderImageAccessor(this.CurrentImageAccessor.Bounds);
            }

            // Without a plugin, or without a plugin render accessor, the view's current accessor
            // is used.
            if (renderAccessor == null)
            {
                renderAccessor = this.CurrentImageAccessor;
            }

            return renderAccessor;
        }

        /// <summary>
        /// Same preference as GetRenderImageAccessor, but returns the document behind it, so cuts
        /// read the same data that is displayed.
        /// </summary>
        private ImageDocument GetRenderDocument()
        {
            ImageDocument renderDocument = this.Data as ImageDocument;
            if (this.Plugin != null && renderDocument != null)
            {
                ImageAccessor renderAccessor = this.Plugin.GetRenderImageAccessor(renderDocument.Bounds);
                if (renderAccessor != null)
                {
                    renderDocument = renderAccessor.Container as ImageDocument;
                }
            }

            return renderDocument;
        }

        /// <summary>
        /// Returns a copy whose X, Y and Z cover the whole document, while all other dimensions
        /// keep the caller's values. Cuts are therefore always built across the full plane.
        /// </summary>
        private SubsetBounds AdjustRenderImageAccessorBounds(SubsetBounds bounds)
        {
            SubsetBounds adjustedBounds = bounds.Clone();

            if (this.ImageDocumentBounds != null)
            {
                adjustedBounds.StartX = this.ImageDocumentBounds.StartX;
                adjustedBounds.SizeX = this.ImageDocumentBounds.SizeX;
                adjustedBounds.StartY = this.ImageDocumentBounds.StartY;
                adjustedBounds.SizeY = this.ImageDocumentBounds.SizeY;
                adjustedBounds.StartZ = this.ImageDocumentBounds.StartZ;
                adjustedBounds.SizeZ = this.ImageDocumentBounds.SizeZ;

                // For blocks or scenes, X and Y may be narrowed by
                // AdjustImageAccessorWidthAndHeight. The X, Y and Z dimension views get matching
                // ranges.
                if (this.ImageDocumentBounds.SizeB > 1 || this.ImageDocumentBounds.SizeS > 1)
                {
                    if (this.ImageDocumentBounds.SizeB > 1 || !this.GetIsVisualDimension(ImageDimension.S))
                    {
                        this.AdjustImageAccessorWidthAndHeight(adjustedBounds);
                    }

                    // Dimension views count from 1. For example, StartX 100 and SizeX 200 give
                    // Minimum 101 and Maximum 300.
                    int extraOffset = 1;

                    foreach (ImageDimensionView dim in this.Dimensions)
                    {
                        if (dim.Dimension == ImageDimension.X || dim.Dimension == ImageDimension.Y || dim.Dimension == ImageDimension.Z)
                        {
                            dim.Minimum = adjustedBounds.GetStart(dim.Dimension) + extraOffset;
                            dim.Maximum = dim.Minimum + adjustedBounds.GetSize(dim.Dimension) - 1;
                        }
                    }
                }
            }

            return adjustedBounds;
        }

        /// <summary>
        /// Starts a background run when the worker is idle and render data is ready. Otherwise a
        /// forced request is remembered in forceUpdate, while an incremental request is dropped,
        /// because RunWorkerCompleted compares positions and widths anyway.
        /// </summary>
        private void TryToStartOrthoUpdate(bool update)
        {
            if (this.lockRecalcVisual)
            {
                return;
            }

            ImageAccessor currentAccessor = this.GetRenderImageAccessor();
            SubsetBounds currentBounds = currentAccessor != null ? currentAccessor.Bounds : null;
            ImageDocument document = this.GetRenderDocument();

            if (currentBounds != null && document != null)
            {
                object[] argsForBackgroundWorker = InitializeArgumentsForBackgroundWorker(currentBounds, document, update);
                if (!this.backgroundWorker.IsBusy)
                {
                    // A new worker is created for every run, so handlers and cancellation state
                    // never carry over.
                    this.backgroundWorker = this.CreateNewBackgroundWorker();
                    this.backgroundWorker.RunWorkerAsync(argsForBackgroundWorker);
                    return;
                }
            }

            if (update)
            {
                this.forceUpdate = true;
            }
        }

        /// <summary>
        /// Progress reporting must be enabled because DoWork and the cut builders call
        /// ReportProgress, which BackgroundWorker rejects otherwise.
        /// </summary>
        private BackgroundWorker CreateNewBackgroundWorker()
        {
            BackgroundWorker bgWorker = new BackgroundWorker();
            bgWorker.DoWork += new DoWorkEventHandler(this.BackgroundWorker_DoWork);
            bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.BackgroundWorker_RunWorkerCompleted);
            bgWorker.WorkerReportsProgress = true;

            return bgWorker;
        }

        /// <summary>
        /// Runs on a thread-pool thread. The progress job is created before the arguments are
        /// checked, so RunWorkerCompleted always has a job to remove.
        /// </summary>
        private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker bgWorker = sender as BackgroundWorker;
            if (bgWorker == null)
            {
                return;
            }

            this.progressJob = InitializeAndStartProgressJob(bgWorker);

            object[] args = e.Argument as object[];
            if (args == null || args.Length < 3)
            {
                return;
            }

            SubsetBounds currentBounds = args[0] as SubsetBounds;
            ImageDocument document = args[1] as ImageDocument;
            bool needForceUpdate = (bool)args[2];
            // Only documents and flags are produced here. Bitmaps are created later in
            // RunWorkerCompleted.
            this.UpdateOrthoCuts(needForceUpdate, currentBounds, document, bgWorker);

            bgWorker.ReportProgress(100);
        }

        private void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the thread that started the worker. The ready flags set during the run
            // decide which bitmaps are rebuilt.
            this.UpdateCutVisuals();

            if (this.progressJob != null && ApplicationContext.Current != null)
            {
                ApplicationJobManager.Instance.Remove(this.progressJob);
            }

            BackgroundWorker bgWorker = sender as BackgroundWorker;
            // Another run is considered only when this worker has really finished.
            if (bgWorker == null || bgWorker.IsBusy)
            {
                return;
            }

            ImageDocument document = this.GetRenderDocument();
            ImageAccessor renderAccessor = this.GetRenderImageAccessor();
            SubsetBounds currentBounds = (renderAccessor != null) ? renderAccessor.Bounds : null;
            if (currentBounds != null && document != null)
            {
                // Compares the state that existed when the cuts were built with the live state, so
                // moves or width changes made during the run are not lost.
                if (this.forceUpdate
                    || this.isMaximumIntensityProjection != this.isCurrentMIP
                    || this.cutPositionX != currentBounds.StartX
                    || this.cutPositionY != currentBounds.StartY
                    || this.cutPositionZ != currentBounds.StartZ
                    || this.currentCutWidthX != this.cutWidthX
                    || this.currentCutWidthY != this.cutWidthY
                    || this.currentCutWidthZ != this.cutWidthZ)
                {
                    object[] argsForBackgroundWorker = InitializeArgumentsForBackgroundWorker(currentBounds, document, this.forceUpdate);
                    if (!bgWorker.IsBusy)
                    {
                        this.backgroundWorker = this.CreateNewBackgroundWorker();
                        this.backgroundWorker.RunWorkerAsync(argsForBackgroundWorker);
                        // forceUpdate is cleared only once the next run has actually started.
                        this.forceUpdate = false;
                    }
                }
            }
        }

        /// <summary>
        /// The Z pane is rendered first because its size drives auto-zoom. forceUpdate re-renders
        /// all three, even when no new cut was built.
        /// </summary>
        private void UpdateCutVisuals(bool forceUpdate = false)
        {
            if (this.cutZDocument != null)
            {
                if (this.bitmapZReadyToRender || forceUpdate)
                {
                    // Defaults of 1 mean the first real bitmap counts as a size change and
                    // triggers a fit.
                    double oldWidth = this.cutBitmapZ != null ? this.cutBitmapZ.PixelWidth : 1.0;
                    double oldHeight = this.cutBitmapZ != null ? this.cutBitmapZ.PixelHeight : 1.0;

                    BitmapSource cutBmpZ = this.cutZDocument.CreateAccessor().GetBitmapSource(this.DisplaySetting, 1.0);
                    this.CutBitmapZ = cutBmpZ;

                    // With auto-zoom on, a change of X-Y size, for example from 512×512 to 256×256
                    // after switching scene, refits the view.
                    if (this.IsAutoZoom)
                    {
                        if (oldWidth != cutBmpZ.PixelWidth || oldHeight != cutBmpZ.PixelHeight)
                        {
                            this.FitToView();
                        }
                    }

                    this.bitmapZReadyToRender = false;
                }
            }

            if (this.cutYDocument != null)
            {
                if (this.bitmapYReadyToRender || forceUpdate)
                {
                    this.CutBitmapY = this.cutYDocument.CreateAccessor().GetBitmapSource(this.DisplaySetting, 1.0);
                    this.bitmapYReadyToRender = false;
                }
            }

            if (this.cutXDocument != null)
            {
                if (this.bitmapXReadyToRender || forceUpdate)
                {
                    this.CutBitmapX = this.cutXDocument.CreateAccessor().GetBitmapSource(this.DisplaySetting, 1.0);
                    this.bitmapXReadyToRender = false;
                }
            }
        }

        /// <summary>
        /// Decides which cuts need rebuilding and builds them. It normally runs on the worker
        /// thread; time-lapse export also calls it on the calling thread with a null worker.
        /// </summary>
        private void UpdateOrthoCuts(bool update, SubsetBounds currentBounds, ImageDocument document, BackgroundWorker worker)
        {
            if (this.ImageDocumentBounds == null || currentBounds == null || document == null)
            {
                return;
            }

            // A forced update rebuilds all three cuts regardless of what changed.
            bool updateXCut = update;
            bool updateYCut = update;
            bool updateZCut = update;

            SubsetBounds cutPosBounds = currentBounds.Clone();

            // In projection mode positions and widths do not matter. Entering the mode rebuilds
            // everything, and staying in it rebuilds nothing unless forced.
            if (this.isMaximumIntensityProjection)
            {
                if (!this.isCurrentMIP)
                {
                    updateXCut = true;
                    updateYCut = true;
                    updateZCut = true;
                }
            }
            else
            {
                // Leaving projection mode rebuilds all three cuts at the current positions.
                bool cutModeChanged = false;

                if (this.isCurrentMIP)
                {
                    this.isCurrentMIP = false;
                    cutModeChanged = true;
                }

                // Only cuts whose position moved are rebuilt. For example, moving Z from 10 to 11
                // rebuilds only the X-Y cut.
                if (this.cutPositionX != cutPosBounds.StartX || cutModeChanged)
                {
                    this.cutPositionX = cutPosBounds.StartX;
                    updateXCut = true;
                }

                if (this.cutPositionY != cutPosBounds.StartY || cutModeChanged)
                {
                    this.cutPositionY = cutPosBounds.StartY;
                    updateYCut = true;
                }

                if (this.cutPositionZ != cutPosBounds.StartZ || cutModeChanged)
                {
                    this.cutPositionZ = cutPosBounds.StartZ;
                    updateZCut = true;
                }

                // Width changes are applied here, so currentCutWidth values always describe the
                // last built cuts.
                if (this.currentCutWidthX != this.cutWidthX)
                {
                    this.currentCutWidthX = this.cutWidthX;
                    updateXCut = true;
                }

                if (this.currentCutWidthY != this.cutWidthY)
                {
                    this.currentCutWidthY = this.cutWidthY;
                    updateYCut = true;
                }

                if (this.currentCutWidthZ != this.cutWidthZ)
                {
                    this.currentCutWidthZ = this.cutWidthZ;
                    updateZCut = true;
                }
            }

            // Positions were taken from the unadjusted bounds, and the stored cut bounds are the
            // full-extent version.
            cutPosBounds = this.AdjustRenderImageAccessorBounds(cutPosBounds);
            this.cutBitmapBounds = cutPosBounds;

            if (updateXCut && !this.backgroundWorker.CancellationPending)
            {
                this.CreateXOrthoCut(document, cutPosBounds.Clone(), worker);
                this.bitmapXReadyToRender = true;
            }

            if (updateYCut && !this.backgroundWorker.CancellationPending)
            {
                this.CreateYOrthoCut(document, cutPosBounds.Clone(), worker);
                this.bitmapYReadyToRender = true;
            }

            // A stack with a single plane rebuilds the X-Y cut on every run.
            if (updateZCut || cutPosBounds.SizeZ == 1.0)
            {
                if (!this.backgroundWorker.CancellationPending)
                {
                    this.CreateZOrthoCut(document, cutPosBounds.Clone(), worker);
                    this.bitmapZReadyToRender = true;
                }
            }

            // On cancellation no bitmaps are refreshed, and isCurrentMIP stays false, so the next
            // projection run rebuilds all cuts.
            if (this.backgroundWorker.CancellationPending)
            {
                this.bitmapXReadyToRender = false;
                this.bitmapYReadyToRender = false;
                this.bitmapZReadyToRender = false;
                return;
            }

            // Projection mode is recorded as current only after every cut finished.
            if (this.isMaximumIntensityProjection)
            {
                this.isCurrentMIP = true;
            }
        }

        /// <summary>
        /// Builds the X-Y cut from a Z slab centred on the cut position, one sub-block per channel.
        /// On cancellation it returns before assigning, so the previous cutZDocument stays in
        /// place.
        /// </summary>
        private void CreateZOrthoCut(ImageDocument document, SubsetBounds bounds, BackgroundWorker worker)
        {
            if (document == null || bounds == null)
            {
                return;
            }

            int origSizeX = bounds.SizeX;
            int origSizeY = bounds.SizeY;
            int origSizeZ = bounds.SizeZ;

            // Centring uses integer halving. For example, position 10 and width 5 give a slab
            // starting at 8, and width 4 also starts at 8.
            int currentCutStartZ = this.cutPositionZ - (this.currentCutWidthZ / 2);
            int currentCutWidth = this.currentCutWidthZ;

            // The low end is clipped to the document start and shrinks the width. For example,
            // position 1 and width 5 with StartZ 0 give start 0 and width 4.
            if (currentCutStartZ < this.ImageDocumentBounds.StartZ)
            {
                currentCutWidth += currentCutStartZ - this.ImageDocumentBounds.StartZ;
                currentCutStartZ = this.ImageDocumentBounds.StartZ;
            }

            bool calculateMaximumIntensityProjection = false;

            // A cached projection is reused directly. Otherwise the whole Z range is projected and
            // the result cached below.
            if (this.isMaximumIntensityProjection)
            {
                if (this.MaxIntensityProjectionZ != null)
                {
                    this.cutZDocument = this.MaxIntensityProjectionZ;
                    return;
                }

                calculateMaximumIntensityProjection = true;

                currentCutStartZ = 0;
                currentCutWidth = origSizeZ;
            }

            bounds.StartZ = currentCutStartZ;
            bounds.SizeZ = currentCutWidth;

            ImageAccessor imageAccessor = document.CreateAccessor(bounds);
            PixelType pType = imageAccessor.PixelType;
            int byPx = PixelHelper.GetBytesPerPixel(pType);
            int byStri = byPx * origSizeX;
            // A zero stride means an empty plane or an unknown pixel type; nothing is built in
            // that case.
            if (byStri == 0)
            {
                return;
            }

            int pixelsArraySize = byStri * origSizeY;

            byte[] zSectionArray = new byte[pixelsArraySize];
            // The second buffer is allocated only when the slab has more than one plane.
            byte[] zSectionArrayTmp = new byte[0];

            Stopwatch watch = Stopwatch.StartNew();

            // Reads one plane of one channel at a time; StartZ and StartC are advanced in the
            // loops below.
            SubsetBounds singleZSectionBounds = bounds.Clone();
            singleZSectionBounds.StartC = this.ImageDocumentBounds.StartC;
            singleZSectionBounds.SizeC = 1;
            singleZSectionBounds.SizeZ = 1;

            ImageDocument cut = new ImageDocument();

            for (int channelIndex = 0; channelIndex < this.ImageDocumentBounds.SizeC; channelIndex++)
            {
                singleZSectionBounds.StartZ = currentCutStartZ;

                // Cleared per channel so values from the previous channel cannot leak into the
                // maximum.
                for (int index = 0; index < pixelsArraySize; index++)
                {
                    zSectionArray[index] = 0;
                }

                imageAccessor.CopyPixelsToArray(singleZSectionBounds, Int32Rect.Empty, zSectionArray, byStri, 0, pType, Int32Rect.Empty, Int32Rect.Empty);

                // Each further plane is merged into zSectionArray by GetMaximumPixelsForZCut.
                for (int zSectionNumber = 1; zSectionNumber < currentCutWidth; zSectionNumber++)
                {
                    if (zSectionArrayTmp.Length < 1)
                    {
                        zSectionArrayTmp = new byte[pixelsArraySize];
                    }

                    singleZSectionBounds.StartZ++;
                    imageAccessor.CopyPixelsToArray(singleZSectionBounds, Int32Rect.Empty, zSectionArrayTmp, byStri, 0, pType, Int32Rect.Empty, Int32Rect.Empty);

                    this.GetMaximumPixelsForZCut(ref zSectionArray, zSectionArrayTmp, pType);

                    if (worker != null)
                    {
                        // Progress is measured against the full stack depth even when the slab is
                        // narrower.
                        worker.ReportProgress(CalculateProgress(ImageDimension.Z, channelIndex, this.ImageDocumentBounds.SizeC, zSectionNumber, origSizeZ));
                    }

                    // Cancellation is checked against the field, which holds the worker that is
                    // running.
                    if (this.backgroundWorker.CancellationPending)
                    {
                        return;
                    }
                }

                ImageSubBlock cutSubBlock = new ImageSubBlock();
                // The cut keeps the source's X and Y start, so its bounds line up with the
                // document plane.
                SubsetBounds newCutBounds = new SubsetBounds(bounds.StartX, bounds.StartY, bounds.SizeX, bounds.SizeY);
                newCutBounds.SizeC = 1;
                newCutBounds.StartC = channelIndex;
                cutSubBlock.Initialize(pType, newCutBounds);
                cutSubBlock.CopyPixelsFromArray(newCutBounds, Int32Rect.Empty, zSectionArray, byStri, 0, pType, Int32Rect.Empty, Int32Rect.Empty);
                cut.SubBlocks.Add(cutSubBlock);

                singleZSectionBounds.StartC++;
            }

            cut.RecalculateBounds();
            // Only projection results are cached, and only weakly.
            if (calculateMaximumIntensityProjection)
            {
                this.maxIntensityProjectionZ.Target = cut;
            }

            this.cutZDocument = cut;
            watch.Stop();
            Zenlelio.Micro.Diagnostics.TimingLog.Instance.SetAt("ZCut", "MIP", watch.Elapsed.TotalMilliseconds);
        }

        /// <summary>
        /// Builds the X-Z cut. For every Z plane, the rows of the Y slab are copied out and
        /// collapsed into one row of the result with GetMaximumPixelsForYCut. The result has X
        /// across and Z down.
        /// </summary>
        private void CreateYOrthoCut(ImageDocument document, SubsetBounds bounds, BackgroundWorker worker)
        {
            if (document == null || bounds == null)
            {
                return;
            }

            int origSizeX = bounds.SizeX;
            int origSizeY = bounds.SizeY;
            int origSizeZ = bounds.SizeZ;

            // Same centring and low-end clipping as the Z cut. For example, position 50 and width
            // 3 give rows 49 to 51.
            int currentCutStartY = this.cutPositionY - (this.currentCutWidthY / 2);
            int currentCutWidth = this.currentCutWidthY;

            if (currentCutStartY < this.ImageDocumentBounds.StartY)
            {
                currentCutWidth += currentCutStartY - this.ImageDocumentBounds.StartY;
                currentCutStartY = this.ImageDocumentBounds.StartY;
            }

            bool calculateMaximumIntensityProjection = false;

            // A cached projection is reused directly; otherwise all Y rows are projected.
            if (this.isMaximumIntensityProjection)
            {
                if (this.MaxIntensityProjectionY != null)
                {
                    this.cutYDocument = this.MaxIntensityProjectionY;
                    return;
                }

                calculateMaximumIntensityProjection = true;

                currentCutStartY = 0;
                currentCutWidth = origSizeY;
            }

            bounds.StartY = currentCutStartY;
            bounds.SizeY = currentCutWidth;

            ImageAccessor imageAccessor = document.CreateAccessor(bounds);
            PixelType pType = imageAccessor.PixelType;
            int byPx = PixelHelper.GetBytesPerPixel(pType);
            int byStriZCut = origSizeX * byPx;
            if (byStriZCut == 0)
            {
                return;
            }

            int byStriYCut = byStriZCut;
            // Holds one Z plane's slab, X wide and slab-width rows high, and is overwritten for
            // every plane.
            byte[] yPixelsArray = new byte[byStriYCut * currentCutWidth];
            byte[] singleZSectionArray;

            int pixelsByteLength = byStriZCut * origSizeZ;

            Stopwatch watch = Stopwatch.StartNew();

            SubsetBounds singleZSectionBounds = bounds.Clone();
            singleZSectionBounds.StartC = this.ImageDocumentBounds.StartC;
            singleZSectionBounds.SizeC = 1;
            singleZSectionBounds.SizeZ = 1;

            ImageDocument cut = new ImageDocument();
            for (int channelIndex = 0; channelIndex < this.ImageDocumentBounds.SizeC; channelIndex++)
            {
                // A fresh buffer per channel starts all-zero, so planes without sub-blocks stay
                // zero in the result.
                singleZSectionArray = new byte[pixelsByteLength];

                for (int zSectionNumber = 0; zSectionNumber < origSizeZ; zSectionNumber++)
                {
                    // Z is walked over the whole document extent; the slab is only across Y.
                    singleZSectionBounds.StartZ = zSectionNumber + this.ImageDocumentBounds.StartZ;

                    ImageSubBlockCollection subBlocks = imageAccessor.GetSubBlocks(singleZSectionBounds);

                    // Planes with no sub-blocks, for example a sparse acquisition, are skipped.
                    if (subBlocks.Count > 0)
                    {
                        imageAccessor.CopyPixelsToArray(singleZSectionBounds, Int32Rect.Empty, yPixelsArray, byStriYCut, 0, pType, new Int32Rect(0, 0, origSizeX, currentCutWidth), Int32Rect.Empty);

                        Stopwatch funcWatch = Stopwatch.StartNew();
                        // The plane number tells the merge which row of the result to fill.
                        this.GetMaximumPixelsForYCut(ref singleZSectionArray, yPixelsArray, pType, zSectionNumber, origSizeZ, currentCutWidth);
                        funcWatch.Stop();
                        Zenlelio.Micro.Diagnostics.TimingLog.Instance.SetAt("MaxXCut", "Ortho", funcWatch.Elapsed.TotalMilliseconds);
                    }

                    if (worker != null)
                    {
                        worker.ReportProgress(CalculateProgress(ImageDimension.Y, channelIndex, this.ImageDocumentBounds.SizeC, zSectionNumber, origSizeZ));
                    }

                    if (this.backgroundWorker.CancellationPending)
                    {
                        return;
                    }
                }

                ImageSubBlock cutSubBlock = new ImageSubBlock();
                // Uses the adjusted StartZ, which is the document's Z start, and the full stack
                // depth as height.
                SubsetBounds newCutBounds = new SubsetBounds(bounds.StartX, bounds.StartZ, bounds.SizeX, origSizeZ);
                newCutBounds.SizeC = 1;
                newCutBounds.StartC = channelIndex;
                cutSubBlock.Initialize(pType, newCutBounds);
                cutSubBlock.CopyPixelsFromArray(newCutBounds, Int32Rect.Empty, singleZSectionArray, byStriZCut, 0, pType, Int32Rect.Empty, Int32Rect.Empty);
                cut.SubBlocks.Add(cutSubBlock);

                singleZSectionBounds.StartC++;
            }

            // Bounds are recalculated from the added sub-blocks before the document is used.
            cut.RecalculateBounds();
            if (calculateMaximumIntensityProjection)
            {
                this.maxIntensityProjectionY.Target = cut;
            }

            this.cutYDocument = cut;
            watch.Stop();
            Zenlelio.Micro.Diagnostics.TimingLog.Instance.SetAt("YCut", "MIP", watch.Elapsed.TotalMilliseconds);
        }

        /// <summary>
        /// Builds the Y-Z cut. For every Z plane, the columns of the X slab are collapsed into one
        /// column of a Y-by-Z result with GetMaximumPixelsForXCut. ReadPixel and the overlays treat
        /// the columns as running from the last Z plane on the left to the first on the right.
        /// </summary>
        private void CreateXOrthoCut(ImageDocument document, SubsetBounds bounds, BackgroundWorker worker)
        {
            if (document == null || bounds == null)
            {
                return;
            }

            int origSizeX = bounds.SizeX;
            int origSizeY = bounds.SizeY;
            int origSizeZ = bounds.SizeZ;

            // Same centring and low-end clipping as the other cuts, applied to X.
            int currentCutStartX = this.cutPositionX - (this.currentCutWidthX / 2);
            int currentCutWidth = this.currentCutWidthX;

            if (currentCutStartX < this.ImageDocumentBounds.StartX)
            {
                currentCutWidth += currentCutStartX - this.ImageDocumentBounds.StartX;
                currentCutStartX = this.ImageDocumentBounds.StartX;
            }

            bool calculateMaximumIntensityProjection = false;

            if (this.isMaximumIntensityProjection)
            {
                if (this.MaxIntensityProjectionX != null)
                {
                    this.cutXDocument = this.MaxIntensityProjectionX;
                    return;
                }

                calculateMaximumIntensityProjection = true;

                currentCutStartX = 0;
                currentCutWidth = origSizeX;
            }

            bounds.StartX = currentCutStartX;
            bounds.SizeX = currentCutWidth;

            ImageAccessor imageAccessor = document.CreateAccessor(bounds);
            PixelType pType = imageAccessor.PixelType;
            int byPx = PixelHelper.GetBytesPerPixel(pType);
            // The result stride is the stack depth, because Z runs across the result rows.
            int byStriXCut = origSizeZ * byPx;
            if (byStriXCut == 0)
            {
                return;
            }

            // The slab buffer is cut-width columns wide and Y rows high.
            int byStriYCut = currentCutWidth * byPx;
            byte[] xPixelsArray = new byte[byStriYCut * origSizeY];
            byte[] singleZSectionArray;

            int pixelsByteLength = byStriXCut * origSizeY;

            Stopwatch watch = Stopwatch.StartNew();

            SubsetBounds singleZSectionBounds = bounds.Clone();
            singleZSectionBounds.StartC = this.ImageDocumentBounds.StartC;
            singleZSectionBounds.SizeC = 1;
            singleZSectionBounds.SizeZ = 1;

            ImageDocument cut = new ImageDocument();
            for (int channelIndex = 0; channelIndex < this.ImageDocumentBounds.SizeC; channelIndex++)
            {
                // Fresh per channel, so skipped planes leave zero columns.
                singleZSectionArray = new byte[pixelsByteLength];

                for (int zSectionNumber = 0; zSectionNumber < origSizeZ; zSectionNumber++)
                {
                    singleZSectionBounds.StartZ = zSectionNumber + this.ImageDocumentBounds.StartZ;

                    ImageSubBlockCollection subBlocks = imageAccessor.GetSubBlocks(singleZSectionBounds);

                    if (subBlocks.Count > 0)
                    {
                        imageAccessor.CopyPixelsToArray(singleZSectionBounds, Int32Rect.Empty, xPixelsArray, byStriYCut, 0, pType, new Int32Rect(0, 0, currentCutWidth, origSizeY), Int32Rect.Empty);

                        Stopwatch funcWatch = Stopwatch.StartNew();
                        this.GetMaximumPixelsForXCut(ref singleZSectionArray, xPixelsArray, pType, zSectionNumber, origSizeZ, currentCutWidth);
                        funcWatch.Stop();
                        Zenlelio.Micro.Diagnostics.TimingLog.Instance.SetAt("MaxYCut", "Ortho", funcWatch.Elapsed.TotalMilliseconds);
                    }

                    if (worker != null)
                    {
                        worker.ReportProgress(CalculateProgress(ImageDimension.X, channelIndex, this.ImageDocumentBounds.SizeC, zSectionNumber, origSizeZ));
                    }

                    if (this.backgroundWorker.CancellationPending)
                    {
                        return;
                    }
                }

                ImageSubBlock cutSubBlock = new ImageSubBlock();
                // The result is Z wide and Y high, with Z taking the X position in the bounds.
                SubsetBounds newCutBounds = new SubsetBounds(bounds.StartZ, bounds.StartY, origSizeZ, bounds.SizeY);
                newCutBounds.SizeC = 1;
                newCutBounds.StartC = channelIndex;
                cutSubBlock.Initialize(pType, newCutBounds);
                cutSubBlock.CopyPixelsFromArray(newCutBounds, Int32Rect.Empty, singleZSectionArray, byStriXCut, 0, pType, Int32Rect.Empty, Int32Rect.Empty);
                cut.SubBlocks.Add(cutSubBlock);

                singleZSectionBounds.StartC++;
            }

            cut.RecalculateBounds();
            // Only projection results are cached, and only weakly.
            if (calculateMaximumIntensityProjection)
            {
                this.maxIntensityProjectionX.Target = cut;
            }

            this.cutXDocument = cut;
            watch.Stop();
            Zenlelio.Micro.Diagnostics.TimingLog.Instance.SetAt("XCut", "MIP", watch.Elapsed.TotalMilliseconds);
        }

        /// <summary>
        /// The point is the voxel at the current accessor start, which is the cross-hair position.
        /// </summary>
        private void SetFirstMeasurePoint()
        {
            Vector3D startPoint = new Vector3D();
            startPoint.X = this.ImageAccessorBounds.StartX;
            startPoint.Y = this.ImageAccessorBounds.StartY;
            startPoint.Z = this.ImageAccessorBounds.StartZ;

            this.FirstMeasurePoint = startPoint;
        }

        /// <summary>
        /// Same source as the start point, taken when SetEnd is called.
        /// </summary>
        private void SetSecondMeasurePoint()
        {
            Vector3D endPoint = new Vector3D();
            endPoint.X = this.ImageAccessorBounds.StartX;
            endPoint.Y = this.ImageAccessorBounds.StartY;
            endPoint.Z = this.ImageAccessorBounds.StartZ;

            this.SecondMeasurePoint = endPoint;
        }

        /// <summary>
        /// Computes the Euclidean distance between the two points. Each axis difference is
        /// multiplied by its metadata scale when all three scalings are distances.
        /// </summary>
        private void Update3dDistance()
        {
            // With a point missing, the previous distance stays displayed.
            if (!this.isFirstPointValid || !this.isSecondPointValid)
            {
                return;
            }

            Vector3D distance3D = this.secondMeasurePoint - this.firstMeasurePoint;
            // Identical points give an explicit zero distance.
            if (distance3D.X == 0 && distance3D.Y == 0 && distance3D.Z == 0)
            {
                this.Distance3DUnitItem = new DistanceUnitItem(0.0, false);
                return;
            }

            bool isReciprocal = false;
            // Scaling is applied only when there are exactly three items.
            if (this.Scaling != null && this.Scaling.Items != null && this.Scaling.Items.Count == 3)
            {
                this.isDistanceScaled = true;
                string[] keys = { "X", "Y", "Z" };
                double[] scaledItems = { distance3D.X, distance3D.Y, distance3D.Z };

                // check distance type
                for (int i = 0; i < keys.Length; i++)
                {
                    // Any non-distance scaling item, for example a time unit, keeps the
                    // differences in voxels and makes DistanceString show pixels.
                    DistanceUnitItem item = this.Scaling[keys[i]] as DistanceUnitItem;
                    if (item == null)
                    {
                        this.isDistanceScaled = false;
                    }
                }

                if (this.isDistanceScaled)
                {
                    for (int i = 0; i < keys.Length; i++)
                    {
                        DistanceUnitItem item = this.Scaling[keys[i]] as DistanceUnitItem;
                        scaledItems[i] *= item.Value;
                        if (item.IsReciprocal)
                        {
                            // A single reciprocal axis marks the whole result as reciprocal.
                            isReciprocal = true;
                        }
                    }
                }

                distance3D.X = scaledItems[0];
                distance3D.Y = scaledItems[1];
                distance3D.Z = scaledItems[2];
            }

            // For example, differences of (3, 4, 2) with X and Y at 0.1 and Z at 0.5 become (0.3,
            // 0.4, 1.0), giving √1.25 ≈ 1.118.
            double distanceXY = (distance3D.X * distance3D.X) + (distance3D.Y * distance3D.Y);
            double distance = Math.Sqrt(distanceXY + (distance3D.Z * distance3D.Z));

            this.Distance3DUnitItem = new DistanceUnitItem(distance, isReciprocal);
        }

        /// <summary>
        /// Rebuilds the export choices from the current bounds.
        /// </summary>
        private void UpdateImageCreationModeItems()
        {
            // A time series offers the combined time-lapse and one time-lapse per pane.
            if (this.ImageDocumentBounds != null && this.ImageDocumentBounds.IsTimeLapse)
            {
                this.imageCreationModeItems = new MetadataListItemCollection(
                "CurrentView", Localizer.Instance.GetString("ImageOrthoView_CurrentView", "Current View"),
                "TimeLapse", Localizer.Instance.GetString("ImageOrthoView_TimeSeries", "Time Series"),
                "ZTimeLapse", Localizer.Instance.GetString("ImageOrthoView_ZTimeSeries", "X-Y Time Series"),
                "YTimeLapse", Localizer.Instance.GetString("ImageOrthoView_YTimeSeries", "X-Z Time Series"),
                "XTimeLapse", Localizer.Instance.GetString("ImageOrthoView_XTimeSeries", "Y-Z Time Series"));
            }
            else
            {
                // Without time, the pane keys stay the same but are labelled as single planes, and
                // the combined time-lapse is dropped.
                this.imageCreationModeItems = new MetadataListItemCollection(
                "CurrentView", Localizer.Instance.GetString("ImageOrthoView_CurrentView", "Current View"),
                "ZTimeLapse", Localizer.Instance.GetString("ImageOrthoView_ZCut", "X-Y Plane"),
                "YTimeLapse", Localizer.Instance.GetString("ImageOrthoView_YCut", "X-Z Plane"),
                "XTimeLapse", Localizer.Instance.GetString("ImageOrthoView_XCut", "Y-Z Plane"));
            }

            // The selected mode is not reset, so a stored "TimeLapse" key can stay selected.
            this.OnPropertyChanged("ImageCreationModeItems");
        }

        /// <summary>
        /// Re-announces all three dimension views because any change in the collection may add or
        /// remove one.
        /// </summary>
        private void OnDimensionsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.OnPropertyChanged("DimensionViewX");
            this.OnPropertyChanged("DimensionViewY");
            this.OnPropertyChanged("DimensionViewZ");
        }

        /// <summary>
        /// Builds a new image document from the cuts in the chosen mode and adds it to the document
        /// area. A wait cursor is shown throughout and cleared in the finally block.
        /// </summary>
        private void CreateNewImage(string creationMode)
        {
            Mouse.OverrideCursor = Cursors.Wait;

            // cache the cuts to restore it when doing work is finished
            ImageDocument cacheImageXDoc = this.cutXDocument;
            ImageDocument cacheImageYDoc = this.cutYDocument;
            ImageDocument cacheImageZDoc = this.cutZDocument;
            bool restoreCuts = true;
            // Time-lapse modes move the view's T index and overwrite the cut documents, so both
            // are saved to be restored afterwards.
            int currentTIndex = this.ViewAspect.GetCurrentIndex(ImageDimension.T);

            // Margin is the border around the layout; PaneDistance is the gap between panes.
            const int Margin = 3;
            const int PaneDistance = 5;
            try
            {
                ImageDocument renderDocument = this.GetRenderDocument();

                // Early returns still pass through the finally block, which restores the cuts and
                // the cursor.
                if (renderDocument == null || this.ImageDocumentBounds == null || this.cutXDocument == null || this.cutYDocument == null || this.cutZDocument == null)
                {
                    return;
                }

                // The whole layout uses the X-Y cut's pixel type.
                PixelType pType = this.cutZDocument.PixelType;

                ImageDocument document = null;
                GraphicElementCollection graphicElements = new GraphicElementCollection();

                ImageAccessor currentAccessor = this.GetRenderImageAccessor();
                if (currentAccessor == null)
                {
                    return;
                }

                switch (creationMode)
                {
                    case "CurrentView":
                        {
                            // Side cuts are stretched along Z by their own ratio, so the export
                            // matches the displayed aspect. The X-Y cut is never resampled.
                            ImageDocument cutXDocumentToAdd = this.ResampleCutDocumentIfNecessary(this.cutXDocument, ImageDimension.X, this.ScaleZForXCut);
                            ImageDocument cutYDocumentToAdd = this.ResampleCutDocumentIfNecessary(this.cutYDocument, ImageDimension.Y, this.ScaleZForYCut);
                            OrthoImageExtents extents = new OrthoImageExtents(cutXDocumentToAdd.Bounds, cutYDocumentToAdd.Bounds, this.cutZDocument.Bounds, Margin, PaneDistance);
                            document = this.CreateDocument(currentAccessor, pType, extents, cutXDocumentToAdd, cutYDocumentToAdd, this.cutZDocument);
                            graphicElements = this.GetGraphicElementsForCreatedImage(extents.CutXStart, extents.CutYStart, extents.CutZStart);
                            // This mode leaves T unchanged, so the finally block only restores the
                            // documents and does no re-render.
                            restoreCuts = false;
                            break;
                        }

                    case "TimeLapse":
                        {
                            ImageDocument cutXDocumentToAdd = this.ResampleCutDocumentIfNecessary(this.cutXDocument, ImageDimension.X, this.ScaleZForXCut);
                            ImageDocument cutYDocumentToAdd = this.ResampleCutDocumentIfNecessary(this.cutYDocument, ImageDimension.Y, this.ScaleZForYCut);
                            OrthoImageExtents extents = new OrthoImageExtents(cutXDocumentToAdd.Bounds, cutYDocumentToAdd.Bounds, this.cutZDocument.Bounds, Margin, PaneDistance);
                            // Steps through every time point and recomputes the three cuts for
                            // each.
                            document = this.CreateTimeLapseDocument(currentAccessor, pType, extents, cutXDocumentToAdd, cutYDocumentToAdd, this.cutZDocument);
                            graphicElements = this.GetGraphicElementsForCreatedImage(extents.CutXStart, extents.CutYStart, extents.CutZStart);

                            break;
                        }

                    case "XTimeLapse":
                        {
                            ImageDocument cutDocumentToAdd = this.ResampleCutDocumentIfNecessary(this.cutXDocument, ImageDimension.X, this.ScaleZForXCut);
                            // Exports only the Y-Z pane over time, surrounded by the margin.
                            document = this.CreateTimeLapseDocument(ImageDimension.X, cutDocumentToAdd, Margin, currentAccessor);
                            graphicElements = this.GetGraphicElementsForCreatedImageX(new Point(Margin, Margin));
                            break;
                        }

                    case "YTimeLapse":
                        {
                            ImageDocument cutDocumentToAdd = this.ResampleCutDocumentIfNecessary(this.cutYDocument, ImageDimension.Y, this.ScaleZForYCut);
                            document = this.CreateTimeLapseDocument(ImageDimension.Y, cutDocumentToAdd, Margin, currentAccessor);
                            graphicElements = this.GetGraphicElementsForCreatedImageY(new Point(Margin, Margin));
                            break;
                        }

                    case "ZTimeLapse":
                        {
                            // The X-Y pane needs no resampling.
                            document = this.CreateTimeLapseDocument(ImageDimension.Z, this.cutZDocument, Margin, currentAccessor);
                            graphicElements = this.GetGraphicElementsForCreatedImageZ(new Point(Margin, Margin));
                            break;
                        }
                }

                // Stays null for a key that matches no case.
                if (document != null)
                {
                    const bool CreateCopy = false;
                    // Metadata is cloned from the render document and then adapted for a new
                    // derived image.
                    document.SetMetadata(renderDocument.Metadata.Clone(CreateCopy));
                    document.Metadata.Information.Application.Name = ApplicationInfo.Instance.Product;
                    document.Metadata.Information.Application.Version = ApplicationInfo.Instance.Version.ToString();
                    // The subtype is emptied, so a "PSF" source does not produce a "PSF" export.
                    document.Metadata.Information.Document.SubType = string.Empty;
                    // Source graphic layers are dropped, and only the generated overlays are added
                    // to the Defined layer.
                    document.Metadata.Layers.Clear();

                    if (graphicElements != null)
                    {
                        foreach (GraphicElement graphicElement in graphicElements)
                        {
                            document.Metadata.Layers.EnsureLayer(GraphicLayerUsage.Defined).Elements.Add(graphicElement);
                        }
                    }

                    // Recalculated after all sub-blocks are in place.
                    document.RecalculateBounds();
                    // Marked modified, so the new document counts as unsaved.
                    document.IsModified = true;
                }

                DocumentContainerArea.Instance.Add(document);
            }
            finally
            {
                Mouse.OverrideCursor = null;

                // The documents are restored in every mode, including after an exception.
                this.cutXDocument = cacheImageXDoc;
                this.cutYDocument = cacheImageYDoc;
                this.cutZDocument = cacheImageZDoc;
                if (restoreCuts)
                {
                    // T is restored under the lock so no worker starts. The saved cuts are then
                    // re-rendered directly.
                    this.lockRecalcVisual = true;
                    this.ViewAspect.SetCurrentIndex(ImageDimension.T, currentTIndex);
                    this.lockRecalcVisual = false;
                    this.UpdateCutVisuals(true);
                }
            }
        }

        /// <summary>
        /// Composes the three panes once, at time index 0, with one sub-block per display channel.
        /// </summary>
        private ImageDocument CreateDocument(ImageAccessor currentImageAccessor, PixelType pixelType, OrthoImageExtents extents, ImageDocument cutXDocument, ImageDocument cutYDocument, ImageDocument cutZDocument)
        {
            ImageDocument document = new ImageDocument();

            SubsetBounds bounds = new SubsetBounds(0, 0, extents.Width, extents.Height);
            int byteLineWidth = extents.Width * PixelHelper.GetBytesPerPixel(pixelType);
            int pixelsArraySize = byteLineWidth * extents.Height;

            const int InitialTValue = 0;
            // One buffer is shared by all channels. Each channel overwrites the three pane areas,
            // while margins and gaps stay zero.
            byte[] pixelsArray = new byte[pixelsArraySize];

            foreach (ChannelSetting channel in this.DisplaySetting.Channels)
            {
                int channelIndex = this.DisplaySetting.Channels.IndexOf(channel);
                ImageSubBlock subBlock = this.GetSubBlockForNewImage(channelIndex, InitialTValue, bounds, extents, pixelsArray, currentImageAccessor, cutXDocument, cutYDocument, cutZDocument);
                document.SubBlocks.Add(subBlock);
            }

            return document;
        }

        /// <summary>
        /// Composes the three panes for the current time point first, then for every other time
        /// point. The other time points are processed by moving the view's T index and rebuilding
        /// all cuts on this thread.
        /// </summary>
        private ImageDocument CreateTimeLapseDocument(ImageAccessor currentImageAccessor, PixelType pixelType, OrthoImageExtents extents, ImageDocument cutXDocument, ImageDocument cutYDocument, ImageDocument cutZDocument)
        {
            ImageDocument document = new ImageDocument();

            SubsetBounds bounds = new SubsetBounds(0, 0, extents.Width, extents.Height);
            SubsetBounds currentBounds = currentImageAccessor.Bounds;
            int byteLineWidth = extents.Width * PixelHelper.GetBytesPerPixel(pixelType);
            int pixelsArraySize = byteLineWidth * extents.Height;

            byte[] pixelsArray = new byte[pixelsArraySize];

            // The first blocks carry the current T. Later ones follow in loop order, so for
            // example current 2 of 0–4 gives the order 2, 0, 1, 3, 4.
            int initialTValue = currentBounds.StartT;

            foreach (ChannelSetting channel in this.DisplaySetting.Channels)
            {
                int channelIndex = this.DisplaySetting.Channels.IndexOf(channel);
                ImageSubBlock subBlock = this.GetSubBlockForNewImage(channelIndex, initialTValue, bounds, extents, pixelsArray, currentImageAccessor, cutXDocument, cutYDocument, cutZDocument);
                document.SubBlocks.Add(subBlock);
            }

            // Cuts for other time points are read from the render document that was current when
            // the loop began.
            ImageDocument data = this.GetRenderDocument();
            // Runs from the document's T start while the index is below SizeT; the current time
            // point is skipped because it is already composed.
            for (int timeIndex = this.ImageDocumentBounds.StartT; timeIndex < this.ImageDocumentBounds.SizeT; timeIndex++)
            {
                if (timeIndex != initialTValue)
                {
                    // The lock keeps the index change from starting a background run that would
                    // overwrite the cut documents.
                    this.lockRecalcVisual = true;
                    this.ViewAspect.SetCurrentIndex(ImageDimension.T, timeIndex);
                    this.lockRecalcVisual = false;
                    currentImageAccessor = this.GetRenderImageAccessor();
                    // Stops early when the plugin has no render data for that time point, leaving
                    // a shorter series.
                    if (currentImageAccessor == null)
                    {
                        break;
                    }

                    currentBounds = currentImageAccessor.Bounds;

                    // A forced, synchronous rebuild with no worker, so all three cuts match this
                    // time point.
                    this.UpdateOrthoCuts(true, currentBounds, data, null);

                    // The layout keeps the extents computed from the first time point.
                    cutXDocument = this.ResampleCutDocumentIfNecessary(this.cutXDocument, ImageDimension.X, this.ScaleZForXCut);
                    cutYDocument = this.ResampleCutDocumentIfNecessary(this.cutYDocument, ImageDimension.Y, this.ScaleZForYCut);
                    cutZDocument = this.cutZDocument;

                    foreach (ChannelSetting channel in this.DisplaySetting.Channels)
                    {
                        int channelIndex = this.DisplaySetting.Channels.IndexOf(channel);
                        ImageSubBlock subBlock = this.GetSubBlockForNewImage(channelIndex, timeIndex, bounds, extents, pixelsArray, currentImageAccessor, cutXDocument, cutYDocument, cutZDocument);
                        document.SubBlocks.Add(subBlock);
                    }
                }
            }

            return document;
        }

        /// <summary>
        /// Exports one pane over time. It keeps the stored cut position and width, so every time
        /// point shows the same plane.
        /// </summary>
        private ImageDocument CreateTimeLapseDocument(ImageDimension paneDimension, ImageDocument cutDocument, int margin, ImageAccessor currentImageAccessor)
        {
            ImageDocument document = new ImageDocument();

            Point pixelStart = new Point(margin, margin);

            // The image is the cut with a margin on every side. For example, a 40×256 cut with
            // margin 3 gives 46×262.
            int width = margin + cutDocument.Bounds.SizeX + margin;
            int height = margin + cutDocument.Bounds.SizeY + margin;
            SubsetBounds bounds = new SubsetBounds(0, 0, width, height);

            PixelType pixelType = cutDocument.PixelType;
            int byteLineWidth = width * PixelHelper.GetBytesPerPixel(pixelType);
            int pixelsArraySize = byteLineWidth * height;

            byte[] pixelsArray = new byte[pixelsArraySize];

            // A copy is used so the T changes below do not touch the accessor's own bounds.
            SubsetBounds currentBounds = currentImageAccessor.Bounds.Clone();
            int initialTValue = currentBounds.StartT;

            foreach (ChannelSetting channel in this.DisplaySetting.Channels)
            {
                int channelIndex = this.DisplaySetting.Channels.IndexOf(channel);
                ImageSubBlock subBlock = GetSubBlockForNewImage(channelIndex, initialTValue, bounds, pixelStart, cutDocument, pixelsArray, currentImageAccessor);
                document.SubBlocks.Add(subBlock);
            }

            // X, Y and Z are widened to the last cut bounds so the cut builders see the full plane
            // extent.
            SubsetBounds realBounds = this.cutBitmapBounds != null ? this.cutBitmapBounds : this.ImageDocumentBounds;
            currentBounds.StartX = realBounds.StartX;
            currentBounds.SizeX = realBounds.SizeX;
            currentBounds.StartY = realBounds.StartY;
            currentBounds.SizeY = realBounds.SizeY;
            currentBounds.StartZ = realBounds.StartZ;
            currentBounds.SizeZ = realBounds.SizeZ;
            ImageDocument renderDocument = this.GetRenderDocument();
            for (int timeIndex = this.ImageDocumentBounds.StartT; timeIndex < this.ImageDocumentBounds.SizeT; timeIndex++)
            {
                if (timeIndex != initialTValue)
                {
                    // Only the requested cut is rebuilt, read from the bounds at this time index.
                    currentBounds.StartT = timeIndex;
                    switch (paneDimension)
                    {
                        case ImageDimension.X:
                            {
                                this.CreateXOrthoCut(renderDocument, currentBounds, null);
                                cutDocument = this.ResampleCutDocumentIfNecessary(this.cutXDocument, paneDimension, this.ScaleZForXCut);
                                break;
                            }

                        case ImageDimension.Y:
                            {
                                this.CreateYOrthoCut(renderDocument, currentBounds, null);
                                cutDocument = this.ResampleCutDocumentIfNecessary(this.cutYDocument, paneDimension, this.ScaleZForYCut);
                                break;
                            }

                        case ImageDimension.Z:
                            {
                                // The X-Y pane needs no resampling.
                                this.CreateZOrthoCut(renderDocument, currentBounds, null);
                                cutDocument = this.cutZDocument;
                                break;
                            }
                    }

                    // The view's index is moved after the cut is built so the accessor below
                    // supplies this time point's acquisition time. The lock keeps a worker from
                    // starting.
                    this.lockRecalcVisual = true;
                    this.ViewAspect.SetCurrentIndex(ImageDimension.T, timeIndex);
                    this.lockRecalcVisual = false;
                    currentImageAccessor = this.GetRenderImageAccessor();
                    if (currentImageAccessor == null)
                    {
                        break;
                    }

                    foreach (ChannelSetting channel in this.DisplaySetting.Channels)
                    {
                        int channelIndex = this.DisplaySetting.Channels.IndexOf(channel);
                        // The buffer is reused; only the cut area is overwritten, and the margin
                        // stays zero.
                        ImageSubBlock subBlock = GetSubBlockForNewImage(channelIndex, timeIndex, bounds, pixelStart, cutDocument, pixelsArray, currentImageAccessor);
                        document.SubBlocks.Add(subBlock);
                    }
                }
            }

            return document;
        }

        /// <summary>
        /// Composes one channel at one time point of the three-pane layout, placing each cut at its
        /// start from OrthoImageExtents.
        /// </summary>
        private ImageSubBlock GetSubBlockForNewImage(int channelIndex, int timeIndex, SubsetBounds newImageBounds, OrthoImageExtents extents, byte[] pixelsArray, ImageAccessor renderImageAccessor, ImageDocument cutXDocument, ImageDocument cutYDocument, ImageDocument cutZDocument)
        {
            if (newImageBounds == null)
            {
                return null;
            }

            // Takes the pixel type from the current X-Y cut field, not from the passed documents.
            PixelType pType = this.cutZDocument.PixelType;
            int byStri = newImageBounds.SizeX * PixelHelper.GetBytesPerPixel(pType);
            if (pixelsArray == null)
            {
                pixelsArray = new byte[byStri * newImageBounds.SizeY];
            }

            ImageSubBlock subBlock = new ImageSubBlock();

            // All three panes go into the same buffer; the positions from OrthoImageExtents keep
            // them from overlapping.
            FillPixelsArrayWithCutData(cutXDocument, channelIndex, pixelsArray, byStri, (int)extents.CutXStart.X, (int)extents.CutXStart.Y, pType);
            FillPixelsArrayWithCutData(cutYDocument, channelIndex, pixelsArray, byStri, (int)extents.CutYStart.X, (int)extents.CutYStart.Y, pType);
            FillPixelsArrayWithCutData(cutZDocument, channelIndex, pixelsArray, byStri, (int)extents.CutZStart.X, (int)extents.CutZStart.Y, pType);

            SubsetBounds newSubBlockBounds = newImageBounds.Clone();
            newSubBlockBounds.SizeC = 1;
            newSubBlockBounds.StartC = channelIndex;
            newSubBlockBounds.SizeT = 1;
            newSubBlockBounds.StartT = timeIndex;
            subBlock.Initialize(pType, newSubBlockBounds);
            subBlock.CopyPixelsFromArray(newSubBlockBounds, Int32Rect.Empty, pixelsArray, byStri, 0, pType, Int32Rect.Empty, Int32Rect.Empty);

            subBlock.Metadata.AcquisitionTime = renderImageAccessor.AcquisitionTime;
            return subBlock;
        }

        /// <summary>
        /// Stretches a side cut along its Z axis by the given ratio. When the ratio is close to 1,
        /// the input document itself is returned.
        /// </summary>
        private ImageDocument ResampleCutDocumentIfNecessary(ImageDocument imageDocument, ImageDimension resamplingDimension, double scale)
        {
            if (DoubleUtility.AreClose(scale, DefaultScale))
            {
                return imageDocument;
            }

            // Interpolation follows the view's setting, so the export matches the display
            // smoothing.
            ImageDocument resampledDocument = new ImageDocument();
            Resample resample = new Resample
            {
                IsJobmanagerVisible = false,
                Input = imageDocument,
                Output = resampledDocument,
                Interpolation = this.IsInterpolationEnabled ? Interpolation.Linear : Interpolation.NearestNeighbour,
                Dimension3rd = ThirdProcessingDimension.CurrentPage,
                ForceSizes = true,
                ScaleX = 1.0,
                ScaleY = 1.0
            };

            // scale up the cut plane by the factor cutVoxelLength/pixelSize
            switch (resamplingDimension)
            {
                // Z runs down the X-Z cut, so it is stretched vertically.
                case ImageDimension.Y:
                    {
                        resample.ScaleY = scale;
                        break;
                    }

                // Z runs across the Y-Z cut, so it is stretched horizontally. For example, 20
                // columns at scale 2.5 become about 50.
                case ImageDimension.X:
                default:
                    {
                        resample.ScaleX = scale;
                        break;
                    }
            }

            // Execute runs before the output is returned; the input document is left as it was.
            resample.Execute();
            return resampledDocument;
        }

        /// <summary>
        /// Concatenates the overlays of all three panes, each placed at its pane origin in the
        /// composed image.
        /// </summary>
        private GraphicElementCollection GetGraphicElementsForCreatedImage(Point cutXStart, Point cutYStart, Point cutZStart)
        {
            GraphicElementCollection elements = new GraphicElementCollection();

            GraphicElementCollection xCutGraphicElementColl = this.GetGraphicElementsForCreatedImageX(cutXStart);
            foreach (GraphicElement element in xCutGraphicElementColl)
            {
                elements.Add(element);
            }

            GraphicElementCollection yCutGraphicElementColl = this.GetGraphicElementsForCreatedImageY(cutYStart);
            foreach (GraphicElement element in yCutGraphicElementColl)
            {
                elements.Add(element);
            }

            GraphicElementCollection zCutGraphicElementColl = this.GetGraphicElementsForCreatedImageZ(cutZStart);
            foreach (GraphicElement element in zCutGraphicElementColl)
            {
                elements.Add(element);
            }

            return elements;
        }

        /// <summary>
        /// Creates the overlay for the Y-Z pane: a red outline plus, outside projection mode, the
        /// measurement line and the Z and Y cut bands.
        /// </summary>
        private GraphicElementCollection GetGraphicElementsForCreatedImageX(Point cutXStart)
        {
            GraphicElementCollection xElements = new GraphicElementCollection();

            // Uses the same bounds the cuts were built from, so indices line up with the pane.
            SubsetBounds realBounds = this.cutBitmapBounds != null ? this.cutBitmapBounds : this.ImageDocumentBounds;

            RectangleGraphics xCutRect = new RectangleGraphics();
            xCutRect.Stroke = Brushes.Red;
            xCutRect.Width = this.SizeZScaled;
            xCutRect.Height = realBounds.SizeY;
            xCutRect.Left = cutXStart.X;
            xCutRect.Top = cutXStart.Y;
            xElements.Add(xCutRect);

            // Projection panes have no single cut position, so they get only the outline.
            if (!this.isMaximumIntensityProjection)
            {
                if (this.isDistanceMeasureMode && this.isFirstPointValid && this.isSecondPointValid)
                {
                    // Points are rounded and made relative to the cut bounds.
                    int firstPointY = (int)(this.firstMeasurePoint.Y + 0.5) - realBounds.StartY;
                    int firstPointZ = (int)(this.firstMeasurePoint.Z + 0.5) - realBounds.StartZ;
                    int secondPointY = (int)(this.secondMeasurePoint.Y + 0.5) - realBounds.StartY;
                    int secondPointZ = (int)(this.secondMeasurePoint.Z + 0.5) - realBounds.StartZ;

                    LineGraphics line3D = new LineGraphics();
                    line3D.Stroke = Brushes.Gold;
                    // Z is mirrored and stretched horizontally, as in ReadPixel. For example,
                    // SizeZ 20, ScaleZ 2 and z 4 give (19 - 4) × 2 = 30 pixels from the left.
                    line3D.X1 = cutXStart.X + ((realBounds.SizeZ - 1 - firstPointZ) * this.ScaleZ);
                    line3D.Y1 = cutXStart.Y + firstPointY;
                    line3D.X2 = cutXStart.X + ((realBounds.SizeZ - 1 - secondPointZ) * this.ScaleZ);
                    line3D.Y2 = cutXStart.Y + secondPointY;
                    xElements.Add(line3D);
                }

                // Cut indices are relative to the cut bounds, like the measurement points.
                int indexY = this.cutPositionY - realBounds.StartY;
                int indexZ = this.cutPositionZ - realBounds.StartZ;
                OrthoCutLineGraphics zRect = new OrthoCutLineGraphics();
                // Mirrored like the line. For example, SizeZScaled 40, index 4 and scale 2 give 40
                // - 1 - 8 = 31.
                zRect.StartX = cutXStart.X + this.SizeZScaled - 1.0 - (int)(indexZ * this.ScaleZ + 0.5);
                zRect.StartY = cutXStart.Y;
                // The band width is stretched like the pane. For example, width 3 at scale 2.5
                // rounds to 8.
                zRect.CutLineWidth = (int)(this.cutWidthZ * this.ScaleZ + 0.5);
                zRect.Length = realBounds.SizeY;
                zRect.Orientation = Orientation.Vertical;
                zRect.CutLineOpacity = this.cutLinesOpacity;
                zRect.Stroke = Brushes.Blue;
                xElements.Add(zRect);

                // The Y band is not stretched because Y runs down this pane unscaled.
                OrthoCutLineGraphics yRect = new OrthoCutLineGraphics();
                yRect.StartX = cutXStart.X;
                yRect.StartY = cutXStart.Y + indexY;
                yRect.CutLineWidth = this.cutWidthY;
                yRect.Length = this.SizeZScaled;
                yRect.Orientation = Orientation.Horizontal;
                yRect.CutLineOpacity = this.cutLinesOpacity;
                yRect.Stroke = Brushes.Green;
                xElements.Add(yRect);
            }

            return xElements;
        }

        /// <summary>
        /// Creates the overlay for the X-Z pane: a green outline plus, outside projection mode, the
        /// measurement line and the X and Z cut bands.
        /// </summary>
        private GraphicElementCollection GetGraphicElementsForCreatedImageY(Point cutYStart)
        {
            GraphicElementCollection yElements = new GraphicElementCollection();

            SubsetBounds realBounds = this.cutBitmapBounds != null ? this.cutBitmapBounds : this.ImageDocumentBounds;

            RectangleGraphics yCutRect = new RectangleGraphics();
            yCutRect.Stroke = Brushes.Green;
            yCutRect.Width = realBounds.SizeX;
            yCutRect.Height = this.SizeZScaled;
            yCutRect.Left = cutYStart.X;
            yCutRect.Top = cutYStart.Y;
            yElements.Add(yCutRect);

            if (!this.isMaximumIntensityProjection)
            {
                if (this.isDistanceMeasureMode && this.isFirstPointValid && this.isSecondPointValid)
                {
                    int firstPointX = (int)(this.firstMeasurePoint.X + 0.5) - realBounds.StartX;
                    int firstPointZ = (int)(this.firstMeasurePoint.Z + 0.5) - realBounds.StartZ;
                    int secondPointX = (int)(this.secondMeasurePoint.X + 0.5) - realBounds.StartX;
                    int secondPointZ = (int)(this.secondMeasurePoint.Z + 0.5) - realBounds.StartZ;

                    LineGraphics line3D = new LineGraphics();
                    line3D.Stroke = Brushes.Gold;
                    line3D.X1 = cutYStart.X + firstPointX;
                    // Z runs down this pane unmirrored, so z 4 at ScaleZ 2 is 8 pixels below the
                    // top.
                    line3D.Y1 = cutYStart.Y + (firstPointZ * this.ScaleZ);
                    line3D.X2 = cutYStart.X + secondPointX;
                    line3D.Y2 = cutYStart.Y + (secondPointZ * this.ScaleZ);
                    yElements.Add(line3D);
                }

                int indexX = this.cutPositionX - realBounds.StartX;
                int indexZ = this.cutPositionZ - realBounds.StartZ;
                OrthoCutLineGraphics zRect = new OrthoCutLineGraphics();
                // The X band is unscaled because X runs across this pane.
                zRect.StartX = cutYStart.X + indexX;
                zRect.StartY = cutYStart.Y;
                zRect.CutLineWidth = this.cutWidthX;
                zRect.Length = this.SizeZScaled;
                zRect.Orientation = Orientation.Vertical;
                zRect.CutLineOpacity = this.cutLinesOpacity;
                zRect.Stroke = Brushes.Red;
                yElements.Add(zRect);

                OrthoCutLineGraphics yRect = new OrthoCutLineGraphics();
                yRect.StartX = cutYStart.X;
                // The Z band position and width are stretched and rounded like the pane.
                yRect.StartY = cutYStart.Y + (int)(indexZ * this.ScaleZ + 0.5);
                yRect.CutLineWidth = (int)(this.cutWidthZ * this.ScaleZ + 0.5);
                yRect.Length = realBounds.SizeX;
                yRect.Orientation = Orientation.Horizontal;
                yRect.CutLineOpacity = this.cutLinesOpacity;
                yRect.Stroke = Brushes.Blue;
                yElements.Add(yRect);
            }

            return yElements;
        }

        /// <summary>
        /// Creates the overlay for the X-Y pane. No axis is stretched, so all positions are plain
        /// offsets from the pane origin.
        /// </summary>
        private GraphicElementCollection GetGraphicElementsForCreatedImageZ(Point cutZStart)
        {
            GraphicElementCollection zElements = new GraphicElementCollection();

            SubsetBounds realBounds = this.cutBitmapBounds != null ? this.cutBitmapBounds : this.ImageDocumentBounds;

            // Blue marks the X-Y pane, matching the blue Z bands on the side panes; X is red and Y
            // is green throughout.
            RectangleGraphics zCutRect = new RectangleGraphics();
            zCutRect.Stroke = Brushes.Blue;
            zCutRect.Width = realBounds.SizeX;
            zCutRect.Height = realBounds.SizeY;
            zCutRect.Left = cutZStart.X;
            zCutRect.Top = cutZStart.Y;
            zElements.Add(zCutRect);

            if (!this.isMaximumIntensityProjection)
            {
                // The measurement line shows only the X and Y components here.
                if (this.isDistanceMeasureMode && this.isFirstPointValid && this.isSecondPointValid)
                {
                    int firstPointX = (int)(this.firstMeasurePoint.X + 0.5) - realBounds.StartX;
                    int firstPointY = (int)(this.firstMeasurePoint.Y + 0.5) - realBounds.StartY;
                    int secondPointX = (int)(this.secondMeasurePoint.X + 0.5) - realBounds.StartX;
                    int secondPointY = (int)(this.secondMeasurePoint.Y + 0.5) - realBounds.StartY;

                    LineGraphics line3D = new LineGraphics();
                    line3D.Stroke = Brushes.Gold;
                    line3D.X1 = cutZStart.X + firstPointX;
                    line3D.Y1 = cutZStart.Y + firstPointY;
                    line3D.X2 = cutZStart.X + secondPointX;
                    line3D.Y2 = cutZStart.Y + secondPointY;
                    zElements.Add(line3D);
                }

                int indexX = this.cutPositionX - realBounds.StartX;
                int indexY = this.cutPositionY - realBounds.StartY;
                // A vertical red band at the X cut, spanning the pane height.
                OrthoCutLineGraphics xRect = new OrthoCutLineGraphics();
                xRect.StartX = cutZStart.X + indexX;
                xRect.StartY = cutZStart.Y;
                xRect.CutLineWidth = this.cutWidthX;
                xRect.Length = realBounds.SizeY;
                xRect.Orientation = Orientation.Vertical;
                xRect.CutLineOpacity = this.cutLinesOpacity;
                xRect.Stroke = Brushes.Red;
                zElements.Add(xRect);

                // A horizontal green band at the Y cut, spanning the pane width.
                OrthoCutLineGraphics yRect = new OrthoCutLineGraphics();
                yRect.StartX = cutZStart.X;
                yRect.StartY = cutZStart.Y + indexY;
                yRect.CutLineWidth = this.cutWidthY;
                yRect.Length = realBounds.SizeX;
                yRect.Orientation = Orientation.Horizontal;
                yRect.CutLineOpacity = this.cutLinesOpacity;
                yRect.Stroke = Brushes.Green;
                zElements.Add(yRect);
            }

            return zElements;
        }
        #endregion

        /// <summary>
        /// Class OrthoImageExtents to hold the image extends lenghts.
        /// </summary>
        private class OrthoImageExtents
        {
            /// <summary>
            /// Lays out the exported panes: the X-Z cut at the top left, the X-Y cut below it, and
            /// the Y-Z cut to its right, level with the X-Y rows. The top-right corner stays empty.
            /// </summary>
            internal OrthoImageExtents(SubsetBounds cutXBounds, SubsetBounds cutYBounds, SubsetBounds cutZBounds, int margin, int paneDistance)
            {
                // For example, margin 3, gap 5, an X-Y cut of 512×256 and an X-Z cut 40 high put
                // the Y-Z pane at (520, 48).
                this.CutXStart = new Point(margin + cutZBounds.SizeX + paneDistance, margin + cutYBounds.SizeY + paneDistance);
                // The X-Z pane sits at the top-left margin.
                this.CutYStart = new Point(margin, margin);
                // The X-Y pane starts below the X-Z pane and the gap; with the numbers above that
                // is (3, 48).
                this.CutZStart = new Point(margin, margin + cutYBounds.SizeY + paneDistance);
                // Total width is margin + X-Y width + gap + Y-Z width + margin. With a 40-wide Y-Z
                // cut that gives 3 + 512 + 5 + 40 + 3 = 563.
                this.Width = margin + cutZBounds.SizeX + paneDistance + cutXBounds.SizeX + margin;
                // Total height is margin + X-Y height + gap + X-Z height + margin. With the
                // numbers above that gives 3 + 256 + 5 + 40 + 3 = 307.
                this.Height = margin + cutZBounds.SizeY + paneDistance + cutYBounds.SizeY + margin;
            }

            internal Point CutXStart
            {
                get;
                set;
            }

            internal Point CutYStart
            {
                get;
                set;
            }

            internal Point CutZStart
            {
                get;
                set;
            }

            internal int Width
            {
                get;
                set;
            }

            internal int Height
            {
                get;
                set;
            }
        }
    }
}
