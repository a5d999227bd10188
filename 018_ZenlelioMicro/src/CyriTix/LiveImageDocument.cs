/*
 * Shows the live stream of one camera instance as an image document that cannot be saved. The
 * Pause flag drives the camera: setting it starts or stops live mode through UpdateLiveStatus.
 * Because Pause starts true, the camera is stopped when the document is created. Each data change
 * signals a reset event and recentres a protected crosshair overlay. Frame rate changes from the
 * camera's calculator are forwarded as FramesPerSecond notifications, and live mode is stopped
 * when the last open view of the document closes. Sharpness values and block size are only stored
 * and announced here.
 */
using System.Runtime.CompilerServices;

using Zenlelio.Micro;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Metadata;
using System.ComponentModel;
using System.Threading;

namespace CyriTix
{
	/// <summary>
	/// Document that is bound to the camera objects for live imaging.
	/// </summary>
	public class LiveImageDocument : ImageDocument
	{
		private ComponentId ownerCameraId;
		private CameraInstance cameraInstance;
		private CrossHairsGraphics crosshairs;
		/// <summary>
		/// Counts OnOpening calls minus OnClosing calls under lock(this); live mode stops when the
		/// count drops to zero or below.
		/// </summary>
		private int viewCount;
		/// <summary>
		/// Set while OnDataChanged runs, so a nested data change raised during that handling
		/// returns immediately.
		/// </summary>
		private bool debugEventActive;
		/// <summary>
		/// Starts true, so a new document does not stream until Pause is set to false.
		/// </summary>
		private bool pause = true;
        private double actualSharpness = 1;
        private double maximumSharpness = 10;
        private int blockSize = 5;

        /// <summary>
        /// Created unsignalled; OnDataChanged and the closing of the last view signal it.
        /// </summary>
        private ManualResetEvent sharpnessManualResetEvent = new ManualResetEvent(false);

		/// <summary>
		/// Initializes a new instance of the <see cref="LiveImageDocument"/> class bound to the specified camera.
		/// </summary>
		/// <param name="cameraInstance">The camera device instance.</param>
		internal LiveImageDocument(CameraInstance cameraInstance)
		{
			this.InitializeInternal(cameraInstance);
			this.IsModifiedHandlingEnabled = false;
		}

        /// <summary>
		/// Gets or sets whether to pause the live imaging from camera and display last image only.
		/// </summary>
		public bool Pause
		{
			get { return this.pause; }
			set
			{
				if (this.pause != value)
				{
					this.pause = value;
					// The camera is started or stopped before listeners hear about the new value.
					this.UpdateLiveStatus();
					this.OnPropertyChanged("Pause");
				}
			}
		}

		/// <summary>
		/// Gets the actual frames per second of the camera.
		/// </summary>
		public double FramesPerSecond
		{
			// Read from the camera instance's calculator on every get;
			// FramesPerSecondCalculator_PropertyChanged forwards its changes so bindings refresh.
			get { return this.cameraInstance.FramesPerSecondCalculator.FramesPerSecond; }
		}

        /// <summary>
        /// Gets or sets the actual sharpness of the image in live mode.
        /// </summary>
        public double ActualSharpness
        {
            get { return this.actualSharpness; }
            set
            {
                // Exact comparison, so a notification is raised only when the value actually
                // changes; MaximumSharpness and BlockSize follow the same pattern.
                if (this.actualSharpness != value)
                {
                    this.actualSharpness = value;
                    this.OnPropertyChanged("ActualSharpness");
                }
            }
        }

        /// <summary>
		/// Gets or sets the maximal sharpness of the image in live mode.
		/// </summary>
		public double MaximumSharpness
		{
			get { return this.maximumSharpness; }
			set
			{
				if (this.maximumSharpness != value)
				{
					this.maximumSharpness = value;
					this.OnPropertyChanged("MaximumSharpness");
				}
			}
		}

        /// <summary>
        /// Gets or sets the size of the block which will be used to calculate the sharpness.
        /// </summary>
        public int BlockSize
        {
            get { return this.blockSize; }
            set
            {
                if (this.blockSize != value)
                {
                    this.blockSize = value;
                    this.OnPropertyChanged("BlockSize");
                }
            }
        }

		/// <summary>
		/// Gets the Id of the camera where this document belongs to.
		/// </summary>
		public ComponentId OwnerCameraId
		{
			get { return this.ownerCameraId; }
			private set
			{
				if (this.ownerCameraId != value)
				{
					this.ownerCameraId = value;
					this.OnPropertyChanged("OwnerCameraId");
				}
			}
		}

        /// <summary>
		/// Gets the <see cref="CrossHairsGraphics"/> of this document.
		/// </summary>
		public CrossHairsGraphics Crosshairs
		{
			get { return this.crosshairs; }
		}

		/// <summary>
		/// Sets the pause mode.
		/// </summary>
		/// <param name="newPause"></param>
		internal void SetPause(bool newPause)
		{
			// Unlike the Pause setter, this only records the state and notifies, leaving the
			// camera as it is.
			if (this.pause != newPause)
			{
				this.pause = newPause;
				this.OnPropertyChanged("Pause");
			}
		}

		/// <summary>
		/// Called when data in the document ha changed.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnDataChanged(DataChangedEventArgs e)
		{
			if (this.debugEventActive)
			{
				return;
			}
			this.debugEventActive = true;

			// Signals the sharpness event for every data change that is not nested.
			this.sharpnessManualResetEvent.Set();

			// Recentred before base.OnDataChanged runs, so handling there sees the crosshair at
			// the new image centre.
			this.RepositionCrosshairs();

			base.OnDataChanged(e);

			// Cleared only after base handling returns, so data changes raised from within it are
			// dropped.
			this.debugEventActive = false;
		}

		/// <summary>
		/// Closing the document
		/// </summary>
		/// <param name="e"></param>
		protected override void OnClosing(DocumentCloseEventArgs e)
		{
            lock (this)
			{
                this.viewCount--;
                // Live mode stops only when the last view closes, and the sharpness event is
                // signalled before live mode is stopped.
                if (this.viewCount <= 0 && this.cameraInstance != null)
                {
                    this.sharpnessManualResetEvent.Set();
                    this.StopLive();
                }				
			}

            base.OnClosing(e);
		}

        /// <summary>
        /// Opening the document
        /// </summary>
        /// <param name="e"></param>
        protected override void OnOpening(DocumentOpenEventArgs e)
		{
			lock (this)
			{
				this.viewCount++;
			}
			base.OnOpening(e);
		}

		/// <summary>
		/// Returns whether the document can save asynchronously.
		/// </summary>
		/// <returns></returns>
		protected override bool CanSaveAsyncCore()
		{
			// Together with CanSaveCore, this means a live document is never saved, either
			// synchronously or asynchronously.
			return false;
		}

		/// <summary>
		/// Returns whether the document can save.
		/// </summary>
		/// <returns></returns>
		protected override bool CanSaveCore()
		{
			return false;
		}

		/// <summary>
		/// Gets the default insert position of this document within a <see cref="DocumentCollection"/>.
		/// </summary>
		/// <returns></returns>
		protected override DocumentCollectionInsertPosition GetDefaultInsertPositionCore()
		{
			// New live documents are placed before the active document in the collection.
			return DocumentCollectionInsertPosition.BeforeActive;
		}

		private void InitializeInternal(CameraInstance cameraInstance)
		{
			// The owner id and the document name both come from the camera instance's
			// representative device.
			this.OwnerCameraId = cameraInstance.Representative.ComponentId;
			this.cameraInstance = cameraInstance;

			// Set the image document name equal to the camera device name.
			this.Name = this.cameraInstance.Representative.Name;

			// Set the image document type.
			this.SetDocumentType("LiveImage");

			this.IsModifiedHandlingEnabled = false;

			// Setup the graphic layers.
			this.SetGraphicLayers();

			// With pause still true, this stops live mode on the camera instance.
			this.UpdateLiveStatus();

			// Attach camera events.
			this.cameraInstance.FramesPerSecondCalculator.PropertyChanged += FramesPerSecondCalculator_PropertyChanged;
		}

		private void StartLive()
		{
			if (this.cameraInstance != null)
			{
				this.cameraInstance.StartLive();
			}
		}

		private void StopLive()
		{
			if (this.cameraInstance != null)
			{
				this.cameraInstance.StopLive();
			}
		}

		private void UpdateLiveStatus()
		{
			if (this.pause)
			{
				this.StopLive();
			}
			else
			{
				this.StartLive();
			}
		}

		/// <summary>
		/// Reacts on frames per second notify event.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void FramesPerSecondCalculator_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only the FramesPerSecond property is forwarded; other calculator properties are
			// ignored.
			if (e.PropertyName == "FramesPerSecond")
			{
				this.OnPropertyChanged(e.PropertyName);
			}
		}

		/// <summary>
		/// Setup graphic layers.
		/// </summary>
		private void SetGraphicLayers()
		{
			// Three layers are created (graphics windows, default and live), and only the live
			// layer receives the crosshair.
			GraphicLayerCollection layers = new GraphicLayerCollection();

			// Measurement layer.
			GraphicLayer measurementLayer = layers.EnsureLayer(GraphicLayerUsage.GraphicsWindows);

			// Default measurement layer.
			GraphicLayer defaultMeasurementLayer = layers.EnsureLayer(GraphicLayerUsage.Default);

			// Live layer (protected from the user).
			GraphicLayer overlayLayer = layers.EnsureLayer(GraphicLayerUsage.Live);
			this.crosshairs = new CrossHairsGraphics();
			this.crosshairs.Stroke = System.Windows.Media.Brushes.Blue;
			// A stroke thickness of 0 with a hairline thickness of 2 that does not zoom with the
			// image keeps the cross at a fixed on-screen width.
			this.crosshairs.StrokeThickness = 0;
			this.crosshairs.HairlineThickness = 2;
			this.crosshairs.StrokeZoomWithImage = false;
			this.crosshairs.IsProtected = true;
			overlayLayer.Elements.Add(this.crosshairs);

			// Attach layers to metadata.
			measurementLayer.LayerFlags |= GraphicLayerFlags.InvisibleOnClipboard;
			defaultMeasurementLayer.LayerFlags |= GraphicLayerFlags.InvisibleOnClipboard;
			// The live overlay is hidden on clipboard copies and flagged invisible on the image
			// and protected; the two measurement layers are only hidden on the clipboard.
			overlayLayer.LayerFlags |= GraphicLayerFlags.InvisibleOnClipboard | GraphicLayerFlags.InvisibleOnImage |
										GraphicLayerFlags.Protected;
			this.Metadata.Layers = layers;
		}

		/// <summary>
		/// Recalculates the position of the crosshair.
		/// </summary>
		private void RepositionCrosshairs()
		{
			if (this.crosshairs != null)
			{
				// The centre is half the image bounds, so 1920 by 1200 gives (960, 600).
				this.crosshairs.CenterX = base.Bounds.SizeX / 2;
				this.crosshairs.CenterY = base.Bounds.SizeY / 2;
			}
		}
	}
}
