/*
 * Subtracts a camera black reference from each camera image before passing it on. The reference,
 * sensor geometry, exposure time, optional linear gain and statistics flag arrive through
 * properties and are read each time Process runs. For each item Process checks that geometry and
 * reference are set, locks the image, sets the reference's correction frame from the geometry's
 * frame and binning, then corrects the image in place. Once the lock is taken, the image is
 * unlocked and delivered downstream whether correction succeeds or fails.
 */
namespace Zenlelio.Micro.Acquisition.Processing
{
    using System;
    using System.Threading;

    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Cameras.Primitives;
    using Zenlelio.Micro.Diagnostics;
    using Zenlelio.Micro.Devices;
    using CyriTix;
    using Zenlelio.Micro.Win32;

    [PlugIn(typeof(IProcessingFilter))]
    public class RawBlackReferenceFilter : TransformProcessingFilterBase
    {
        private static ILog2 log = Log4NetWrapper.GetLogger(typeof(RawBlackReferenceFilter));

        private CameraBlackReference blackReference;

        private CameraGeometry geometry;

        /// <summary>
        /// The gain is used only while this flag is true, and UseLinearGain always sets both
        /// together.
        /// </summary>
        private bool linearGainEnabled = false;

        private double linearGain = 1.0;

        /// <summary>
        /// Passed to every CorrectImage call and stays at 0 until ExposureTime is set.
        /// </summary>
        private double exposureTime;

        private bool logStatistics;

        public RawBlackReferenceFilter(string filterName)
            : base(filterName) 
        { 
        }

        public CameraBlackReference BlackReference
        {
            get { return blackReference; }
            set { blackReference = value; }
        }

        public bool LogStatistics
        {
            set { logStatistics = value; }
        }

        public CameraGeometry Geometry
        {
            get { return geometry; }
            set { geometry = value; }
        }

        public double ExposureTime
        {
            set { exposureTime = value; }
        }

        /// <summary>
        /// Passing enable as false keeps the stored gain, but Process then calls the CorrectImage
        /// overload that takes no gain.
        /// </summary>
        public void UseLinearGain(double gain, bool enable)
        {
            linearGain = gain;
            linearGainEnabled = enable;
        }

        protected override void Process(IProcessingItem item, CancellationToken token)
        {
            if (!(item is ICameraProcessingItem))
            {
                throw new NotImplementedException("RawBlackReferenceFilter cannot currently deal with non-CameraImageStream data.");
            }
            ICameraProcessingItem camera = item as ICameraProcessingItem;

            token.ThrowIfCancellationRequested();

            // Both null checks run before the early return, so each missing setting gets its own
            // log entry.
            bool logged = false;

            if (geometry == null)
            {
                log.Error("Geometry is <null>");
                logged = true;
            }

            if (blackReference == null)
            {
                log.Error("BlackReference is <null>");
                logged = true;
            }

            // Inactive or not configured: send the data on to the next 
            // filter without locking it.
            if (!IsActive || logged)
            {
                DeliverDownStream(camera);
                return;
            }

            // Update runs outside the try, so an exception from it propagates and the item is
            // neither locked nor delivered.
            Update();

            try
            {
                camera.Lock();

                var frame = NativeMethods.RECT.FromRect(geometry.CameraFrame);
                var hBin = (int)geometry.CameraBinning.Width;
                var vBin = (int)geometry.CameraBinning.Height;

                // The correction frame is set from the current frame and binning before each
                // correction; with 2x2 binning hBin and vBin are both 2.
                var error = blackReference.SetCorrectionFrame(frame.Int32Rect(), hBin, vBin);

                if (error != BlackReferenceError.Success)
                {
                    // This throw lands in the catch below, so a frame error is only logged and the
                    // image goes downstream uncorrected.
                    throw new Exception(error.ToString());
                }
                
                // Copied onto the reference before each correction, so a change to LogStatistics
                // takes effect on the next item.
                blackReference.LogStatistics = logStatistics;

                if (linearGainEnabled)
                {
                    error = blackReference.CorrectImage(camera.Image, exposureTime, linearGain);
                }
                else
                {
                    error = blackReference.CorrectImage(camera.Image, exposureTime);
                }

                // A correction failure is only logged; the image is still delivered.
                if (error != BlackReferenceError.Success)
                {
                    log.ErrorFormat("BlackReference error : {0}", error.ToString());
                }
            }
            catch (Exception x)
            {
                log.ErrorFormat("Process - caught and ignored exception {0}", x.Message);
            }
            finally
            {
                camera.Unlock();
                DeliverDownStream(camera);
            }
        }
    }
}
