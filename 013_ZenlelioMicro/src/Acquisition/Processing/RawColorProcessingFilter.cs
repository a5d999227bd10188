namespace Zenlelio.Micro.Acquisition.Processing
{
    using System;
    using System.Threading;

    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Cameras.Primitives;
    using Zenlelio.Micro.Diagnostics;

    [PlugIn(typeof(IProcessingFilter))]
    public class RawColorProcessingFilter : TransformProcessingFilterBase
    {
        private static ILog2 log = Log4NetWrapper.GetLogger(typeof(RawColorProcessingFilter));

        /// <summary>
        /// Starts as null and is passed to ConvertToProfile as it stands until InputProfile is set.
        /// </summary>
        private string inputProfile = null;

		private ColorManagement colorManagement = new ColorManagement();

        public RawColorProcessingFilter(string filterName)
            : base(filterName) 
        { 
            // Set once here, so every conversion done by this instance uses parallel processing.
            colorManagement.UseParallelProcessing = true;
        }

        public string InputProfile
        {
            get { return inputProfile; }
            set { inputProfile = value; }
        }

        /// <summary>
        /// The output profile is fixed; only InputProfile can be changed from outside.
        /// </summary>
        private string outputProfile = "*srgb";

        protected override void Process(IProcessingItem item, CancellationToken token)
        {
            if (!(item is ICameraProcessingItem))
                throw new NotImplementedException("RawColorProcessingReferenceFilter cannot currently deal with non-CameraImageStream data.");

            ICameraProcessingItem camera = item as ICameraProcessingItem;

            token.ThrowIfCancellationRequested();

            if (!IsActive)
            {
                DeliverDownStream(camera);
                return;
            }

            try
            {
                camera.Lock();

                CameraImageStream image = camera.Image;

                bool rawImageIsRGB = image.PixelType == Imaging.PixelType.Bgr24 || image.PixelType == Imaging.PixelType.Bgr48;

                // Returning inside the try still runs the finally, so non-RGB images are unlocked
                // and delivered unchanged.
                if (!rawImageIsRGB)
                    return;

                Update();
                // The history entry is written only when the conversion returns true.
                if (colorManagement.ConvertToProfile(image.Image2d, inputProfile, outputProfile))
                {
                    string message = string.Format("Performed color correction using profile \"{0}\"", inputProfile);
                    camera.Image.AddToHistory(message);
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
