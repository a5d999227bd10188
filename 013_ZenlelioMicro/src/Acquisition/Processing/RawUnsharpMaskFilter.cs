namespace Zenlelio.Micro.Acquisition.Processing
{
    using System;
    using System.Threading;

    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Cameras.Primitives;
    using Zenlelio.Micro.Diagnostics;
    using Zenlelio.Micro.Processing.Primitives;

    [PlugIn(typeof(IProcessingFilter))]
    public class RawUnsharpMaskFilter : TransformProcessingFilterBase
    {
        private static ILog2 log = Log4NetWrapper.GetLogger(typeof(RawUnsharpMaskFilter));

        /// <summary>
        /// Created once and never replaced, so settings made through UnsharpMask carry over to
        /// every later item.
        /// </summary>
        private UnsharpMask2d unsharpMask = new UnsharpMask2d();

        public RawUnsharpMaskFilter(string filterName)
            : base(filterName) 
        { 
        }

        public UnsharpMask2d UnsharpMask
        {
            get { return unsharpMask; }
        }

        protected override void Process(IProcessingItem item, CancellationToken token)
        {
            if (!(item is ICameraProcessingItem))
            {
                throw new NotImplementedException("RawUnsharpMaskFilter cannot currently deal with non-CameraImageStream data.");
            }
            ICameraProcessingItem camera = item as ICameraProcessingItem;

            token.ThrowIfCancellationRequested();

            if (!IsActive)
            {
                DeliverDownStream(camera);
                return;
            }

            // The lock is taken before the try, so an exception from Lock propagates and the item
            // is not delivered.
            camera.Lock();
            try
            {
                Update();
                unsharpMask.Input = camera.Image.Image2d;
                unsharpMask.Output = camera.Image.Image2d;
                // Input and Output are the same image, so the mask works in place and the item
                // carries the sharpened result downstream.
                unsharpMask.PerformInPlace = true;

                unsharpMask.Execute();

                // Reached only when Execute did not throw.
                camera.Image.AddToHistory("Applied unsharp mask function");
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
