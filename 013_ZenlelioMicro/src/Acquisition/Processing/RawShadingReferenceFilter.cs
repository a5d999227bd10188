namespace Zenlelio.Micro.Acquisition.Processing
{
    using System;
    using System.Threading;

    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Cameras.Primitives;
    using Zenlelio.Micro.Devices;
    using Zenlelio.Micro.Diagnostics;
    using Zenlelio.Micro.Win32;

    [PlugIn(typeof(IProcessingFilter))]
    public class RawShadingReferenceFilter : TransformProcessingFilterBase
    {
        private static ILog2 log = Log4NetWrapper.GetLogger(typeof(RawShadingReferenceFilter));

        private CameraShadingReference shadingReference;
        private CameraGeometry geometry;
        private bool logStatistics;

        public RawShadingReferenceFilter(string filterName)
            : base(filterName) 
        { 
        }

        public bool LogStatistics
        {
            set { logStatistics = value; }
        }

        public CameraShadingReference ShadingReference
        {
            get { return shadingReference; }
            set { shadingReference = value; }
        }

        public CameraGeometry Geometry
        {
            get { return geometry; }
            set { geometry = value; }
        }

        protected override void Process(IProcessingItem item, CancellationToken token)
        {
            if (!(item is ICameraProcessingItem))
            {
                throw new NotImplementedException("RawShadingReferenceFilter cannot currently deal with non-CameraImageStream data.");
            }
            ICameraProcessingItem camera = item as ICameraProcessingItem;

            token.ThrowIfCancellationRequested();

            // Both null checks run before the early return, so each missing setting is logged
            // separately.
            bool logged = false;

            if (geometry == null)
            {
                log.Error("Geometry is <null>");
                logged = true;
            }

            if (shadingReference == null)
            {
                log.Error("ShadingReference is <null>");
                logged = true;
            }

            // Inactive or not configured: send the data on to the next 
            // filter without locking it.
            if (!IsActive || logged)
            {
                DeliverDownStream(camera);
                return;
            }

            try
            {
                // Update sits inside the try here, so its failures are caught and logged and the
                // item is still delivered.
                Update();
                camera.Lock();

                var frame = NativeMethods.RECT.FromRect(geometry.CameraFrame);
                var hBin = (int)geometry.CameraBinning.Width;
                var vBin = (int)geometry.CameraBinning.Height;

                var error = shadingReference.SetCorrectionFrame(frame.Int32Rect(), hBin, vBin);

                // CorrectImage runs only if the frame was set, so error holds the result of
                // whichever step failed first and one log line covers both.
                if (error == ShadingReferenceError.Success)
                {
                    shadingReference.LogStatistics = logStatistics;
                    error = shadingReference.CorrectImage(camera.Image);
                }

                if (error != ShadingReferenceError.Success)
                {
                    log.ErrorFormat("ShadingReference error : {0}", error.ToString());
                }
            }
            catch (Exception x)
            {
                // Prefixes the message with this filter's ToString, so the log shows which
                // instance failed.
                log.ErrorFormat("{0}.Process - caught and ignored exception {1}", this.ToString(), x.Message);
            }
            finally
            {
                camera.Unlock();
                DeliverDownStream(camera);
            }
        }
    }
}
