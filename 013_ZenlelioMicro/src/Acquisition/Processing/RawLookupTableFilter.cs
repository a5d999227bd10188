namespace Zenlelio.Micro.Acquisition.Processing
{
    using System;
    using System.Threading;

    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Cameras.Primitives;
    using Zenlelio.Micro.Diagnostics;
    using Zenlelio.Micro.Processing.Primitives;

    [PlugIn(typeof(IProcessingFilter))]
    public class RawLookupTableFilter : TransformProcessingFilterBase
    {
        private static ILog2 log = Log4NetWrapper.GetLogger(typeof(RawLookupTableFilter));

        /// <summary>
        /// Holds a table from construction, so Process has one to use unless the property is set to
        /// null.
        /// </summary>
        private CameraLookUpTable rawLookupTable = new CameraLookUpTable();

        public RawLookupTableFilter(string filterName)
            : base(filterName) 
        { 
        }

        public CameraLookUpTable RawLookupTable
        {
            get { return rawLookupTable; }
            set { rawLookupTable = value; }
        }

        protected override void Process(IProcessingItem item, CancellationToken token)
        {
            if (!(item is ICameraProcessingItem))
            {
                throw new NotImplementedException("RawLoopupTableFilter cannot currently deal with non-CameraImageStream data.");
            }
            ICameraProcessingItem camera = item as ICameraProcessingItem;

            token.ThrowIfCancellationRequested();

            if (!IsActive)
            {
                DeliverDownStream(camera);
                return;
            }

            try
            {
                // Update runs inside the try here, so its exceptions are logged like the rest and
                // the item is still delivered.
                Update();
                camera.Lock();

                rawLookupTable.ValidateTable();

                // When UseTable returns false the image passes through unchanged and no history
                // entry is added.
                if (rawLookupTable.UseTable())
                {
                    camera.Image.ApplyMappingTable(rawLookupTable.Table);

                    // The history entry lists brightness, contrast, gamma, gain, bias and offset,
                    // so the image records which table settings changed it.
                    string message = string.Format(
                        "Applied mapping table (B={0} C={1} G={2} GAIN={3} BIAS={4} OFS={5}",
                        rawLookupTable.Brightness,
                        rawLookupTable.Contrast,
                        rawLookupTable.Gamma,
                        rawLookupTable.Gain,
                        rawLookupTable.PixelBias,
                        rawLookupTable.Offset);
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
