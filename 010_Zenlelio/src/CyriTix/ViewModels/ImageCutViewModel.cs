/*
 * Shows an oblique planar cut through a 3D image stack. The cut is set by two angles (pitch and
 * yaw) and an X/Y/Z position. Each property change snapshots the settings and hands them to a
 * BackgroundWorker. The worker maps every pixel of a square cut plane to a voxel coordinate. On
 * completion, the handler copies those voxels from per-slice byte buffers into a new multi-channel
 * ImageDocument, which CutBitmapSource renders. The slice buffers are filled eagerly around the
 * centre slice and lazily otherwise. If settings change while a run is busy, the latest snapshot
 * is kept and started once the current run completes.
 */
#region Using Directives

using System;
using Zenlelio.Micro;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;

using Zenlelio.Micro.Application;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using CyriTix.View;
using Zenlelio.Micro.Reflection;

#endregion Using Directives

namespace CyriTix.ViewModels
{
    #region Class ImageCutViewModel

    /// <summary>
    /// The view model for the image cut view.
    /// </summary>
    [DataContextEntry(nameof(ImageCutViewModel))]
    public class ImageCutViewModel : ImageViewModel
    {
        #region Private fields

        /// <summary>
        /// Angles in degrees. Pitch is limited to -90..90 and yaw to -180..180; these limits are
        /// fixed and only exposed to bound controls.
        /// </summary>
        private int pitch;
        private int yaw;
        private int minPitch = -90;
        private int maxPitch = 90;
        private int minYaw = -180;
        private int maxYaw = 180;
        /// <summary>
        /// Cut position along X as a zero-based voxel index within the current accessor's bounds;
        /// the Y and Z triples below follow the same pattern. centerX is the midpoint restored by
        /// ResetParameters and used as the rotation centre in the vector helpers.
        /// </summary>
        private int positionX;
        private int minPositionX;
        private int maxPositionX;
        private int centerX;
        private int positionY;
        private int minPositionY;
        private int maxPositionY;
        private int centerY;
        private int positionZ;
        private int minPositionZ;
        private int maxPositionZ;
        private int centerZ;
        /// <summary>
        /// Last computed cut, either the centre slice or a background result; null until one
        /// exists, in which case CutBitmapSource returns null.
        /// </summary>
        private ImageDocument cutDocument;
        /// <summary>
        /// Raw slice bytes indexed as [z][channel][byte], with z relative to the accessor's StartZ
        /// and row-major pixels of bytePerPixel bytes each. Null z entries are loaded on demand by
        /// the completion handler.
        /// </summary>
        private byte[][][] pixelData;
        /// <summary>
        /// Replaced by a freshly wired worker before every run, so the instance created here is
        /// only read for IsBusy.
        /// </summary>
        private BackgroundWorker backgroundWorker = new BackgroundWorker();
        /// <summary>
        /// Set while OnImageDocumentBoundsChanged is rebuilding, so that a nested bounds
        /// notification returns immediately.
        /// </summary>
        private bool updateLock;
        /// <summary>
        /// While true, position and angle setters still store and notify but start no background
        /// cut.
        /// </summary>
        private bool suppressCalculation;
        /// <summary>
        /// False from the moment a run is started in GenerateCutImage until its completion handler
        /// finishes. While false, new settings are queued instead of run.
        /// </summary>
        private bool isWorkCompleted = true;
        /// <summary>
        /// Progress job of the current run; it is created on the worker thread and removed from the
        /// job manager on completion.
        /// </summary>
        private ProgressJob progressJob;
        /// <summary>
        /// Most recent settings that arrived while a run was busy. Only the last one is kept, and
        /// it is never cleared after use.
        /// </summary>
        private double[] nextWorkerSetting;
        /// <summary>
        /// Reference to the queued array that was last started. Because nextWorkerSetting stays
        /// set, this reference comparison stops the same array from being rerun after every
        /// completion.
        /// </summary>
        private double[] lastExecutedSetting;
        /// <summary>
        /// Bounds changes that arrive while the view is inactive are recorded here and replayed by
        /// OnActivated.
        /// </summary>
        private InvalidatedProperties invalidatedProperties;
        /// <summary>
        /// Set when lazy slice loading fails the memory check. While set, queued settings are not
        /// started. It is reset only when FillPixelDataArray rebuilds the buffers.
        /// </summary>
        private bool insufficientMemory;

        #endregion Private fields

        #region Construction and Destruction

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageCutViewModel"/> class.
        /// </summary>
        public ImageCutViewModel()
            : base(false)
        {
            // Interpolation, range indicator and navigator are the only view capabilities this
            // view offers.
            SetCapabilities(ViewCapabilities.ChangeInterpolation
                | ViewCapabilities.RangeIndicator
                | ViewCapabilities.Navigator);

            // The "Graphics" options panel is hidden, and the navigator is shown from the start.
            this.OptionsVisibilities.RegisterDataContext("Graphics", Visibility.Collapsed);

            this.IsNavigatorVisible = true;
        }

        #endregion Construction and Destruction

        #region ImageCutViewModel Properties

        /// <summary>
        /// Gets or sets the current pitch parameter of the cut view.
        /// </summary>
        public int Pitch
        {
            get => this.pitch;
            set
            {
                // Equal values return early, so rebinding the same angle starts no background run.
                if (this.pitch != value)
                {
                    this.pitch = value;
                    // The run is started or queued before listeners are notified, so the new value
                    // is already in the settings snapshot.
                    this.UpdateCutView();
                    this.OnPropertyChanged(nameof(Pitch));
                }
            }
        }

        /// <summary>
        /// Gets the minimum Pitch angle
        /// </summary>
        public int MinPitch => this.minPitch;

        /// <summary>
        /// Gets the maximum Pitch angle
        /// </summary>
        public int MaxPitch => this.maxPitch;

        /// <summary>
        /// Gets or sets the current yaw parameter of the cut view.
        /// </summary>
        public int Yaw
        {
            get => this.yaw;
            set
            {
                if (this.yaw != value)
                {
                    this.yaw = value;
                    this.UpdateCutView();
                    this.OnPropertyChanged(nameof(Yaw));
                }
            }
        }

        /// <summary>
        /// Gets the minimum Yaw angle
        /// </summary>
        public int MinYaw => this.minYaw;

        /// <summary>
        /// Gets the maximum Yaw angle
        /// </summary>
        public int MaxYaw => this.maxYaw;

        /// <summary>
        /// Gets or sets the current position X value of the cut view.
        /// </summary>
        public int PositionX
        {
            get => this.positionX;
            set
            {
                if (this.positionX != value)
                {
                    this.positionX = value;
                    this.UpdateCutView();
                    this.OnPropertyChanged(nameof(PositionX));
                    // PositionXString is derived from positionX, so its binding must be refreshed
                    // as well.
                    this.OnPropertyChanged(nameof(this.PositionXString));
                }
            }
        }

        /// <summary>
        /// Gets the Minimum Device X Position
        /// </summary>
        public int MinPositionX => this.minPositionX;

        /// <summary>
        /// Gets the Maximum Device X Position
        /// </summary>
        public int MaxPositionX => this.maxPositionX;

        /// <summary>
        /// Gets or sets the current Position Y value of the cut view.
        /// </summary>
        public int PositionY
        {
            get => this.positionY;
            set
            {
                if (this.positionY != value)
                {
                    this.positionY = value;
                    this.UpdateCutView();
                    this.OnPropertyChanged(nameof(PositionY));
                    this.OnPropertyChanged(nameof(this.PositionYString));
                }
            }
        }

        /// <summary>
        /// Gets the Minimum Device Y Position
        /// </summary>
        public int MinPositionY => this.minPositionY;

        /// <summary>
        /// Gets the Maximum Device Y Position
        /// </summary>
        public int MaxPositionY => this.maxPositionY;

        /// <summary>
        /// Gets or sets the current Position Z value of the cut view.
        /// </summary>
        public int PositionZ
        {
            get => this.positionZ;
            set
            {
                if (this.positionZ != value)
                {
                    this.positionZ = value;
                    this.UpdateCutView();
                    this.OnPropertyChanged(nameof(PositionZ));
                    this.OnPropertyChanged(nameof(this.PositionZString));
                }
            }
        }

        /// <summary>
        /// Gets the Minimum Device Z Position
        /// </summary>
        public int MinPositionZ => this.minPositionZ;

        /// <summary>
        /// Gets the Maximum Device Z Position
        /// </summary>
        public int MaxPositionZ => this.maxPositionZ;

        /// <summary>
        /// Gets the cut bitmap source.
        /// </summary>
        public BitmapSource CutBitmapSource
        {
            get
            {
                // A cut only exists after ResetParameters, CreateInitialCut or a finished
                // background run has produced one.
                if (this.cutDocument == null)
                {
                    return null;
                }

                // A new accessor and bitmap are built on every read using the current
                // DisplaySetting. Raising a change for this property is therefore enough to
                // re-render with new display mapping.
                var accessor = this.cutDocument.CreateAccessor();
                return accessor.GetBitmapSource(null, this.DisplaySetting, 1d);
            }
        }

        /// <summary>
        /// Converts the position X value to string representation.
        /// </summary>
        public string PositionXString => (this.positionX + 1).ToString(CultureInfo.CurrentUICulture) + " (" + this.ImageDocumentBounds.SizeX.ToString(CultureInfo.CurrentUICulture) + ")";

        /// <summary>
        /// Converts the position Y value to string representation.
        /// </summary>
        public string PositionYString => (this.positionY + 1).ToString(CultureInfo.CurrentUICulture) + " (" + this.ImageDocumentBounds.SizeY.ToString(CultureInfo.CurrentUICulture) + ")";

        /// <summary>
        /// Converts the position Z value to string representation.
        /// </summary>
        public string PositionZString => (this.positionZ + 1).ToString(CultureInfo.CurrentUICulture) + " (" + this.ImageDocumentBounds.SizeZ.ToString(CultureInfo.CurrentUICulture) + ")";

        #endregion ImageCutViewModel Properties

        #region ImageCutViewModel Methods

        /// <summary>
        /// Re-Initializes the Parameters of the Cut Screen to Default Settings.
        /// </summary>
        public void ResetParameters(bool includePitchAndYaw)
        {
            // Notifications raised below may make bound controls write back through the setters.
            // The flag keeps such writes from launching background cuts.
            this.suppressCalculation = true;

            // Backing fields are written directly so that the setters' UpdateCutView call is
            // skipped. Example: for a 512-pixel-wide accessor, centerX is 255.
            this.positionX = this.centerX;
            this.OnPropertyChanged(nameof(this.PositionX));
            this.positionY = this.centerY;
            this.OnPropertyChanged(nameof(this.PositionY));
            this.positionZ = this.centerZ;
            this.OnPropertyChanged(nameof(this.PositionZ));

            if (includePitchAndYaw)
            {
                this.pitch = 0;
                this.OnPropertyChanged(nameof(this.Pitch));
                this.yaw = 0;
                this.OnPropertyChanged(nameof(this.Yaw));

                // With both angles at zero the cut equals the centre Z slice, so that slice is
                // extracted directly instead of being computed by the worker.
                this.cutDocument = this.ExtractCenterZSlice();
                this.OnPropertyChanged(nameof(this.CutBitmapSource));
            }

            this.suppressCalculation = false;
        }

        /// <summary>
        /// Re-Initializes the Parameters of the Cut Screen to Default Settings.
        /// </summary>
        public void ResetParameters()
        {
            // Full reset: positions, both angles and the displayed cut.
            this.ResetParameters(true);
        }

        /// <summary>
        /// Gets a flag indicating whether the view model can deal with the given document.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <returns>Flag indicating whether the view model can deal with the given document.</returns>
        public static bool SupportsDocument(DocumentBase document)
        {
            var imageDocument = document as ImageDocument;
            if (imageDocument == null)
            {
                return false;
            }

            if (imageDocument.DocumentSubType == "PSF")
            {
                // The check for z stacks (below) won't be sufficient for PSF
                // documents: They may be 2D, in which case the z sizes will be 0.
                return true;
            }

            // Any other image document is accepted only if it has more than one Z plane according
            // to IsZStack.
            return imageDocument.Bounds.IsZStack;
        }

        #endregion ImageCutViewModel Methods

        #region Private Methods

        /// <summary>
        /// Initializes the and start progress job.
        /// </summary>
        /// <param name="worker">The worker.</param>
        /// <returns>Returns than <see cref="ProgressJob"/>.</returns>
        private static ProgressJob InitializeAndStartProgressJob(BackgroundWorker worker)
        {
            // Called from DoWork, so the job is created and updated on the worker thread.
            var progressjob = ProgressJob.Create(worker);

            // Prepare Progress Job
            progressjob.Name = Localizer.Instance.GetString("ImageCutViewModel_CutCalculation", "Cut Calculation");
            progressjob.Message = Localizer.Instance.GetString("ImageCutViewModel_Calculate", "Calculate...");
            progressjob.Update();

            // The job is registered with the application job manager only when an application
            // context exists; the completion handler checks the same condition before removing it.
            if (ApplicationContext.Current != null)
            {
                ApplicationJobManager.Instance.Add(progressjob);
            }

            // An initial report of 1 percent makes the job show activity before the first row of
            // the plane is finished.
            worker.ReportProgress(1);

            return progressjob;
        }

        /// <summary>
        /// Gets the <see cref="ImageDocument"/>.
        /// </summary>
        /// <returns>Returns the <see cref="ImageDocument"/>.</returns>
        private ImageDocument GetDocument()
        {
            // Resolves the document that pixels are read from. With a plugin, it is the container
            // of the plugin's render accessor; otherwise, or if that container is not an
            // ImageDocument, it is Data.
            ImageDocument renderedImageDocument = null;
            ImageAccessor imageAccessor = null;
            var imageDocument = this.Data as ImageDocument;
            if (imageDocument != null && this.Plugin != null)
            {
                // The render accessor is requested for the bounds currently shown, so the plugin
                // output matches the view's subset.
                imageAccessor = this.Plugin.GetRenderImageAccessor(imageDocument.CreateAccessor(), this.CurrentImageAccessor.Bounds);
                renderedImageDocument = imageAccessor?.Container as ImageDocument;
                // A plugin that yields no accessor makes the whole lookup fail with null rather
                // than falling back to Data.
                if (imageAccessor == null)
                {
                    return null;
                }
            }

            renderedImageDocument = renderedImageDocument ?? this.Data as ImageDocument;

            return renderedImageDocument;
        }

        /// <summary>
        /// Gets the current image accessor for rendering the data (use when plugin is active).
        /// </summary>
        /// <returns>Returns the <see cref="ImageAccessor"/> for rendering.</returns>
        private ImageAccessor GetCurrentImageAccessor()
        {
            // Same plugin-first lookup as GetDocument, but it returns the accessor itself; without
            // a plugin it falls back to CurrentImageAccessor.
            ImageAccessor imageAccessor = null;
            var imageDocument = this.Data as ImageDocument;
            if (imageDocument != null && this.Plugin != null)
            {
                imageAccessor = this.Plugin.GetRenderImageAccessor(imageDocument.CreateAccessor(), this.CurrentImageAccessor.Bounds);
                if (imageAccessor == null)
                {
                    return null;
                }
            }

            imageAccessor = imageAccessor ?? this.CurrentImageAccessor;

            return imageAccessor;
        }

        /// <summary>
        /// Updates properties that cannot be updated when view is in inactive state.
        /// </summary>
        private void UpdateInvalidatedProperties()
        {
            // Called on activation; without pending flags there is nothing to replay.
            if (this.invalidatedProperties == InvalidatedProperties.None)
            {
                return;
            }

            // Deferred bounds changes get the same treatment an active view would have given them
            // in OnImageDocumentBoundsChanged.
            if (this.invalidatedProperties.HasFlag(InvalidatedProperties.ImageAccessorBounds))
            {
                this.UpdateCenterPosition();
                this.UpdateForNewData();
            }

            // Cleared after replay so that the next activation does no repeated work.
            this.invalidatedProperties = InvalidatedProperties.None;
        }

        /// <summary>
        /// Moves the navigator's Z index to the middle plane of the document. Example: StartZ 0 and
        /// SizeZ 11 give index 5. Documents that are not Z stacks are left unchanged.
        /// </summary>
        private void UpdateCenterPosition()
        {
            var imageDocument = this.Data as ImageDocument;
            if (imageDocument == null)
            {
                return;
            }

            if (imageDocument.Bounds.IsZStack)
            {
                var center = imageDocument.Bounds.StartZ + (imageDocument.Bounds.SizeZ / 2);
                this.ViewAspect.SetCurrentIndex(ImageDimension.Z, center);
            }
        }

        /// <summary>
        /// Gets a new vector for the cut
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns>Returns the resulting <see cref="Vector3D"/>.</returns>
        private Vector3D GetResultForPitchRotation(Vector3D input)
        {
            // Consider rotation centerpoint
            Vector3D result = new Vector3D(input.X, input.Y - this.centerY, input.Z - this.centerZ);

            // Pitch is negated so that its sign matches the worker's mapping. Y and Z are rotated
            // about the X axis around centerY and centerZ.
            double thetaPitch = (-this.Pitch / 180d) * Math.PI;
            double cosThetaPitch = Math.Cos(thetaPitch);
            double sinThetaPitch = Math.Sin(thetaPitch);

            // temp holds the new Y so that the Z formula still reads the unrotated Y.
            double temp = (cosThetaPitch * result.Y) - (sinThetaPitch * result.Z);
            result.Z = (sinThetaPitch * result.Y) + (cosThetaPitch * result.Z);
            result.Y = temp;

            // re-apply centerpoint
            result.Y += this.centerY;
            result.Z += this.centerZ;

            return result;
        }

        /// <summary>
        /// Gets a new vector for the cut
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns>Returns the resulting <see cref="Vector3D"/>.</returns>
        private Vector3D GetResultForYawRotation(Vector3D input)
        {
            // Consider rotation centerpoint
            Vector3D result = new Vector3D(input.X - this.centerX, input.Y - this.centerY, input.Z);

            // Yaw rotates X and Y about the Z axis around centerX and centerY; Z is left
            // unchanged.
            double thetaYaw = (this.Yaw / 180d) * Math.PI;
            double cosThetaYaw = Math.Cos(thetaYaw);
            double sinThetaYaw = Math.Sin(thetaYaw);

            double temp = (cosThetaYaw * result.X) - (sinThetaYaw * result.Y);
            result.Y = (sinThetaYaw * result.X) + (cosThetaYaw * result.Y);
            result.X = temp;

            // re-apply centerpoint
            result.X += this.centerX;
            result.Y += this.centerY;

            return result;
        }

        /// <summary>
        /// Calculates the cut view using the 3d rotation method
        /// </summary>
        private void GenerateCutImage()
        {
            // Without an accessor (for example when the plugin yields none) no cut is started and
            // the old cut stays displayed.
            ImageAccessor accessor = this.GetCurrentImageAccessor();
            if (accessor == null)
            {
                return;
            }

            // Values are copied into an array so that the worker thread never reads view model
            // state. The last three entries are the bounds that the completion handler expects the
            // coordinate table to match.
            var workerSetting = new double[]
            {
                this.pitch,
                this.yaw,
                this.positionX,
                this.positionY,
                this.positionZ,
                accessor.Bounds.SizeX,
                accessor.Bounds.SizeY,
                accessor.Bounds.SizeZ
            };

            // Only one run at a time. If a run is busy, the snapshot replaces any earlier queued
            // one, so intermediate slider positions are dropped and only the latest setting is
            // computed next.
            if (this.isWorkCompleted && !this.backgroundWorker.IsBusy)
            {
                // Not busy : Work immediately in the Background
                this.isWorkCompleted = false;
                // A new worker per run keeps the handlers of earlier, finished workers out of the
                // way.
                this.backgroundWorker = this.CreateNewBackgroundWorker();
                this.backgroundWorker.RunWorkerAsync(workerSetting);
            }
            else
            {
                // Background Process already working, instead store the Arguments for the next Run
                this.nextWorkerSetting = workerSetting;
            }
        }

        /// <summary>
        /// Wires a worker to the mapping step and the completion handler. Progress reporting must
        /// be enabled, or ReportProgress would throw.
        /// </summary>
        private BackgroundWorker CreateNewBackgroundWorker()
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += this.Worker_DoCutTransformation;
            worker.RunWorkerCompleted += this.Worker_RunWorkerCompleted;
            worker.WorkerReportsProgress = true;
            return worker;
        }

        /// <summary>
        /// Does the Cut Transformation in the Background worker.
        /// </summary>
        private void Worker_DoCutTransformation(object sender, DoWorkEventArgs e)
        {
            // Runs on a thread-pool thread. It computes only a coordinate table, no pixels; pixels
            // are copied later on the thread that started the worker.
            var worker = sender as BackgroundWorker;
            if (worker == null)
            {
                return;
            }

            // The progress job is stored in a field so that the completion handler can remove it.
            this.progressJob = InitializeAndStartProgressJob(worker);

            // A missing or short argument leaves Result null, which the completion handler treats
            // as "nothing to show".
            var args = e.Argument as double[];
            if (args == null || args.Length < 8)
            {
                return;
            }

            double pitch = args[0];
            double yaw = args[1];
            // Positions arrive as doubles and are cast back to whole voxel indices, which become
            // the cut plane's centre in volume space.
            int offsetX = (int)args[2];
            int offsetY = (int)args[3];
            int offsetZ = (int)args[4];
            int width = (int)args[5];
            int height = (int)args[6];
            int depth = (int)args[7];

            // Calculate 3d coordinates
            double thetaPitch = (-pitch / 180d) * Math.PI;
            double cosThetaPitch = Math.Cos(thetaPitch);
            double sinThetaPitch = Math.Sin(thetaPitch);
            double thetaYaw = (yaw / 180d) * Math.PI;
            double cosThetaYaw = Math.Cos(thetaYaw);
            double sinThetaYaw = Math.Sin(thetaYaw);

            // the quadratic size of the cut plane is determined by the larger dimension (width or height)
            int size = Math.Max(width, height);

            // center of the plane
            int cxy = (int)(0.5 * (size - 1));

            // The plane is square with side max(width, height), and cxy is its centre index.
            // Example: 800×600 gives size 800 and cxy = (int)399.5 = 399. Entries are filled from
            // index 0 without gaps, so the first null marks the end of the table.
            var coordinates2dTo3dMap = new int[size * size][];
            int index = 0;

            for (int y = 0; y < size; ++y)
            {
                int yOffset = y * size;
                for (int x = 0; x < size; ++x)
                {
                    // The plane starts in the XY plane at z = 0, centred on the origin.
                    double tx = x - cxy;
                    double ty = y - cxy;
                    double tz = 0d;

                    // pitch rotation
                    double temp = cosThetaPitch * ty;
                    // Pitch rotates about the X axis. Because the plane starts at z = 0, only ty
                    // feeds the new Y and Z. Example: pitch 90 gives cos ≈ 0 and sin = -1, so ty
                    // becomes 0 and tz = -(y - cxy), which is an XZ cut.
                    tz = sinThetaPitch * ty;
                    ty = temp;

                    // yaw rotation
                    temp = (sinThetaYaw * tx) + (cosThetaYaw * ty);
                    // Yaw then rotates within XY. Example: yaw 90 turns a point (tx, 0) into (0,
                    // tx).
                    tx = (cosThetaYaw * tx) - (sinThetaYaw * ty);
                    ty = temp;

                    // The rotated point is shifted to the cut position and truncated to voxel
                    // indices. Example: pitch 0, yaw 0 and offsetX 399 give vx = x.
                    int vx = (int)(tx + offsetX);
                    int vy = (int)(ty + offsetY);
                    int vz = (int)(tz + offsetZ);

                    // Plane pixels that fall outside the volume get no entry and stay zero in the
                    // result.
                    if (vx >= 0 && vx < width && vy >= 0 && vy < height && vz >= 0 && vz < depth)
                    {
                        // destOffset is the pixel index in the square output, row-major with row
                        // length size.
                        int destOffset = yOffset + x;
                        coordinates2dTo3dMap[index] = new int[4];
                        coordinates2dTo3dMap[index][0] = destOffset; // destOffset
                        coordinates2dTo3dMap[index][1] = vx;         // x
                        coordinates2dTo3dMap[index][2] = vy;         // y
                        coordinates2dTo3dMap[index][3] = vz;         // z
                        index++;
                    }
                }

                // Do Progress reporting
                double percentage = Math.Min(Math.Max(1, ((double)y / size) * 100), 99);
                // Progress per row is clamped to 1..99 and rounded. Example: row 400 of 800
                // reports 50. The final 100 is reported only after the table is complete.
                worker.ReportProgress((int)(percentage + 0.5));
            }

            e.Result = coordinates2dTo3dMap;

            worker.ReportProgress(100);
        }

        /// <summary>
        /// Executed when the <see cref="BackgroundWorker"/> is stopped.
        /// </summary>
        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs through the synchronization context captured by RunWorkerAsync. The job is
            // removed first, so it also disappears when the run failed.
            if (this.progressJob != null && ApplicationContext.Current != null)
            {
                ApplicationJobManager.Instance.Remove(this.progressJob);
            }

            try
            {
                // Errors thrown in DoWork arrive here and end the run without changing the
                // displayed cut. The finally block still starts any queued setting.
                if (e.Error != null || e.Result == null)
                {
                    return;
                }

                var coordTable = e.Result as int[][];

                var parentDocument = this.GetDocument();
                var imageAccessor = this.GetCurrentImageAccessor();
                if (imageAccessor == null)
                {
                    return;
                }

                // Sizes are read again from the current accessor. If they changed since the
                // snapshot, the table length no longer matches and the result is discarded below.
                int imageWidth = imageAccessor.Bounds.SizeX;
                int imageHeight = imageAccessor.Bounds.SizeY;
                int plainSize = Math.Max(imageWidth, imageHeight);
                int pixelLength = plainSize * plainSize;

                if (coordTable == null || coordTable.Length != pixelLength || parentDocument == null)
                {
                    return;
                }

                // Pixel type and byte size come from the resolved parent document, the same source
                // the lazy slice reads use.
                var pixelType = parentDocument.CreateAccessor().PixelType;
                int bytePerPixel = PixelHelper.GetBytesPerPixel(pixelType);

                // Allocate Memory for Slices in the Byte Array
                int totalRowSize = bytePerPixel * imageWidth;
                // totalLayerSize is the byte size of one source slice, the layout of every
                // pixelData entry; newLayerSize is the byte size of the square output.
                int totalLayerSize = totalRowSize * imageHeight;
                int newRowSize = bytePerPixel * plainSize;
                int newLayerSize = newRowSize * plainSize;
                // One output buffer per channel of the document bounds, zero-filled, so unmapped
                // plane pixels render as zero.
                var subPlainSizeC = this.ImageDocumentBounds.SizeC;
                byte[][] paintArray = new byte[subPlainSizeC][];
                for (int c = 0; c < paintArray.Length; c++)
                {
                    paintArray[c] = new byte[newLayerSize];
                }

                // Template bounds for lazy slice reads: one Z plane and one channel, covering the
                // accessor's X/Y range.
                SubsetBounds documentCurrentBounds = imageAccessor.Bounds.Clone();
                documentCurrentBounds.SizeC = 1;
                documentCurrentBounds.SizeZ = 1;

                // Each table entry copies one voxel from its slice to its plane position, across
                // all channels.
                for (int i = 0; i < coordTable.Length; ++i)
                {
                    // Entries are packed from the start, so the first null ends the valid part of
                    // the table.
                    if (coordTable[i] == null)
                    {
                        break;
                    }

                    int x = coordTable[i][1];
                    int y = coordTable[i][2];
                    int z = coordTable[i][3];

                    bool byteArrayCreationNeeded = false;
                    // Slices that FillPixelDataArray did not load in time are read here the first
                    // time a voxel needs them.
                    if (this.pixelData[z] == null)
                    {
                        // Slice must be initialized: But do a memory check first
                        if (subPlainSizeC * totalLayerSize * 8 > MemoryInfo.CurrentAvailablePhysicalMemory)
                        {
                            // The warning is shown only on the first failure until
                            // FillPixelDataArray resets the flag. The return also drops this
                            // result and, through the finally block, any queued setting.
                            if (!this.insufficientMemory)
                            {
                                ShowWarningDialogDueToMemoryLack();
                            }

                            this.insufficientMemory = true;
                            return;
                        }

                        byteArrayCreationNeeded = true;
                        this.pixelData[z] = new byte[subPlainSizeC][];
                    }

                    // Computed as long so that large square outputs multiplied by the byte size
                    // cannot overflow the index.
                    long dstOffset = (long)coordTable[i][0] * bytePerPixel;
                    // The source offset uses the accessor width, because slice buffers hold full
                    // rows of imageWidth pixels.
                    int srcOffset = (y * imageWidth) + x;
                    int srcFinalOffset = srcOffset * bytePerPixel;

                    for (int currChannel = 0; currChannel < subPlainSizeC; ++currChannel)
                    {
                        if (byteArrayCreationNeeded)
                        {
                            // Create Slice, retrieve from Document
                            documentCurrentBounds.StartZ = z + this.ImageDocumentBounds.StartZ;
                            // Z and channel indices are made absolute by adding the document
                            // bounds' start values before reading.
                            documentCurrentBounds.StartC = currChannel + this.ImageDocumentBounds.StartC;

                            // Fill Pixel Data
                            var currBuffer = new byte[totalLayerSize];
                            var sourceSize = new Int32Rect(0, 0, documentCurrentBounds.SizeX, documentCurrentBounds.SizeY);
                            var currImageAccessor = parentDocument.CreateAccessor();
                            currImageAccessor.CopyPixelsToArray(
                                documentCurrentBounds,
                                Int32Rect.Empty,
                                currBuffer,
                                totalRowSize,
                                0,
                                pixelType,
                                sourceSize,
                                Int32Rect.Empty);

                            // The slice is cached, so later voxels and later runs on the same z
                            // skip the read.
                            this.pixelData[z][currChannel] = currBuffer;
                        }

                        // Pixels are copied byte by byte, so any pixel type works given its byte
                        // size.
                        for (int currByte = 0; currByte < bytePerPixel; ++currByte)
                        {
                            paintArray[currChannel][dstOffset + currByte] = this.pixelData[z][currChannel][srcFinalOffset + currByte];
                        }
                    }
                }

                // Create Document from result array
                var transformatedDocument = new ImageDocument();

                // Output bounds start at 0,0, with one square block per channel whose StartC is
                // the source channel.
                var finalBounds = new SubsetBounds(0, 0, plainSize, plainSize);
                finalBounds.SizeC = 1;
                finalBounds.StartC = this.ImageDocumentBounds.StartC;

                for (int currChannel = 0; currChannel < subPlainSizeC; ++currChannel)
                {
                    var subBlock = new ImageSubBlock();

                    // Each subblock holds a single channel; StartC is advanced after each add, so
                    // the blocks stay in channel order.
                    subBlock.Initialize(pixelType, finalBounds);

                    subBlock.CopyPixelsFromArray(
                            finalBounds,
                            Int32Rect.Empty,
                            paintArray[currChannel],
                            newRowSize,
                            0,
                            pixelType,
                            Int32Rect.Empty,
                            Int32Rect.Empty);

                    transformatedDocument.SubBlocks.Add(subBlock);

                    ++finalBounds.StartC;
                }

                // Document bounds are derived from the added subblocks, so the method must be
                // called after all blocks have been added.
                transformatedDocument.RecalculateBounds();
                this.cutDocument = transformatedDocument;

                // Notifying this property makes bindings read the getter again, which builds the
                // bitmap from the new document.
                this.OnPropertyChanged(nameof(CutBitmapSource));
            }
            finally
            {
                if (!this.insufficientMemory)
                {
                    // Check if there is another CalcSetting to Execute, start it then
                    var nextSetting = this.nextWorkerSetting;
                    // The queued snapshot is started only if it is a different array from the last
                    // one started. Example: one queued drag value runs once and is not repeated
                    // after its own completion.
                    if (nextSetting != null && this.lastExecutedSetting != nextSetting && !this.backgroundWorker.IsBusy)
                    {
                        this.lastExecutedSetting = nextSetting;
                        this.backgroundWorker = this.CreateNewBackgroundWorker();
                        this.backgroundWorker.RunWorkerAsync(nextSetting);
                    }
                }

                // Set last in every path, including early returns, so that GenerateCutImage can
                // start work again.
                this.isWorkCompleted = true;
            }
        }

        /// <summary>
        /// Updates the minimum and maximum value and the center position in an image accessor
        /// </summary>
        private void UpdateMinMaxAndCenter()
        {
            // Axes with one plane or less keep their previous range and centre.
            ImageAccessor newImageAccessor = this.GetCurrentImageAccessor();

            if (newImageAccessor.Bounds.SizeX > 1)
            {
                this.minPositionX = 0;
                this.OnPropertyChanged(nameof(this.MinPositionX));
                this.maxPositionX = newImageAccessor.Bounds.SizeX - 1;
                this.OnPropertyChanged(nameof(this.MaxPositionX));

                // Example: SizeX 512 gives the range 0..511 and centre (int)255.5 = 255.
                this.centerX = (int)(0.5 * (this.minPositionX + this.maxPositionX));
            }

            if (newImageAccessor.Bounds.SizeY > 1)
            {
                this.minPositionY = 0;
                this.OnPropertyChanged(nameof(this.MinPositionY));
                this.maxPositionY = newImageAccessor.Bounds.SizeY - 1;
                this.OnPropertyChanged(nameof(this.MaxPositionY));

                this.centerY = (int)(0.5 * (this.minPositionY + this.maxPositionY));
            }

            if (newImageAccessor.Bounds.SizeZ > 1)
            {
                this.minPositionZ = 0;
                this.OnPropertyChanged(nameof(this.MinPositionZ));
                this.maxPositionZ = newImageAccessor.Bounds.SizeZ - 1;
                this.OnPropertyChanged(nameof(this.MaxPositionZ));

                this.centerZ = (int)(0.5 * (this.minPositionZ + this.maxPositionZ));
            }
        }

        /// <summary>
        /// Fills the pixel data array
        /// </summary>
        private void FillPixelDataArray(ImageAccessor imageAccessor, SubsetBounds currentSubBounds)
        {
            // The stopwatch limits eager loading; slices not read within about one second are
            // loaded lazily later.
            var tracer = new StopwatchTracer();
            if (imageAccessor == null || currentSubBounds == null || this.ImageDocumentBounds.SizeX < 1 || this.ImageDocumentBounds.SizeY < 1)
            {
                return;
            }

            // The wait cursor covers the synchronous slice reads on the calling thread.
            Mouse.OverrideCursor = Cursors.Wait;

            try
            {
                // Initialize Read of Pixel Data
                var documentBounds = imageAccessor.Bounds;
                // Each read fetches one Z plane of one channel, over the X/Y range of the given
                // subset.
                var outputBounds = currentSubBounds.Clone();
                outputBounds.SizeZ = 1;
                outputBounds.SizeC = 1;

                var pixelType = imageAccessor.PixelType;
                int bytePerPixel = PixelHelper.GetBytesPerPixel(pixelType);
                int totalRowSize = outputBounds.SizeX * bytePerPixel;
                int totalSliceSize = totalRowSize * outputBounds.SizeY;

                // A new buffer set clears the memory failure, so queued cuts can run again.
                this.insufficientMemory = false;

                // The old cache is dropped entirely. Every slice is either read below or later on
                // demand.
                this.pixelData = new byte[documentBounds.SizeZ][][];

                byte[] currBuffer;

                // At first read z position of selected slice for better performance.
                // Otherwise performance will be bad because pixels are not aligned with rows in byte array.
                // The other slices (with other z positions) are read later
                for (int z = this.centerZ, iterationValue = 0; z >= 0 && z < documentBounds.SizeZ; iterationValue++, z += (int)Math.Pow(-1, iterationValue + 1) * iterationValue)
                {
                    // Loading stops after 1000 ms. Any slices still null are read on demand by the
                    // completion handler.
                    double elapsedTime = tracer.GetElapsedMilliseconds();
                    if (elapsedTime > 1000)
                    {
                        break;
                    }

                    // Slices are visited outward from the centre, alternating above and below.
                    // Example: centerZ 5 with SizeZ 8 visits 5, 6, 4, 7, 3, then the step to 8
                    // leaves the range and ends the loop, so 0..2 stay null.
                    this.pixelData[z] = new byte[documentBounds.SizeC][];

                    // Retrieve the required Image and Process Document
                    outputBounds.StartZ = z + documentBounds.StartZ;

                    // Process All Channel Layers
                    for (int channel = 0; channel < documentBounds.SizeC; channel++)
                    {
                        // The channel index is made absolute by adding the bounds' StartC; buffer
                        // position stays zero-based.
                        outputBounds.StartC = channel + documentBounds.StartC;

                        // Create Buffer
                        currBuffer = new byte[totalSliceSize];
                        var sourceSize = new Int32Rect(0, 0, outputBounds.SizeX, outputBounds.SizeY);
                        imageAccessor.CopyPixelsToArray(
                            outputBounds,
                            Int32Rect.Empty,
                            currBuffer,
                            totalRowSize,
                            0,
                            pixelType,
                            sourceSize,
                            Int32Rect.Empty);

                        this.pixelData[z][channel] = currBuffer;
                    }
                }
            }
            finally
            {
                // Restores the default cursor even when a read throws.
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Executes an update for the cut view, if not suppressed
        /// </summary>
        private void UpdateCutView()
        {
            // Ignores changes made during ResetParameters; otherwise the cut is started or queued.
            if (this.suppressCalculation)
            {
                return;
            }

            this.GenerateCutImage();
        }

        private void CreateInitialCut()
        {
            // Shows the centre slice immediately, without waiting for a background run.
            this.cutDocument = this.ExtractCenterZSlice();
            this.OnPropertyChanged(nameof(CutBitmapSource));
        }

        private ImageDocument ExtractCenterZSlice()
        {
            // Returns a square document with the centre Z plane placed in the middle, the same
            // shape the worker's results have. It returns null when there is no Z stack.
            var document = this.GetDocument();
            var imageAccessor = this.GetCurrentImageAccessor();

            if (!this.ImageDocumentBounds.IsZStack || document == null || document.CreateAccessor() == null)
            {
                return null;
            }

            var pixelType = document.CreateAccessor().PixelType;
            var bytePerPixel = PixelHelper.GetBytesPerPixel(pixelType);

            // The current accessor's X/Y bounds define the slice, with Z set to the absolute
            // centre plane.
            var currentBounds = imageAccessor.Bounds.Clone();
            var width = currentBounds.SizeX;
            var height = currentBounds.SizeY;
            var largerDimension = Math.Max(width, height);

            // Buffer of the square output. Areas outside the centred slice stay zero for every
            // channel, because each channel overwrites only the same rectangle.
            var rowSize = bytePerPixel * largerDimension;
            var buffer = new byte[rowSize * largerDimension];

            var outputDocument = new ImageDocument();

            // Create Buffer
            currentBounds.StartZ = this.ImageDocumentBounds.StartZ + this.centerZ;
            currentBounds.SizeZ = 1;
            // The accessor is limited to the single centre plane before the channel is narrowed.
            var img = document.CreateAccessor(currentBounds);

            currentBounds.StartC = this.ImageDocumentBounds.StartC;
            currentBounds.SizeC = 1;

            // The dimension that equals the larger dimension gets an offset of 0, the smaller one is centered
            int xOffset = (int)(0.5 * (largerDimension - width));
            // Example: 800×600 gives largerDimension 800, xOffset 0 and yOffset 100, so the slice
            // sits vertically centred.
            int yOffset = (int)(0.5 * (largerDimension - height));
            Int32Rect cornerRect = new Int32Rect(xOffset, yOffset, width, height);

            // Each channel is copied into the shared buffer and then into its own subblock, so the
            // buffer can be reused.
            for (int currChannel = 0; currChannel < this.ImageDocumentBounds.SizeC; ++currChannel)
            {
                // Fill Pixel Data
                img.CopyPixelsToArray(
                        currentBounds,
                        Int32Rect.Empty,
                        buffer,
                        rowSize,
                        0,
                        pixelType,
                        cornerRect,
                        Int32Rect.Empty);

                var subBlock = new ImageSubBlock();
                // Subblock channel indices here start at 0, not at the document's StartC.
                var subBounds = new SubsetBounds(0, 0, largerDimension, largerDimension);
                subBounds.SizeC = 1;
                subBounds.StartC = currChannel;
                subBlock.Initialize(pixelType, subBounds);

                subBlock.CopyPixelsFromArray(
                        subBounds,
                        Int32Rect.Empty,
                        buffer,
                        rowSize,
                        0,
                        pixelType,
                        Int32Rect.Empty,
                        Int32Rect.Empty);

                outputDocument.SubBlocks.Add(subBlock);
                // Advances the source channel for the next read.
                ++currentBounds.StartC;
            }

            outputDocument.RecalculateBounds();

            return outputDocument;
        }

        /// <summary>
        /// Updates the view for new data.
        /// </summary>
        private void UpdateForNewData()
        {
            // Order matters: ranges and centres first, because ResetParameters reads the centres.
            // Then the reset and the initial cut. Then the slice cache, which is centred on
            // centerZ.
            var document = this.GetDocument();
            var imageAccessor = this.GetCurrentImageAccessor();
            // Without a readable document or accessor, nothing is rebuilt and the old state stays.
            if (document == null || imageAccessor == null)
            {
                return;
            }

            // Update Min and Max values (need to do so prior to reset, because parameters will be checked during this event!)
            this.UpdateMinMaxAndCenter();

            // Reinitialize Parameters
            this.ResetParameters();

            // Render initial cut image
            this.CreateInitialCut();

            // Create Buffer
            this.FillPixelDataArray(document.CreateAccessor(), imageAccessor.Bounds.Clone());

            foreach (var dimension in this.ViewAspect.Dimensions)
            {
                // Detaching before attaching keeps the handler subscribed exactly once, even
                // though this method runs on every data change.
                dimension.PropertyChanged -= this.Dimension_PropertyChanged;
                dimension.PropertyChanged += this.Dimension_PropertyChanged;
            }
        }

        /// <summary>
        /// Executed when a dimension is changed
        /// Here we need to update our cut view at least partially (e.g. render new data).
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">The Property Change event Arguments</param>
        private void Dimension_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes of a dimension's current index trigger work.
            if (e.PropertyName != nameof(ImageDimensionView.Current))
            {
                return;
            }

            var document = this.GetDocument();
            var imageAccessor = this.GetCurrentImageAccessor();
            if (document == null || imageAccessor == null)
            {
                return;
            }

            var dimensionView = sender as ImageDimensionView;
            // A change on dimension S recentres the positions but keeps the angles, then
            // recomputes the cut below.
            if (dimensionView != null && dimensionView.Dimension == ImageDimension.S)
            {
                this.UpdateMinMaxAndCenter();
                this.ResetParameters(false);
            }

            // Recreate buffer
            this.FillPixelDataArray(document.CreateAccessor(), imageAccessor.Bounds.Clone());
            // The buffers now hold the new data, so the cut is recomputed with the current
            // settings.
            this.UpdateCutView();
        }

        private static void ShowWarningDialogDueToMemoryLack()
        {
            var message = Localizer.Instance.GetString("ImageCutViewModel_InsufficientMemory", "There is not enough memory available to execute the cut view.");
            // Shows a localized message box with the fallback text given here.
            ExtendedMessageBox.Show(message);
        }

        /// <summary>
        /// Called when document data is changed.
        /// </summary>
        /// <param name="bounds">The subset of data that was changed.</param>
        /// <param name="hints">The data change hints.</param>
        protected override void OnDocumentDataChanged(SubsetBounds bounds, DataChangeHints hints)
        {
            base.OnDocumentDataChanged(bounds, hints);
            // The base handling always runs. Rebuilds are skipped when disposed or inactive.
            if (this.IsDisposed || !this.IsActive)
            {
                return;
            }

            var imageDocument = this.Data as ImageDocument;
            // Only changes flagged MustRedraw rebuild ranges, buffers and the cut.
            if (imageDocument != null && hints.HasFlag(DataChangeHints.MustRedraw))
            {
                this.UpdateForNewData();
            }
        }

        /// <summary>
        /// See <see cref="ViewModelBase.OnActivated"/>.
        /// </summary>
        protected override void OnActivated()
        {
            base.OnActivated();

            // Replays bounds changes that arrived while the view was inactive.
            this.UpdateInvalidatedProperties();
        }

        /// <summary>
        /// Called when the image document bounds change.
        /// </summary>
        protected override void OnImageDocumentBoundsChanged()
        {
            // Avoid being called recursively (initially) which can lead to problems in selector down the line.
            if (this.updateLock)
            {
                return;
            }

            // Inactive views only record the change; OnActivated replays it.
            if (!this.IsActive)
            {
                this.invalidatedProperties |= InvalidatedProperties.ImageAccessorBounds;
                return;
            }

            // The lock is released in finally, so an exception does not block later updates.
            this.updateLock = true;

            try
            {
                this.UpdateCenterPosition();
                this.UpdateForNewData();
            }
            finally
            {
                this.updateLock = false;
            }
        }

        /// <summary>
        /// Called when the linearization parameters of the view aspect change.
        /// </summary>
        protected override void OnMappingAspectChanged()
        {
            // Display mapping is applied in the CutBitmapSource getter, so a change notification
            // is enough to re-render.
            this.OnPropertyChanged(nameof(CutBitmapSource));
        }

        /// <summary>
        /// Recalculates the visual.
        /// </summary>
        protected override void RecalcVisualCore()
        {
        }

        /// <summary>
        /// Zoom changes mark the view as modified after the base handling.
        /// </summary>
        protected override void OnZoomChanged(double oldZoom)
        {
            base.OnZoomChanged(oldZoom);
            SetModified();
        }

        /// <summary>
        /// Z is always treated as a visual dimension in this view; other dimensions follow the base
        /// rule.
        /// </summary>
        protected override bool GetIsVisualDimensionCore(ImageDimension dimension)
        {
            if (dimension == ImageDimension.Z)
            {
                // In ImageCut we always display the Z-dimension.
                return true;
            }

            return base.GetIsVisualDimensionCore(dimension);
        }

        /// <summary>
        /// No dimension's visual state can be toggled here.
        /// </summary>
        protected override bool GetCanSwitchIsVisualDimensionCore(ImageDimension dimension)
        {
            // In ImageCut, all dimensions' visibility can never be changed.
            return false;
        }

        /// <inheritdoc/>
        protected override Size GetExtent()
        {
            // The extent is square to match the cut plane. Example: 800×600 gives 800×800.
            ImageAccessor accessor = this.GetCurrentImageAccessor();

            if (accessor != null)
            {
                int size = Math.Max(accessor.Bounds.SizeX, accessor.Bounds.SizeY);
                return new Size(size, size);
            }

            return base.GetExtent();
        }

        /// <summary>
        /// Called when a plugin signals that a new bitmap is available.
        /// </summary>
        /// <returns><c>True</c> if bitmap was actually used, otherwise <c>False</c>.</returns>
        protected override bool OnPluginNewBitmapAvailable()
        {
            // Only when the base accepts the plugin bitmap are Data listeners notified and ranges,
            // buffers and cut rebuilt from the new render.
            bool result = base.OnPluginNewBitmapAvailable();

            if (result)
            {
                this.OnPropertyChanged(nameof(this.Data));
                this.UpdateForNewData();
            }

            return result;
        }

        #endregion Private Methods
    }

    #endregion Class ImageCutViewModel
}
