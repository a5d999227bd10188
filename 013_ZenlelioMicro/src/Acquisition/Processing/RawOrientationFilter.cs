namespace Zenlelio.Micro.Acquisition.Processing
{
    using System;
    using System.Threading;

    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Cameras.Primitives;
    using Zenlelio.Micro.Diagnostics;
    using CyriTix;
    using Zenlelio.Micro.Processing.Primitives;

    [PlugIn(typeof(IProcessingFilter))]
    public class RawOrientationFilter : TransformProcessingFilterBase
    {
        private static ILog2 log = Log4NetWrapper.GetLogger(typeof(RawOrientationFilter));

        /// <summary>
        /// Holds its type's default value until the property is set.
        /// </summary>
        private ImageOrientation imageOrientation;

        public RawOrientationFilter(string filterName)
            : base(filterName) 
        { 
        }

        public ImageOrientation ImageOrientation
        {
            get { return imageOrientation; }
            set { imageOrientation = value; }
        }

        protected override void Process(IProcessingItem item, CancellationToken token)
        {
            if (!(item is ICameraProcessingItem))
            {
                throw new NotImplementedException("RawOrientationFilter cannot currently deal with non-CameraImageStream data.");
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

                // Unlike the history-writing filters, this step adds no history entry.
                camera.Image.RealizeOrientation(ImageOrientation);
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
