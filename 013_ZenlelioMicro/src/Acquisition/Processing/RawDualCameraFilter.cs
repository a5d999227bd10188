namespace Zenlelio.Micro.Acquisition.Processing
{
    using System;
    using System.Threading;

    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Acquisition;
    using Zenlelio.Micro.Diagnostics;
    using Zenlelio.Micro.Cameras.Primitives;

    [PlugIn(typeof(IProcessingFilter))]
    public class RawDualCameraFilter : TransformProcessingFilterBase
    {
        private static ILog2 log = Log4NetWrapper.GetLogger(typeof(RawDualCameraFilter));

        DualCameraCalibration dualCameraCalibration;

        public RawDualCameraFilter(string filterName)
            : base(filterName) 
        { 
        }

        public DualCameraCalibration DualCameraCalibration
        {
            set { dualCameraCalibration = value; }
        }

        protected override void Process(IProcessingItem item, CancellationToken token)
        {
            if (!(item is ICameraProcessingItem))
            {
                throw new NotImplementedException("RawDualCameraFilter cannot currently deal with non-CameraImageStream data.");
            }
            ICameraProcessingItem camera = item as ICameraProcessingItem;

            token.ThrowIfCancellationRequested();

            if (!IsActive)
            {
                DeliverDownStream(camera);
                return;
            }

            // Update runs outside the try, so an exception from it propagates and the item is not
            // delivered.
            Update();

            try
            {
                camera.Lock();

                // Without a calibration the item is still locked and unlocked but passes through
                // unchanged.
                if (dualCameraCalibration != null)
                {
                    CameraImageStream srcImage = new CameraImageStream(camera.Image);
                    // After the swap, srcImage is the source and camera.Image, the object that
                    // goes downstream, is the target, so the calibration reads and writes separate
                    // streams.
                    srcImage.Swap(camera.Image);

                    dualCameraCalibration.PerformCalibration(srcImage, camera.Image);
                }
            }
            catch (Exception x)
            {
                // A failed calibration is only logged; the item is still delivered.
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
