/*
 * Keeps one rectangle in step across three coordinate spaces: the overlay element in
 * displayed-image pixels, the camera's auto-exposure rectangle in camera-frame pixels scaled by
 * LiveFrame.Width over the image width, and the autofocus region as fractions of the maximum live
 * image size. A hosting view calls Setup or the overlay constructor to pick the camera and
 * autofocus parameters, then Initialize to place the element and subscribe to events, and finally
 * Uninitialize. User drags flow from the manipulator to exposure and autofocus. Camera geometry
 * changes and run-state changes flow back to the element. The live-running flag picks which image
 * rectangle is used as the coordinate base everywhere, and a separate routine scores sharpness
 * inside a given rectangle.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.Devices.Compounds;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.ViewModels;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
    /// <summary>
    /// This class is used to manage focus ROI that is used for live autofocus and capture autofocus.
    /// </summary>
    [PlugIn(typeof(IFocusRoi))]
    public class FocusRoiViewModel : ViewModelBase, IFocusRoi
    {
        private static readonly ILog2 Logger = Log4NetWrapper.GetLogger(typeof(FocusRoiViewModel));

        /// <summary>
        /// The overlay is held only weakly, so this object does not keep it alive; Overlay returns
        /// null once it has been collected.
        /// </summary>
        private WeakReference overlayReference;
        private RectRoiGraphics roiElement;
        /// <summary>
        /// Created together with the element and watched for IsStateChanged, which is how user
        /// edits reach the camera and autofocus settings.
        /// </summary>
        private GraphicManipulator manipulator;
        private Camera activeCamera;

        /// <summary>
        /// When true, LiveImageRectangle replaces ImageRectangle as the image base in every
        /// conversion, and adding the element first clears the manipulation layer.
        /// </summary>
        private bool isLiveRunning;

        private bool isContinueRunning;

        public FocusRoiViewModel()
        {
        }

        public FocusRoiViewModel(LayersViewModel overlay)
        {
            Overlay = overlay;
            SetCameraAndAutofocusParameters();
        }

        public LayersViewModel Overlay
        {
            get { return overlayReference == null ? null : overlayReference.Target as LayersViewModel; }
            set
            {
                // Skips rewrapping when the same overlay is assigned again.
                if (Overlay == value)
                {
                    return;
                }

                overlayReference = new WeakReference(value);
            }
        }

        /// <summary>
        /// Gets FocusRoi's graphic element.
        /// </summary>
        public RectRoiGraphics RoiElement
        {
            get
            {
                // The element is created lazily on first access, including after Uninitialize
                // clears the field, and a manipulator is attached only if an overlay is set at
                // that moment.
                if (roiElement == null)
                {
                    roiElement = new RectRoiGraphics();

                    // Get Manipulator and add on the RoiElement
                    if (Overlay != null)
                    {
                        manipulator = ManipulatorFactory.GetGraphicManipulator(
                            roiElement, Overlay.ActiveGraphicManipulatorDictionary);
                    }

                    if (manipulator != null)
                    {
                        manipulator.PropertyChanged += OnRoiElementManipulatorPropertyChanged;
                    }
                }

                return roiElement;
            }
        }

        /// <summary>
        /// Gets soft autofocus setup parameters.
        /// </summary>
        public SoftwareAutofocusParameters AutofocusParameters { get; set; }

        /// <summary>
        /// Gets or sets the active camera.
        /// </summary>
        public Camera ActiveCamera
        {
            get
            {
                return activeCamera;
            }

            set
            {
                // Swaps subscriptions: the old camera's handler is removed first, then
                // OnActiveCameraChanged subscribes the new one and rebuilds the image ROI;
                // assigning null only unsubscribes.
                if (activeCamera != value)
                {
                    if (activeCamera != null)
                    {
                        UnregisterCameraPropertyChangedEvents(activeCamera);
                    }

                    activeCamera = value;
                    OnActiveCameraChanged();
                }
            }
        }

        /// <summary>
        /// This method initializes FocusROI with a layers view model.
        /// </summary>
        /// <param name="layersViewModel"></param>
        public void Setup(object layersViewModel)
        {
            // Arguments that are not a LayersViewModel are ignored, leaving overlay, camera and
            // parameters unchanged.
            LayersViewModel viewModel = layersViewModel as LayersViewModel;
            if (viewModel != null)
            {
                Overlay = viewModel;
                SetCameraAndAutofocusParameters();
            }
        }

        /// <summary>
        /// This method is used to initialize FocusRoi graphic element, especially when the acquisition window is opened.
        /// </summary>
        public void Initialize()
        {
            // Setup or the overlay constructor must run before this, because the subscriptions
            // below bind to whatever ActiveCamera and AutofocusParameters hold now. Experiment
            // events are registered before InitializeImageRoi so the live-running flag they read
            // picks the right image rectangle.
            AddRoiElementInLayer();
            RegisterCameraPropertyChangedEvents();
            RegisterAutofocusPropertyChangedEvents();
            RegisterExperimentViewModelEvents();
            InitializeImageRoi();

            bool isRoiUsed = false;
            if (ActiveCamera != null)
            {
                // A non-empty auto-exposure rectangle on the camera is what marks the focus ROI as
                // in use; autofocus then uses its own region instead of the acquisition ROI.
                isRoiUsed = !ActiveCamera.AutoExposureFrameRectangle.IsEmpty;
            }

            if (AutofocusParameters != null)
            {
                AutofocusParameters.UseAcquisitionROI = !isRoiUsed;
            }

            SetFocusRoiVisible(isRoiUsed);
            RoiElement.Visibility = isRoiUsed ? Visibility.Visible : Visibility.Collapsed;
        }

        public void Uninitialize()
        {
            // Unsubscribes in roughly the reverse order of Initialize.
            UnregisterCameraPropertyChangedEvents();
            UnregisterAutofocusPropertyChangedEvents();

            // Unregister experiment view model's propperty changed events
            UnregisterExperimentViewModelEvents();

            if (manipulator != null)
            {
                manipulator.PropertyChanged -= OnRoiElementManipulatorPropertyChanged;
            }

            RemoveRoiElementFromLayer();
            // Clearing the field makes the next RoiElement access build a fresh element and
            // manipulator.
            roiElement = null;
        }

        /// <summary>
        /// Shows or hides FocusRoi graphic element.
        /// 1. Synchronize image RoI and auto exposure RoI.
        /// 2. Synchronize autofocus RoI and auto exposure RoI.
        /// </summary>
        /// <param name="visible"></param>
        public void ShowFocusRoi(bool visible)
        {
            // Synchronize autoexposure RoI with image RoI
            // Or Synchronize image RoI with auto exposure RoI.
            InitializeAutoExposureRoi(visible);

            // Synchronize autofocus RoI with auto exposure RoI
            // Or Synchronize auto exposure RoI with autofosus RoI.
            InitializeAutofocusRoi(visible);
            // The calls run in a fixed order. The exposure rectangle is first rebuilt from the
            // element or cleared. The autofocus region is then converted from the camera's
            // updated exposure rectangle. Last, the element is
            // realigned only if it has no usable size.
            InitializeImageRoi();
            RoiElement.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;

            // Makes the manipulation layer, which holds the element, the overlay's active layer;
            // during live the automatic layer switch is turned off so it stays active.
            Overlay.ActiveLayer = Overlay.Layers.EnsureLayer(GraphicLayerUsage.Manipulation);
            if (isLiveRunning)
            {
                Overlay.IsActiveLayerAutomaticSet = false;
            }
        }

        public object GetRoiGraphicElement()
        {
            return RoiElement;
        }

        /// <summary>
        /// This method calculates the sharpness score.
        /// </summary>
        /// <param name="image"> the image that the sharpness score calculated based on .</param>
        /// <param name="focusRoi"> focus ROI.</param>
        /// <param name="maxImageSize"> the image size after normalization.</param>
        /// <returns> a score that represents sharpness.</returns>
        public double CalculateSharpness(ImageAccessor image, Rect focusRoi, double maxImageSize)
        {
            // Normalize image to a acceptable size
            double largerLength = Math.Max(focusRoi.Width, focusRoi.Height);
            // The scale shrinks the longer side to maxImageSize and never enlarges; for a 800x600
            // ROI with maxImageSize 400 the longer side is 800, so scale is 0.5.
            double scale = largerLength <= maxImageSize ? 1.0 : maxImageSize / largerLength;

            // Scan with binning sizes more than 1x1, reducing scanning time
            // Scan images by 1x1 only when ActiveCamera is null
            var camera = Microscope.Instance != null ? AcquisitionDeviceManager.Instance.ActiveImagingDevice : null;
            // When a camera is active and the ROI needed shrinking, the scale is replaced by the
            // reciprocal of the current live binning, whatever the size-based value was.
            if (camera is Camera && scale < 1.0 && camera != null)
            {
                var camDev = camera as Camera;
                var binnings = camDev.Binnings;
                var speeds = camDev.LiveSpeeds;
                // Binnings and live speeds are treated as parallel lists; the binning is taken in
                // reverse speed order, so with four entries LiveSpeed 0 picks index 3 and
                // LiveSpeed 3 picks index 0.
                if (binnings != null && binnings.Count != 0 && binnings.Count == speeds.Count)
                {
                    var binning = binnings[binnings.Count - camDev.LiveSpeed - 1];
                    var identifier = binning.Identifier;
                    // The number before the first "x" in the identifier is the binning factor, so
                    // an identifier such as "2x2" gives bin 2 and scale 0.5; a parsed zero leaves
                    // the earlier scale.
                    var binString = identifier.Substring(0, identifier.IndexOf("x"));
                    var bin = PropertyConverter.GetInt32FromString(binString, 0);
                    if (bin != 0)
                    {
                        scale = 1.0 / bin;
                    }
                }
            }

            // ImageAccessor focus area
            var sourceRect = new Int32Rect(
                    (int)(focusRoi.Left + 0.5),
                    (int)(focusRoi.Top + 0.5),
                    (int)(focusRoi.Width + 0.5),
                    (int)(focusRoi.Height + 0.5));

            // Image2d destination area
            var destRect = new Int32Rect(
                    0,
                    0,
                    (int)(focusRoi.Width * scale + 0.5),
                    (int)(focusRoi.Height * scale + 0.5));

            const double MinSize = 3.0;
            const double MinRect = MinSize * 2.0;
            // The resampled image must be at least 6 pixels on each side; a 10x8 ROI at scale 0.5
            // gives 5x4 and throws.
            if (destRect.Width < MinRect || destRect.Height < MinRect)
            {
                throw new ArgumentOutOfRangeException();
            }

            var imageRgbResized = new Image2d(destRect.Width, destRect.Height, PixelType.Bgr24);
            // The source bounds are cloned from the image so other fields keep their values while
            // only the start and size are set to the ROI.
            var imageBounds = image.Bounds.Clone();
            imageBounds.StartX = sourceRect.X;
            imageBounds.StartY = sourceRect.Y;
            imageBounds.SizeX = sourceRect.Width;
            imageBounds.SizeY = sourceRect.Height;

            // The destination buffer is written only between BeginAccess and EndAccess, and the
            // finally block releases access even if the copy throws.
            imageRgbResized.BeginAccess();
            try
            {
                image.CopyPixelsToBuffer(
                    imageBounds, // Source bounds
                    Int32Rect.Empty, // Source clipping rect
                    imageRgbResized.GetDataBuffer(), // Destination buffer - writing data
                    imageRgbResized.BufferSize, // Destination buffer - size
                    imageRgbResized.Stride, // Destination row stride
                    imageRgbResized.PixelType, // Image pixel type
                    destRect, // Destination area
                    Int32Rect.Empty, // Destination clipping rect
                    null, // Data mapping
                    BoundsOrigin.Unspecified); // Coordinate system of source bounds
            }
            finally
            {
                // Release buffer access when we are done
                imageRgbResized.EndAccess();
            }

            var sharpnessComputation = new SharpnessComputation();
            // The score is the Tenengrad variance of the resized RGB image, computed with subpixel
            // precision.
            var sharpnessSytle = new SharpnessMeasure { ScoreType = ScoreType.TenengradVariance };
            sharpnessSytle.Parameters.Add(0.0); // thresholde

            var sharpness = sharpnessComputation.CalculateSharpness(
                imageRgbResized,
                sharpnessSytle,
                true); // Shall use subpixel calculation

            // The temporary image is released once the score is computed.
            imageRgbResized.Dispose();
            return sharpness;
        }

        private static void SetCameraModified(Camera camera)
        {
            // Disconnected cameras are left untouched; connected ones get the new settings applied
            // and their stored settings marked modified.
            if (camera != null && camera.IsConnected)
            {
                camera.Apply();
                if (camera.cameraSetting != null)
                {
                    camera.cameraSetting.SetModified();
                }
            }
        }

        /// <summary>
        /// Maps a camera-pixel rectangle to fractions of MaxLiveImageSize; with a 2000x1000
        /// maximum, exposure (500, 250, 1000, 500) becomes (0.25, 0.25, 0.5, 0.5).
        /// </summary>
        private static void ConvertAutoExposureRoiToAutofocusRoi(
            SoftwareAutofocusParameters autofocusParameters,
            Camera camera,
            Rect exposureRoi)
        {
            if (autofocusParameters != null && camera != null)
            {
                // An empty exposure rectangle, or a maximum size with a zero side, leaves the
                // region at the whole frame (0, 0, 1, 1).
                Rect autofocusRegion = new Rect(0.0, 0.0, 1.0, 1.0);
                if (!exposureRoi.IsEmpty)
                {
                    Size size = camera.MaxLiveImageSize;
                    if (size.Width > 0 && size.Height > 0)
                    {
                        autofocusRegion = new Rect(
                            exposureRoi.Left / size.Width,
                            exposureRoi.Top / size.Height,
                            exposureRoi.Width / size.Width,
                            exposureRoi.Height / size.Height);

                        Logger.DebugFormat(
                            "Converted AutoExposureRoi {0} using MaxFrameSize {1} to autofocusRoi {2}.",
                            exposureRoi,
                            size,
                            autofocusRegion);
                    }
                }

                autofocusParameters.AutofocusRegion = autofocusRegion;
            }
        }

        /// <summary>
        /// The flag argument means the focus ROI is in use, which turns off the acquisition ROI for
        /// autofocus; the region is always recalculated from the camera's current exposure
        /// rectangle.
        /// </summary>
        private void InitializeAutofocusRoi(bool isRoiUsed)
        {
            if (AutofocusParameters != null)
            {
                AutofocusParameters.UseAcquisitionROI = !isRoiUsed;
            }

            if (ActiveCamera != null)
            {
                ConvertAutoExposureRoiToAutofocusRoi(
                    AutofocusParameters, ActiveCamera, ActiveCamera.AutoExposureFrameRectangle);
            }
        }

        /// <summary>
        /// When the ROI is in use, the exposure rectangle comes from the element; otherwise
        /// Rect.Empty is written, clearing the camera's auto-exposure area.
        /// </summary>
        private void InitializeAutoExposureRoi(bool isRoiUsed)
        {
            if (activeCamera == null)
            {
                return;
            }

            Rect exposureRoi = Rect.Empty;
            if (isRoiUsed)
            {
                exposureRoi = GetAutoExposureRoiFromImageRoi(activeCamera);
                // Any part outside the camera frame is cut off; a rectangle that does not overlap
                // the frame at all becomes empty and falls into the default below.
                if (!activeCamera.FrameRectangle.Contains(exposureRoi))
                {
                    exposureRoi.Intersect(activeCamera.FrameRectangle);
                }

                // Default focus ROI
                if (exposureRoi.IsEmpty || (exposureRoi.Width == 0.0 && exposureRoi.Height == 0.0))
                {
                    // The default is the centred half of the frame; a 2000x1000 frame at origin
                    // gives (500, 250, 1000, 500).
                    double left = activeCamera.FrameRectangle.Width / 4.0;
                    double top = activeCamera.FrameRectangle.Height / 4.0;
                    exposureRoi = new Rect(
                        activeCamera.FrameRectangle.Left + left,
                        activeCamera.FrameRectangle.Top + top,
                        activeCamera.FrameRectangle.Width - 2.0 * left,
                        activeCamera.FrameRectangle.Height - 2.0 * top);
                }
            }

            // The camera is written and applied only on a real change, avoiding needless Apply
            // calls.
            if (!activeCamera.AutoExposureFrameRectangle.Equals(exposureRoi))
            {
                activeCamera.AutoExposureFrameRectangle = exposureRoi;
                SetCameraModified(activeCamera);
            }
        }

        /// <summary>
        /// This method initialize image RoI, which is from camera's auto exposure ROI.
        /// </summary>
        private void InitializeImageRoi()
        {
            ConvertAutoExposureRoiToImageRoi();
        }

        private void Reinitialize(bool isRoiUsed)
        {
            RoiElement.Visibility = isRoiUsed ? Visibility.Visible : Visibility.Collapsed;

            // OverlayView.IsFocusRoiVisible need to be set correct value.
            SetFocusRoiVisible(isRoiUsed);

            InitializeAutoExposureRoi(isRoiUsed);
            InitializeAutofocusRoi(isRoiUsed);
        }

        /// <summary>
        /// The manipulation layer is made visible with selection and editing disabled, the element
        /// is added at most once, and the layer becomes active.
        /// </summary>
        private void AddRoiElementInLayer()
        {
            if (Overlay != null)
            {
                var layer = Overlay.Layers.EnsureLayer(GraphicLayerUsage.Manipulation);
                layer.LayerFlags = GraphicLayerFlags.Visible
                    | GraphicLayerFlags.ElementsNoSelect | GraphicLayerFlags.ElementsNoAction;
                if (isLiveRunning)
                {
                    // During live all other elements on the manipulation layer are cleared before
                    // the element is added.
                    layer.Elements.Clear();
                }

                if (!layer.Elements.Contains(RoiElement))
                {
                    layer.Elements.Add(RoiElement);
                }

                Overlay.ActiveLayer = layer;
            }
        }

        /// <summary>
        /// Uses the field rather than the property so removal never creates a new element.
        /// </summary>
        private void RemoveRoiElementFromLayer()
        {
            if (Overlay != null)
            {
                var layer = Overlay.Layers.EnsureLayer(GraphicLayerUsage.Manipulation);
                if (layer.Elements.Contains(roiElement))
                {
                    layer.Elements.Remove(roiElement);
                }
            }
        }

        private void RegisterCameraPropertyChangedEvents()
        {
            if (ActiveCamera != null)
            {
                // Removing before adding keeps a single subscription, since both Initialize and a
                // camera change call this.
                ActiveCamera.PropertyChanged -= OnActiveCameraPropertyChanged;
                ActiveCamera.PropertyChanged += OnActiveCameraPropertyChanged;
            }
        }

        private void UnregisterCameraPropertyChangedEvents()
        {
            if (ActiveCamera != null)
            {
                ActiveCamera.PropertyChanged -= OnActiveCameraPropertyChanged;
            }
        }

        private void RegisterAutofocusPropertyChangedEvents()
        {
            if (AutofocusParameters != null)
            {
                AutofocusParameters.PropertyChanged += OnAutofocusParametersPropertyChanged;
            }
        }

        private void UnregisterAutofocusPropertyChangedEvents()
        {
            if (AutofocusParameters != null)
            {
                AutofocusParameters.PropertyChanged -= OnAutofocusParametersPropertyChanged;
            }
        }

        /// <summary>
        /// Takes the outgoing camera explicitly because the ActiveCamera setter calls it before the
        /// field changes.
        /// </summary>
        private void UnregisterCameraPropertyChangedEvents(ImagingDevice camera)
        {
            if (camera != null)
            {
                camera.PropertyChanged -= OnActiveCameraPropertyChanged;
            }
        }

        /// <summary>
        /// Places the element over the centred half of the image; a 1000x800 rectangle gives Left
        /// 250, Top 200 and size 500x400.
        /// </summary>
        private void SetDefaultImageRoi(Rect liveImageRect)
        {
            double widthHalf = liveImageRect.Width / 4.0;
            double heightHalf = liveImageRect.Height / 4.0;
            RoiElement.Left = widthHalf;
            RoiElement.Top = heightHalf;
            RoiElement.Width = liveImageRect.Width - 2.0 * widthHalf;
            RoiElement.Height = liveImageRect.Height - 2.0 * heightHalf;
        }

        /// <summary>
        /// Converts camera pixels to image pixels by dividing by scale and subtracting the image
        /// offset, clamping the corner into the image and cropping width and height at its right
        /// and bottom edges.
        /// </summary>
        private void AdjustImageRoi(Rect autoExposureRoi, Rect liveImageRect, double scale)
        {
            // With scale 2, exposure (400, 200, 600, 400) and image (0, 0, 1000, 500), this yields
            // Left 200, Top 100, width 300 and height 200.
            RoiElement.Left = Math.Max(0.0, Math.Min(autoExposureRoi.Left / scale - liveImageRect.Left, liveImageRect.Width));
            RoiElement.Top = Math.Max(0.0, Math.Min(autoExposureRoi.Top / scale - liveImageRect.Top, liveImageRect.Height));

            // Width and height are at least one image pixel before cropping; a corner clamped onto
            // the right edge still ends with width 0.
            double width = Math.Max(autoExposureRoi.Width / scale, 1.0);
            double imageRectRight = Math.Min(RoiElement.Left + width, liveImageRect.Width);
            RoiElement.Width = Math.Abs(imageRectRight - RoiElement.Left);

            double height = Math.Max(autoExposureRoi.Height / scale, 1.0);
            double imageRectBottom = Math.Min(RoiElement.Top + height, liveImageRect.Height);
            RoiElement.Height = Math.Abs(imageRectBottom - RoiElement.Top);
        }

        /// <summary>
        /// Unlike ConvertAutoExposureRoiToImageRoi, this always overwrites the element from the
        /// camera's exposure rectangle, so it runs after camera geometry or run-state changes.
        /// </summary>
        private void ReinitializeImageRoiFromAutoExposure()
        {
            if (activeCamera == null)
            {
                return;
            }

            var autoExposureRoi = activeCamera.AutoExposureFrameRectangle;
            var liveImageRect = activeCamera.ImageRectangle;
            if (isLiveRunning)
            {
                liveImageRect = activeCamera.LiveImageRectangle;
            }

            if (liveImageRect.Width > 0 && liveImageRect.Height > 0)
            {
                //// Calculate ratio according to the current camera frame,
                //// and set a default image ROI if the ratio is not available.
                var scale = (liveImageRect.Width < double.Epsilon || activeCamera.LiveFrame.Width < double.Epsilon) ? 1.0 : activeCamera.LiveFrame.Width / liveImageRect.Width;

                //// Set the default ROI if current camera ROI is not existing.
                if (autoExposureRoi.IsEmpty)
                {
                    SetDefaultImageRoi(liveImageRect);
                }
                else
                {
                    AdjustImageRoi(autoExposureRoi, liveImageRect, scale);
                }
            }
            else
            {
                // Without a usable image size the element covers the image rectangle from the
                // origin, at least 1x1.
                RoiElement.Left = 0.0;
                RoiElement.Top = 0.0;
                RoiElement.Width = Math.Max(liveImageRect.Width, 1.0);
                RoiElement.Height = Math.Max(liveImageRect.Height, 1.0);
            }

            // The barrier is the image rectangle moved to the origin, the same space the element's
            // coordinates use.
            RoiElement.Barrier = new Rect(0, 0, liveImageRect.Width, liveImageRect.Height);
        }

        private void ConvertAutoExposureRoiToImageRoi()
        {
            if (activeCamera == null)
            {
                return;
            }

            var autoExposureRoi = activeCamera.AutoExposureFrameRectangle;
            // An empty exposure rectangle together with an element that already has a size of at
            // least 1x1 means the current element is kept as is.
            if (autoExposureRoi.IsEmpty && roiElement != null
                && roiElement.Width >= 1.0 && roiElement.Height >= 1.0)
            {
                return;
            }

            var liveImageRect = activeCamera.ImageRectangle;
            if (isLiveRunning)
            {
                liveImageRect = activeCamera.LiveImageRectangle;
            }

            if (liveImageRect.Width > 0 && liveImageRect.Height > 0)
            {
                // Calculate ratio according to the current camera frame,
                // and set a default image ROI if the ratio is not available.
                var scale = (liveImageRect.Width < double.Epsilon || activeCamera.LiveFrame.Width < double.Epsilon) ? 1.0 : activeCamera.LiveFrame.Width / liveImageRect.Width;

                //// Sets the image roi value as default only when the current 
                //// image roi dosen't contain any valid roi value, as auto exposure roi
                ////  is not changed when the view is switched between Image and Acquisition
                if (roiElement == null || (roiElement.Width < 1.0 || roiElement.Height < 1.0))
                {
                    // Set the default ROI if current camera ROI is not existing.
                    if (autoExposureRoi.IsEmpty)
                    {
                        SetDefaultImageRoi(liveImageRect);
                    }
                    else
                    {
                        AdjustImageRoi(autoExposureRoi, liveImageRect, scale);
                    }
                }
            }
            else
            {
                RoiElement.Left = 0.0;
                RoiElement.Top = 0.0;
                RoiElement.Width = Math.Max(liveImageRect.Width, 1.0);
                RoiElement.Height = Math.Max(liveImageRect.Height, 1.0);
            }

            RoiElement.Barrier = new Rect(0, 0, liveImageRect.Width, liveImageRect.Height);
        }

        /// <summary>
        /// Pushes the element's position to the camera after a user edit, applying only when the
        /// rectangle actually differs.
        /// </summary>
        private void ConvertImageRoiToAutoExposureRoi()
        {
            if (activeCamera != null)
            {
                var exposureRoi = GetAutoExposureRoiFromImageRoi(activeCamera);
                if (!exposureRoi.IsEmpty)
                {
                    if (!activeCamera.AutoExposureFrameRectangle.Equals(exposureRoi))
                    {
                        activeCamera.AutoExposureFrameRectangle = exposureRoi;
                        SetCameraModified(activeCamera);
                    }
                }
            }
        }

        /// <summary>
        /// Derives the autofocus region from the element through the exposure-rectangle conversion,
        /// without reading the camera's stored rectangle.
        /// </summary>
        private void ContertImageRoiToAutofocusRoi()
        {
            if (AutofocusParameters != null && activeCamera != null)
            {
                Rect exposureRoi = GetAutoExposureRoiFromImageRoi(activeCamera);
                if (!exposureRoi.IsEmpty)
                {
                    ConvertAutoExposureRoiToAutofocusRoi(
                        AutofocusParameters, activeCamera, exposureRoi);
                }
            }
        }

        /// <summary>
        /// Inverse of AdjustImageRoi: the image offset is added and the sum is multiplied by scale,
        /// so with scale 2 the element (200, 100, 300, 200) becomes (400, 200, 600, 400). Empty
        /// comes back only when no camera is given. The parameter hides the field of the same name.
        /// </summary>
        private Rect GetAutoExposureRoiFromImageRoi(Camera activeCamera)
        {
            if (activeCamera != null)
            {
                var liveImageRect = activeCamera.ImageRectangle;
                if (isLiveRunning)
                {
                    liveImageRect = activeCamera.LiveImageRectangle;
                }

                // Calculate ratio according to the current camera frame,
                // and set a default image ROI if the ratio is not available.
                var scale = (liveImageRect.Width < double.Epsilon || activeCamera.LiveFrame.Width < double.Epsilon) ? 1.0 : activeCamera.LiveFrame.Width / liveImageRect.Width;

                var autoExposureRoi = new Rect((liveImageRect.Left + RoiElement.Left) * scale,
                    (liveImageRect.Top + RoiElement.Top) * scale, RoiElement.Width * scale, RoiElement.Height * scale);

                return autoExposureRoi;
            }

            return Rect.Empty;
        }

        /// <summary>
        /// Tells the overlay's view whether the focus ROI is shown; without an overlay or view
        /// nothing happens.
        /// </summary>
        private void SetFocusRoiVisible(bool visible)
        {
            if (Overlay != null && Overlay.View != null)
            {
                Overlay.View.IsFocusRoiVisible = visible;
            }
        }

        private void OnActiveCameraPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Frame, live speed and binning change the image geometry, so the element is
            // recomputed from the camera's exposure rectangle, which is kept in camera pixels.
            if (e.PropertyName.Equals("FrameRectangle", StringComparison.Ordinal)
                || e.PropertyName.Equals("LiveSpeed", StringComparison.Ordinal)
                || e.PropertyName.Equals("BinningSize", StringComparison.Ordinal))
            {
                ReinitializeImageRoiFromAutoExposure();
            }
        }

        private void OnAutofocusParametersPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("UseAcquisitionROI", StringComparison.Ordinal))
            {
                if (AutofocusParameters != null)
                {
                    // The view's visibility is the inverse of UseAcquisitionROI, matching the rule
                    // set in Initialize.
                    SetFocusRoiVisible(!AutofocusParameters.UseAcquisitionROI);
                }
            }
        }

        private void OnRoiElementManipulatorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var targetManipul = sender as GraphicManipulator;
            if (targetManipul == null)
            {
                return;
            }

            if (e.PropertyName.Equals("IsStateChanged", StringComparison.Ordinal))
            {
                // Reacts only when the flag turns true after a user edit, then clears it so the
                // next edit raises it again; the change back to false is ignored here.
                if (targetManipul.IsStateChanged)
                {
                    ConvertImageRoiToAutoExposureRoi();
                    ContertImageRoiToAutofocusRoi();
                    targetManipul.IsStateChanged = false;
                }
            }
        }

        private void RegisterExperimentViewModelEvents()
        {
            // Which experiment view model to follow is chosen by the DataContext name of the left
            // tool area's current tab; no tab or an empty name leaves all subscriptions unchanged.
            var leftButtonAreaTab = ConfigurationManager.Instance.UIConfiguration.LeftToolArea.CurrentItem;
            if (leftButtonAreaTab == null || string.IsNullOrEmpty(leftButtonAreaTab.DataContext as string))
            {
                return;
            }

            if (string.Equals(leftButtonAreaTab.DataContext as string, "ImmediateExperimentViewModel", StringComparison.Ordinal))
            {
                // Unregister TransactedExperiment events
                UnregisterTransactedExperimentViewModelEvents();

                var dataProvider = ObjectNamespaceDictionary.Instance["ImmediateExperimentViewModel"] as ObjectDataProvider;
                if (dataProvider != null)
                {
                    var immediateExperimentViewModel = dataProvider.Data as ImmediateExperimentViewModel;
                    if (immediateExperimentViewModel != null)
                    {
                        // Running flags are copied at registration so conversions are correct
                        // before the first change event arrives.
                        isLiveRunning = immediateExperimentViewModel.IsLiveRunning;
                        isContinueRunning = immediateExperimentViewModel.IsContinuousRunning;
                        immediateExperimentViewModel.PropertyChanged -= OnImmediateExperimentViewModelPropertyChanged;
                        immediateExperimentViewModel.PropertyChanged += OnImmediateExperimentViewModelPropertyChanged;
                    }
                }
            }
            else if (string.Equals(leftButtonAreaTab.DataContext as string, "TransactedExperimentViewModel", StringComparison.Ordinal))
            {
                // Unregister ImmediateExperiment events
                UnregisterImmediateExperimentViewModelEvents();

                var dataProvider = ObjectNamespaceDictionary.Instance["TransactedExperimentViewModel"] as ObjectDataProvider;
                if (dataProvider != null)
                {
                    var transactedExperimentViewModel = dataProvider.Data as TransactedExperimentViewModel;
                    if (transactedExperimentViewModel != null)
                    {
                        isLiveRunning = transactedExperimentViewModel.IsLiveRunning;
                        isContinueRunning = transactedExperimentViewModel.IsContinuousRunning;
                        transactedExperimentViewModel.PropertyChanged -= OnTransactedExperimentViewModelPropertyChanged;
                        transactedExperimentViewModel.PropertyChanged += OnTransactedExperimentViewModelPropertyChanged;

                        // The acquisition-mode view model is also watched so a change of selected
                        // imaging device replaces ActiveCamera.
                        if (transactedExperimentViewModel.AcquisitionModeViewModel != null)
                        {
                            transactedExperimentViewModel.AcquisitionModeViewModel.PropertyChanged -= OnAcquisitionModeViewModelPropertyChanged;
                            transactedExperimentViewModel.AcquisitionModeViewModel.PropertyChanged += OnAcquisitionModeViewModelPropertyChanged;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same tab lookup as registration, so it only unsubscribes the kind the current
        /// tab names.
        /// </summary>
        private void UnregisterExperimentViewModelEvents()
        {
            var leftButtonAreaTab = ConfigurationManager.Instance.UIConfiguration.LeftToolArea.CurrentItem;
            if (leftButtonAreaTab == null || string.IsNullOrEmpty(leftButtonAreaTab.DataContext as string))
            {
                return;
            }

            if (string.Equals(leftButtonAreaTab.DataContext as string, "ImmediateExperimentViewModel", StringComparison.Ordinal))
            {
                // Unregister ImmediateExperiment events
                UnregisterImmediateExperimentViewModelEvents();
            }
            else if (string.Equals(leftButtonAreaTab.DataContext as string, "TransactedExperimentViewModel", StringComparison.Ordinal))
            {
                // Unregister TransactedExperiment events
                UnregisterTransactedExperimentViewModelEvents();
            }
        }

        private void SetCameraAndAutofocusParameters()
        {
            // Chooses the camera and autofocus parameters from the current tab. With no tab they
            // come from the microscope's software autofocus device and the device manager's
            // CameraOnly. A tab with an empty DataContext sets nothing.
            var leftButtonAreaTab = ConfigurationManager.Instance.UIConfiguration.LeftToolArea.CurrentItem;

            if (leftButtonAreaTab == null)
            {
                if (Microscope.Instance != null)
                {
                    var softAutofocus = Microscope.Instance.GetDeviceByType(typeof(SoftwareAutofocus)) as SoftwareAutofocus;
                    if (softAutofocus != null)
                    {
                        AutofocusParameters = softAutofocus.AutofocusParameters;
                    }

                    ActiveCamera = AcquisitionDeviceManager.Instance.CameraOnly;
                }
            }
            else if (!string.IsNullOrEmpty(leftButtonAreaTab.DataContext as string))
            {
                if (string.Equals(leftButtonAreaTab.DataContext as string, "ImmediateExperimentViewModel", StringComparison.Ordinal))
                {
                    var dataProvider = ObjectNamespaceDictionary.Instance["ImmediateExperimentViewModel"] as ObjectDataProvider;
                    if (dataProvider != null)
                    {
                        var immediateExperimentViewModel = dataProvider.Data as ImmediateExperimentViewModel;
                        if (immediateExperimentViewModel != null)
                        {
                            isLiveRunning = immediateExperimentViewModel.IsLiveRunning;
                            isContinueRunning = immediateExperimentViewModel.IsContinuousRunning;

                            if (immediateExperimentViewModel.AutofocusViewModel != null)
                            {
                                // AutofocusParameters is assigned before ActiveCamera, whose
                                // setter immediately rebuilds the image ROI; its events are only
                                // subscribed later by Initialize.
                                AutofocusParameters = immediateExperimentViewModel.AutofocusViewModel.SoftwareAutofocusSetup;
                            }

                            ActiveCamera = GetCurrentCamera(immediateExperimentViewModel);
                        }
                    }
                }
                else if (string.Equals(leftButtonAreaTab.DataContext as string, "TransactedExperimentViewModel", StringComparison.Ordinal))
                {
                    var dataProvider = ObjectNamespaceDictionary.Instance["TransactedExperimentViewModel"] as ObjectDataProvider;
                    if (dataProvider != null)
                    {
                        var transactedExperimentViewModel = dataProvider.Data as TransactedExperimentViewModel;
                        if (transactedExperimentViewModel != null)
                        {
                            isLiveRunning = transactedExperimentViewModel.IsLiveRunning;
                            isContinueRunning = transactedExperimentViewModel.IsContinuousRunning;

                            if (transactedExperimentViewModel.AutofocusViewModel != null)
                            {
                                AutofocusParameters = transactedExperimentViewModel.AutofocusViewModel.SoftwareAutofocusSetup;
                            }

                            if (transactedExperimentViewModel.AcquisitionModeViewModel != null)
                            {
                                var imagingDevice = transactedExperimentViewModel.AcquisitionModeViewModel.GetImagingDevice(
                                    transactedExperimentViewModel.AcquisitionModeViewModel.SelectedImagingDevice);
                                // ActiveCamera is replaced only when the selected device is a
                                // camera; otherwise the previous camera stays.
                                if (imagingDevice is Camera)
                                {
                                    ActiveCamera = imagingDevice as Camera;
                                }
                            }
                        }
                    }
                }
            }
        }

        private void OnTransactedExperimentViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Run start and stop refresh both flags; while live or continuous runs, the element is
            // recomputed on the live rectangle and added, and once both stop it is removed from
            // the layer.
            if (e.PropertyName.Equals("IsExperimentRunning"))
            {
                var transactedVM = sender as TransactedExperimentViewModel;
                if (transactedVM != null)
                {
                    isLiveRunning = transactedVM.IsLiveRunning;
                    isContinueRunning = transactedVM.IsContinuousRunning;
                    if (isLiveRunning || isContinueRunning)
                    {
                        ReinitializeImageRoiFromAutoExposure();
                        AddRoiElementInLayer();
                    }
                    else
                    {
                        RemoveRoiElementFromLayer();
                    }
                }
            }
        }

        private void OnAcquisitionModeViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("SelectedImagingDevice", StringComparison.Ordinal))
            {
                // The sender is the acquisition-mode view model; a selection that is not a camera
                // sets ActiveCamera to null.
                ActiveCamera = GetCurrentCamera(sender);
            }
        }

        private void OnImmediateExperimentViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("SelectedImagingDevice", StringComparison.Ordinal))
            {
                // A selection that matches no camera sets ActiveCamera to null, which unsubscribes
                // the old camera.
                ActiveCamera = GetCurrentCamera(sender);
            }
            else if (e.PropertyName.Equals("IsContinuousRunning", StringComparison.Ordinal) ||
                e.PropertyName.Equals("IsLiveRunning", StringComparison.Ordinal))
            {
                var immediateVM = sender as ImmediateExperimentViewModel;
                if (immediateVM != null)
                {
                    isContinueRunning = immediateVM.IsContinuousRunning;
                    isLiveRunning = immediateVM.IsLiveRunning;
                    if (isContinueRunning || isLiveRunning)
                    {
                        // Recomputing before adding puts the element on the live image base that
                        // this run now uses.
                        ReinitializeImageRoiFromAutoExposure();
                        AddRoiElementInLayer();
                    }
                    else
                    {
                        RemoveRoiElementFromLayer();
                    }
                }
            }
        }

        /// <summary>
        /// Subscribes the new camera and aligns the element with its exposure rectangle, keeping
        /// any element that already has a size.
        /// </summary>
        private void OnActiveCameraChanged()
        {
            RegisterCameraPropertyChangedEvents();
            InitializeImageRoi();
        }

        /// <summary>
        /// Immediate view models are resolved by matching camera ComponentId against
        /// SelectedImagingDevice in the shared device list, returning the first match.
        /// Acquisition-mode view models resolve through GetImagingDevice. Any other sender, or a
        /// device that is not a camera, gives null.
        /// </summary>
        private Camera GetCurrentCamera(object viewModel)
        {
            var immediateExperimentViewModel = viewModel as ImmediateExperimentViewModel;
            if (immediateExperimentViewModel != null)
            {
                if (ImmediateExperimentViewModel.ImagingDevices != null)
                {
                    foreach (var cam in ImmediateExperimentViewModel.ImagingDevices.OfType<Camera>())
                    {
                        if (cam.ComponentId == immediateExperimentViewModel.SelectedImagingDevice)
                        {
                            return cam;
                        }
                    }
                }
            }
            else
            {
                var acquisitionModeViewModel = viewModel as AcquisitionModeViewModel;
                if (acquisitionModeViewModel != null)
                {
                    var imagingDevice = acquisitionModeViewModel.GetImagingDevice(acquisitionModeViewModel.SelectedImagingDevice);
                    return imagingDevice as Camera;
                }
            }

            return null;
        }

        private void UnregisterImmediateExperimentViewModelEvents()
        {
            var dataProvider = ObjectNamespaceDictionary.Instance["ImmediateExperimentViewModel"] as ObjectDataProvider;
            if (dataProvider != null)
            {
                var immediateExperimentViewModel = dataProvider.Data as ImmediateExperimentViewModel;
                if (immediateExperimentViewModel != null)
                {
                    immediateExperimentViewModel.PropertyChanged -= OnImmediateExperimentViewModelPropertyChanged;
                }
            }
        }

        /// <summary>
        /// The key is checked before lookup, and the acquisition-mode subscription is removed along
        /// with the experiment one.
        /// </summary>
        private void UnregisterTransactedExperimentViewModelEvents()
        {
            if (ObjectNamespaceDictionary.Instance.ContainsKey("TransactedExperimentViewModel"))
            {
                var dataProvider = ObjectNamespaceDictionary.Instance["TransactedExperimentViewModel"] as ObjectDataProvider;
                if (dataProvider != null)
                {
                    var transactedExperimentViewModel = dataProvider.Data as TransactedExperimentViewModel;
                    if (transactedExperimentViewModel != null)
                    {
                        transactedExperimentViewModel.PropertyChanged -= OnTransactedExperimentViewModelPropertyChanged;
                        if (transactedExperimentViewModel.AcquisitionModeViewModel != null)
                        {
                            transactedExperimentViewModel.AcquisitionModeViewModel.PropertyChanged -= OnAcquisitionModeViewModelPropertyChanged;
                        }
                    }
                }
            }
        }
    }
}
