/*
 * Inverts camera image intensities in place and always forwards the item downstream. Process
 * rejects items that are not camera items. Inactive items pass through untouched. Otherwise the
 * image memory is locked and every 8-bit or 16-bit sample is flipped against its valid maximum,
 * one line per parallel iteration. The ValidBitDepth value is kept in the filter's XML settings.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;

using Zenlelio.Micro;
using Zenlelio.Micro.Cameras;
using CyriTix;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Reflection;
using System.Drawing;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Acquisition.Processing
{
    /// <summary>
    /// Filter which inverts extreme intensity like dark (background) -> white and white (high intensity) -> dark
    /// </summary>
    [PlugIn(typeof(IProcessingFilter))]
    public class InvertFilter : TransformProcessingFilterBase
    {
        /// <summary>
        /// Zero means not set; it is loaded from and saved to the "ValidBitDepth" XML attribute,
        /// with 0 as the default.
        /// </summary>
        private int validBitDepth;

        public InvertFilter(string filterName)
            : base(filterName)
	        {
	        }

        /// <summary>
        /// Write-only; the value is read back only through the XML save.
        /// </summary>
        public int ValidBitDepth
        {
            set { validBitDepth = value; }
        }

        /// <summary>
        /// Implementation of memory transformation
        /// </summary>
        /// <param name="item">The data the filter receives in its queue.</param>
        /// <param name="token">The process could be canceled using this token.</param>
        /// <returns>The processed data, ready to send to its receiver.</returns>
        protected override void Process(IProcessingItem item, CancellationToken token)
        {
            // Non-camera items throw before anything is delivered, so such an item never reaches
            // the next filter.
            if (!(item is ICameraProcessingItem))
            {
                throw new NotImplementedException("CziFileSinkFilter cannot currently deal with non-CameraImageStream data.");
            }
            ICameraProcessingItem processingItem = item as ICameraProcessingItem;

            // Cancellation is checked only once, before the work; the pixel loops do not observe
            // the token.
            token.ThrowIfCancellationRequested();
            // When inactive the item is forwarded unchanged and Update is skipped.
            if (!IsActive)
            {
                DeliverDownStream(processingItem);
                return;
            }
            Update();

            
            CyriTix.Primitives.Image2d targetImg = processingItem.Image.Image2d;
            var vBitDepth = validBitDepth == 0 ? PixelHelper.GetBitsPerPixel(targetImg.PixelType) : validBitDepth; //valid bit depth is assumed to be 16 on default -> should always be set in experiment -> fallback: get  max bit depth from pixeltype

            // BeginAccess is paired with EndAccess in the finally block, so the image is released
            // even if inversion throws. Delivery also sits in finally, so the item goes downstream
            // in that case too, and the exception still propagates.
            targetImg.BeginAccess();
            try
            {
                // Pixel types other than these four match no case and are delivered unchanged.
                switch (targetImg.PixelType)
                {
                    case PixelType.Gray8:
                    case PixelType.Bgr24:
                        {
                            // Counts samples per line rather than pixels: Bgr24 has three bytes
                            // per pixel, so a 100-pixel line gives 300 values.
                            int pixels = targetImg.Width;
                            if (targetImg.PixelType == PixelType.Bgr24)
                                pixels *= 3;

                            unsafe
                            {
                                // Each row is reached through its own line pointer, and only
                                // pixels samples are written per row, so any padding at the end of
                                // a line is never touched.
                                byte** linePtr = (byte**)targetImg.GetDataLines().ToPointer();

                                // Each row is independent of the others, so Parallel.For over rows
                                // needs no locking.
                                Action<int> action = y =>
                                {
                                    byte* pOut = (byte*)(*(IntPtr*)(linePtr + y));

                                    // Counts i down to zero while pOut walks forward. Each byte v
                                    // becomes 255 - v, for example 10 becomes 245.
                                    for (int i = pixels; i-- > 0; pOut++)
                                    {
                                        *pOut = (byte)(255 - *pOut);
                                    }
                                };
                                Parallel.For(0, targetImg.Height, action);
                            }
                            break;
                        }
                    // 16-bit samples are inverted against the maximum of the valid bit depth.
                    // For example, a 12-bit value 4095 becomes 0.
                    case PixelType.Gray16:
                    case PixelType.Bgr48:
                        {
                            int pixels = targetImg.Width;
                            if (targetImg.PixelType == PixelType.Bgr48)
                                pixels *= 3;
                            int maxValue = vBitDepth > 0 && vBitDepth < 16 ? (1 << vBitDepth) - 1 : 65535;

                            unsafe
                            {
                                ushort** linePtr = (ushort**)targetImg.GetDataLines().ToPointer();

                                Action<int> action = y =>
                                {
                                    ushort* pOut = (ushort*)(*(IntPtr*)(linePtr + y));

                                    for (int i = pixels; i-- > 0; pOut++)
                                    {
                                        *pOut = (ushort)(maxValue - *pOut);
                                    }
                                };
                                Parallel.For(0, targetImg.Height, action);
                            }
                            break;
                        }
                }
            }
            finally
            {
                targetImg.EndAccess();

                DeliverDownStream(processingItem);
            }
        }

        #region Private methods
        static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(InvertFilter));

        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);

            // A missing attribute yields 0, which means not set.
            this.validBitDepth = st.GetAttributeValue("ValidBitDepth", 0);
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            st.SetAttributeValue("ValidBitDepth", validBitDepth);
        }

        #endregion
    }
}
