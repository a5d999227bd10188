namespace Zenlelio.Micro.Acquisition.Processing
{
    using System;
    using System.Threading;

    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Cameras.Primitives;
    using Zenlelio.Micro.Diagnostics;
    using Zenlelio.Micro.Processing.Primitives;

    [PlugIn(typeof(IProcessingFilter))]
    public class RawNoiseFilter : TransformProcessingFilterBase
    {
        private static ILog2 log = Log4NetWrapper.GetLogger(typeof(RawNoiseFilter));

        /// <summary>
        /// A single instance serves every item, so a threshold set once applies to all later
        /// images.
        /// </summary>
        private RemoveNoise2d removeNoise = new RemoveNoise2d();

        public RawNoiseFilter(string filterName)
            : base(filterName) 
        { 
        }

        public double Threshold
        {
            set { removeNoise.Threshold = value; }
        }

        protected override void Process(IProcessingItem item, CancellationToken token)
        {
            if (!(item is ICameraProcessingItem))
            {
                throw new NotImplementedException("RawNoiseFilter cannot currently deal with non-CameraImageStream data.");
            }
            ICameraProcessingItem camera = item as ICameraProcessingItem;

            token.ThrowIfCancellationRequested();

            if (!IsActive)
            {
                DeliverDownStream(camera);
                return;
            }

            Update();

            // Lock is taken before the try, so the finally's Unlock runs only once the lock is
            // held; an exception from Lock propagates and the item is not delivered.
            camera.Lock();

            try
            {
                removeNoise.Input = camera.Image.Image2d;
                removeNoise.Execute();

                // Reached only when Execute did not throw.
                camera.Image.AddToHistory("Applied noise filter");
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
