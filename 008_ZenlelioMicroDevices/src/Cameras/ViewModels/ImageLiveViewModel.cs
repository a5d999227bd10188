/*
 * Backs a live image viewer for single-channel image documents. It keeps the view's scaling in
 * step with either the scaling manager or the camera feeding the live document, toggles a
 * crosshair graphic in the document's Preview layers, and turns clicks or page steps in the view
 * into relative moves of the motorized XY stage. OnActivated picks the scaling source and
 * subscribes to it, OnDeactivated drops every subscription, and the event handlers reapply scaling
 * through one shared method that writes it to both viewer and document. Stage moves convert pixel
 * offsets to micrometers with that same scaling, so no move happens until a distance scaling is
 * set for X and Y.
 */
using System.Windows;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.ViewModels;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Cameras.ViewModels
{
    [DataContextEntry("ImageLiveViewModel")]
    public class ImageLiveViewModel : Image2dViewModel
    {
        /// <summary>
        /// Marks the viewer as the ImageLive subtype before any document is attached.
        /// </summary>
        public ImageLiveViewModel()
        {
            SetViewerSubType("ImageLive");
            EnabledTools = string.Empty;
        }

        /// <summary>
        /// Reads and writes the Visibility of the first CrossHairsGraphics found in the document's
        /// Preview layers. isCrosshairVisible is used only when there is no image document, no
        /// Preview layer or no crosshair.
        /// </summary>
        public bool IsCrosshairVisible
        {
            get
            {
                var imageDocument = Data as ImageDocument;
                if (imageDocument == null)
                    return isCrosshairVisible;

                var layers = imageDocument.Metadata.Layers.FindLayers("Preview");
                if (layers == null)
                    return isCrosshairVisible;

                foreach (var graphicLayer in layers)
                {
                    foreach (var ge in graphicLayer.Elements)
                    {
                        // The exact type comparison skips classes derived from CrossHairsGraphics.
                        if (ge.GetType() != typeof(CrossHairsGraphics))
                            continue;

                        // Returns on the first crosshair, so crosshairs in later elements or
                        // layers are not consulted.
                        return ge.Visibility == Visibility.Visible;
                    }
                }

                return isCrosshairVisible;
            }
            set
            {
                var imageDocument = Data as ImageDocument;
                if (imageDocument != null)
                {
                    var layers = imageDocument.Metadata.Layers.FindLayers("Preview");
                    if (layers != null)
                    {
                        var found = false;

                        foreach (var graphicLayer in layers)
                        {
                            foreach (var ge in graphicLayer.Elements)
                            {
                                if (ge.GetType() != typeof(CrossHairsGraphics))
                                    continue;

                                ge.Visibility = value ? Visibility.Visible : Visibility.Hidden;
                                // Only the first crosshair is changed, the same one the getter
                                // reads; found also breaks out of the outer layer loop.
                                found = true;
                                break;
                            }

                            if (found)
                                break;
                        }
                    }
                }

                // The cached value and the change notification are updated even when no crosshair
                // was found, so the getter's fallback returns what was last set.
                isCrosshairVisible = value;
                OnPropertyChanged("IsCrosshairVisible");
            }
        }

        /// <summary>
        /// Accepts only image documents whose bounds are not multi-channel; null or any other
        /// document type yields false.
        /// </summary>
        public static bool SupportsDocument(DocumentBase document)
        {
            var imageDocument = document as ImageDocument;
            if (imageDocument == null)
                return false;

            return !imageDocument.Bounds.IsMultiChannel;
        }

        /// <summary>
        /// Uses the same checks as TryMoveStageByOffset: the microscope exists and is initialized,
        /// and a Stage at location MTBStage is alive and XY-motorized. When any check fails, move
        /// requests are silently ignored, so callers can test this first.
        /// </summary>
        internal bool CanMoveStage()
        {
            if (Microscope.Instance != null && DeviceManager.Instance.IsMicroscopeInitialized)
            {
                var stage = Microscope.Instance.GetDeviceByLocation("MTBStage") as Stage;
                if (stage != null && stage.IsAlive && stage.Configuration.Motorization == DeviceConfiguration.MotorizationMode.XYMotorized)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Moves so that the given point becomes the view center. Example: viewport X=100, Y=50,
        /// width 800, height 600 gives center (500, 350); a point at (600, 300) gives an offset of
        /// (100, -50) pixels.
        /// </summary>
        internal void TryMoveStageToPosition(double positionInPixelX, double positionInPixelY)
        {
            var imageViewport = Viewport;
            var viewportCenterX = imageViewport.X + imageViewport.Width * 0.5;
            var viewportCenterY = imageViewport.Y + imageViewport.Height * 0.5;
            var offsetInPixelX = positionInPixelX - viewportCenterX;
            var offsetInPixelY = positionInPixelY - viewportCenterY;
            TryMoveStageByOffset(offsetInPixelX, offsetInPixelY);
        }

        internal void TryMoveStageByViewport(StageMoveDirection moveDirection, double viewportFactor)
        {
            // Viewport factor is 0.5 for one half screen, 1.0 for one full screen
            var factorX = Viewport.Width * viewportFactor;
            // Example: with an 800 by 600 viewport, factor 0.5 and LeftTop, the offsets become
            // (-400, -300) pixels.
            var factorY = Viewport.Height * viewportFactor;
            double offsetInPixelX = 0;
            double offsetInPixelY = 0;

            // A direction not handled here leaves both offsets at 0, which TryMoveStageByOffset
            // then skips because 0 is not above StageEpsilon.
            switch (moveDirection)
            {
                case StageMoveDirection.Left:
                    offsetInPixelX = -factorX;
                    break;
                case StageMoveDirection.Right:
                    offsetInPixelX = factorX;
                    break;
                case StageMoveDirection.Top:
                    offsetInPixelY = -factorY;
                    break;
                case StageMoveDirection.Bottom:
                    offsetInPixelY = factorY;
                    break;
                case StageMoveDirection.LeftTop:
                    offsetInPixelX = -factorX;
                    offsetInPixelY = -factorY;
                    break;
                case StageMoveDirection.RightTop:
                    offsetInPixelX = factorX;
                    offsetInPixelY = -factorY;
                    break;
                case StageMoveDirection.LeftBottom:
                    offsetInPixelX = -factorX;
                    offsetInPixelY = factorY;
                    break;
                case StageMoveDirection.RightBottom:
                    offsetInPixelX = factorX;
                    offsetInPixelY = factorY;
                    break;
            }

            TryMoveStageByOffset(offsetInPixelX, offsetInPixelY);
        }

        protected override void OnActivated()
        {
            base.OnActivated();

            // Subscribe to changes in the ScalingManager
            // The 'old' camera is not needed/not used in this case. when
            // subscribing to the camera event, it could be added twice, so
            // always remove the subscription before doing it again
            LiMiScalingManager.Instance.PropertyChanged -= ScalingService_PropertyChanged;
            // Drops the handler from the camera kept from the last activation; if the scaling
            // manager branch is taken below, that camera stays unsubscribed.
            if (currentLiveCamera != null)
            {
                currentLiveCamera.PropertyChanged -= CurrentLiveCamera_PropertyChanged;
            }

            // Update from ScalingManager if LE is currently used
            if (LiMiScalingManager.Instance.IsLEScaling)
            {
                // Scaling is applied once right away and again on every ActiveScaling change;
                // removing before adding keeps exactly one subscription.
                SetScalingFromScalingService();
                LiMiScalingManager.Instance.PropertyChanged -= ScalingService_PropertyChanged;
                LiMiScalingManager.Instance.PropertyChanged += ScalingService_PropertyChanged;
            }
            else
            {
                // Otherwise update from camera (conversion like in LiveImageDocument.GetScaling())
                var liveDocument = Data as LiveImageDocument;
                if (liveDocument != null)
                {
                    // The camera is found through the live document's primary owner id. If that
                    // device is not a Camera, currentLiveCamera becomes null and scaling is not
                    // set from any camera.
                    currentLiveCamera = Microscope.Instance.GetDeviceByLocation(liveDocument.OwnerCameraId.Primary) as Camera;
                    if (currentLiveCamera != null)
                    {
                        SetScalingFromCurrentLiveCamera();
                        currentLiveCamera.PropertyChanged -= CurrentLiveCamera_PropertyChanged;
                        currentLiveCamera.PropertyChanged += CurrentLiveCamera_PropertyChanged;
                    }
                }
            }
        }

        protected override void OnDeactivated()
        {
            // Always unsubscribe here, no matter if LE is active or not.
            // If not, OnActivation() would be called multiple times/client...
            base.OnDeactivated();
            LiMiScalingManager.Instance.PropertyChanged -= ScalingService_PropertyChanged;
            if (currentLiveCamera != null)
            {
                currentLiveCamera.PropertyChanged -= CurrentLiveCamera_PropertyChanged;
            }
        }

        private void ScalingService_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // All other property changes of the scaling manager are ignored.
            if (e.PropertyName == "ActiveScaling")
            {
                SetScalingFromScalingService();
            }
        }

        private void CurrentLiveCamera_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Update scaling from any changes of the camera optics.
            // This corresponds to the conversion used when SRS is active, see LiveImageDocument.GetScaling()
            if (e.PropertyName == "TotalMagnification" || e.PropertyName == "LiveImagePixelDistances")
            {
                SetScalingFromCurrentLiveCamera();
            }
        }

        private void SetScalingFromScalingService()
        {
            SetScalingInViewerAndDocument(LiMiScalingManager.Instance.ActiveScaling, "SetScalingFromScalingService()");
        }

        private void SetScalingFromCurrentLiveCamera()
        {
            // GetScalingForLiveFromCamera derives the live scaling from the camera kept in
            // currentLiveCamera.
            var scaling = LiMiScalingManager.GetScalingForLiveFromCamera(currentLiveCamera);
            SetScalingInViewerAndDocument(scaling, "SetScalingFromCurrentLiveCamera()");
        }

        private void SetScalingInViewerAndDocument(Scaling scaling, string methodName)
        {
            // The viewer scaling is set first and the same object is then written into the live
            // document's metadata, so stage moves, logging and the document agree; for other
            // document types only the viewer changes.
            Scaling = scaling;

            var liveDocument = Data as LiveImageDocument;
            if (liveDocument != null)
            {
                liveDocument.Metadata.Scaling = Scaling;
            }

            // The scaling lookups for the log message run only when debug logging is enabled.
            if (log.IsDebugEnabled)
            {
                LogCurrentScaling(methodName);
            }
        }

        /// <summary>
        /// Offsets are added to the stage's measured ActualPosition on each axis, not to an earlier
        /// target. Example: with 0.5 µm per pixel, 100 pixels give a 50 µm move, while 3 pixels
        /// give 1.5 µm, which is not above StageEpsilon, so that axis stays put.
        /// </summary>
        private void TryMoveStageByOffset(double offsetInPixelX, double offsetInPixelY)
        {
            if (Microscope.Instance != null && DeviceManager.Instance.IsMicroscopeInitialized)
            {
                var stage = Microscope.Instance.GetDeviceByLocation("MTBStage") as Stage;
                if (stage != null && stage.IsAlive && stage.Configuration.Motorization == DeviceConfiguration.MotorizationMode.XYMotorized)
                {
                    // Sign is always exactly opposite ie. it looks as if the stage moved the whole scene and not the camera.
                    // Needed units are micrometers, so we have to convert the offsets...
                    var distanceX = Scaling[ImageDimension.X] as DistanceUnitItem;
                    var distanceY = Scaling[ImageDimension.Y] as DistanceUnitItem;
                    // Both axes need a distance unit; otherwise nothing moves and only a warning
                    // is logged.
                    if (distanceX == null || distanceY == null)
                    {
                        log.Warn("TryMoveStageByOffset(): The viewer/document does not contain a valid scaling.");
                        return;
                    }

                    // Calculate distance of one pixel in x and y direction in micrometers
                    var pixelDistanceXInMicrometers = distanceX.TotalMicrometers;
                    var pixelDistanceYInMicrometers = distanceY.TotalMicrometers;

                    // Calculate the complete offset in micrometers that is needed for moving
                    var offsetInMicrometerX = pixelDistanceXInMicrometers * offsetInPixelX;
                    var offsetInMicrometerY = pixelDistanceYInMicrometers * offsetInPixelY;

                    // stageChanged makes sure Apply is called only when at least one axis got a
                    // new target.
                    var stageChanged = false;

                    // Do only move if the offset is larger than epsilon (otherwise the commands to the hardware could be too small which would waste everyones time...)
                    if (System.Math.Abs(offsetInMicrometerX) > StageEpsilon)
                    {
                        stage.PositionX = stage.ActualPositionX + offsetInMicrometerX;
                        stageChanged = true;
                    }

                    // Do only move if the offset is larger than epsilon (otherwise the commands to the hardware could be too small which would waste everyones time...)
                    if (System.Math.Abs(offsetInMicrometerY) > StageEpsilon)
                    {
                        stage.PositionY = stage.ActualPositionY + offsetInMicrometerY;
                        stageChanged = true;
                    }

                    if (stageChanged)
                    {
                        stage.Apply(); // Do not await!
                    }
                }
            }
        }

        // Helper merhod for logging when debug is active
        private void LogCurrentScaling(string methodName)
        {
            // Reads the same X and Y entries that stage moves use, so the log shows whether a move
            // could be computed.
            var unitX = Scaling[ImageDimension.X] as DistanceUnitItem;
            var unitY = Scaling[ImageDimension.Y] as DistanceUnitItem;
            if (unitX != null && unitY != null)
            {
                log.DebugFormat("{0}: Current Scaling = {1} / {2}", methodName, unitX, unitY);
            }
            else
            {
                log.DebugFormat("{0}: The viewer/document does not contain a valid scaling.", methodName);
            }
        }

        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(ImageLiveViewModel));
        /// <summary>
        /// Measured in micrometers and compared strictly, so an offset of exactly 2 µm on an axis
        /// does not move that axis.
        /// </summary>
        private const double StageEpsilon = 2.0; // Do only move if the offset is larger than this epsilon (otherwise the commands to the hardware could be too small which would waste everyones time...)

        /// <summary>
        /// Fallback for IsCrosshairVisible when no crosshair graphic can be reached.
        /// </summary>
        private bool isCrosshairVisible;
        /// <summary>
        /// The camera whose PropertyChanged this view model subscribed to; it is kept so the same
        /// instance can be unsubscribed on the next activation or deactivation.
        /// </summary>
        private Camera currentLiveCamera;
    }
}
