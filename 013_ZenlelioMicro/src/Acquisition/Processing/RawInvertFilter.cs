namespace Zenlelio.Micro.Acquisition.Processing
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Cameras.Primitives;
    using Zenlelio.Micro.Diagnostics;
    using CyriTix;
    using CyriTix.Primitives;

    [PlugIn(typeof(IProcessingFilter))]
    public class RawInvertFilter : TransformProcessingFilterBase
    {
        private static ILog2 log = Log4NetWrapper.GetLogger(typeof(RawInvertFilter));

        /// <summary>
        /// 0 selects the full 16-bit range; it is also the default when the XML attribute is
        /// absent.
        /// </summary>
        private int validBitDepth = 0;

        public RawInvertFilter(string filterName)
            : base(filterName) 
        { 
        }

        public int ValidBitDepth
        {
            set { validBitDepth = value; }
        }

        protected override unsafe void Process(IProcessingItem item, CancellationToken token)
        {
            if (!(item is ICameraProcessingItem))
            {
                throw new NotImplementedException("RawInvertFilter cannot currently deal with non-CameraImageStream data.");
            }
            ICameraProcessingItem camera = item as ICameraProcessingItem;

            token.ThrowIfCancellationRequested();

            if (!IsActive)
            {
                DeliverDownStream(camera);
                return;
            }

            // Declared outside the try and stays null if Lock fails, so the finally calls
            // EndAccess only once the image was fetched.
            Image2d image = null;

            Update();
            try
            {
                camera.Lock();

                image = camera.Image.Image2d;
                // For ValidBitDepth 12 this is (1 << 12) - 1 = 4095, so a sample of 100 becomes
                // 3995; for 0 it is 65535. The 8-bit cases ignore it and use 255.
                int maxValue = validBitDepth == 0 ? ushort.MaxValue : (1 << validBitDepth) - 1;
                image.BeginAccess();
                switch (image.PixelType)
                {
                case Imaging.PixelType.Gray8:
                case Imaging.PixelType.Bgr24:
                {
                    // Samples per row, one per channel: a 640-pixel row has 640 bytes in Gray8 and
                    // 1920 in Bgr24.
                    int pixels = image.Width;
                    if (image.PixelType == Imaging.PixelType.Bgr24)
                    {
                        pixels *= 3;
                    }
                    unsafe
                    {
                        // GetDataLines yields one pointer per row, so each Parallel.For iteration
                        // works only on its own row's memory.
                        byte** linePtr = (byte**)image.GetDataLines();
                        Action<int> action = (y) =>
                        {
                            byte* plane = linePtr[y];
                            int remaining = pixels;
                            while (remaining-- > 0)
                            {
                                *plane = (byte)(byte.MaxValue - *plane);
                                plane++;
                            }
                        };
                        Parallel.For(0, image.Height, action);
                    }
                }
                    break;

                case Imaging.PixelType.Gray16:
                case Imaging.PixelType.Bgr48:
                {
                    // Same per-row sample count as the 8-bit case, counted in 16-bit samples.
                    int pixels = image.Width;
                    if (image.PixelType == Imaging.PixelType.Bgr48)
                    {
                        pixels *= 3;
                    }
                    unsafe
                    {
                        ushort** linePtr = (ushort**)image.GetDataLines();
                        Action<int> action = (y) =>
                        {
                            ushort* plane = linePtr[y];
                            int remaining = pixels;
                            while (remaining-- > 0)
                            {
                                *plane = (ushort)(maxValue - *plane);
                                plane++;
                            }
                        };
                        Parallel.For(0, image.Height, action);
                    }
                }
                    break;
                // Other pixel types pass through unchanged.
                default:
                    break;
                }
            }
            catch (Exception x)
            {
                log.ErrorFormat("Process - caught and ignored exception {0}", x.Message);
            }
            finally
            {
                if(image != null)
                {
                    image.EndAccess();
                }
                camera.Unlock();
                DeliverDownStream(camera);
            }
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            validBitDepth = st.GetAttributeValue("ValidBitDepth", 0);
        }
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            // Saved alongside the base settings so LoadFromXmlCore restores the same bit depth.
            st.SetAttributeValue("ValidBitDepth", validBitDepth);
        }
    }
}
