/*
 * Exposes the gray-level tracer through ITracerBase by forwarding every setting and call to a
 * private TracerGrayInternal created with the object. Unlike the binary wrappers, it adds
 * LevelBitCount and ExcludeZero. LevelBitCount sets how many high bits of each pixel separate
 * regions, and ExcludeZero sets whether level-0 regions count as valid. Only the single-image and
 * accessor Trace calls do any work; the three-image call reaches an inner overload that returns 0
 * without tracing.
 */
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Analyzing.Regions
{
    internal class TracerGray : ITracerBase
    {
        /// <summary>
        /// 0 keeps all 8 bits, and n from 1 to 8 keeps the top n bits. Pixels that differ only in
        /// the dropped bits form one region.
        /// </summary>
        public int LevelBitCount
        {
            get
            {
                return (tracer.LevelBitCount);
            }
            set
            {
                tracer.LevelBitCount = value;
            }
        }

        /// <summary>
        /// When set, IsValidMean rejects objects of level 0 and holes of a non-zero level.
        /// </summary>
        public bool ExcludeZero
        {
            get
            {
                return (tracer.ExcludeZero);
            }
            set
            {
                tracer.ExcludeZero = value;
            }
        }

        public int CurrentID
        {
            get
            {
                return (tracer.CurrentID);
            }
            set
            {
                tracer.CurrentID = value;
            }
        }

        public double ThresholdLow
        {
            get
            {
                return (tracer.ThresholdLow);
            }
            set
            {
                tracer.ThresholdLow = value;
            }
        }

        public double ThresholdLow2
        {
            get
            {
                return (tracer.ThresholdLow2);
            }
            set
            {
                tracer.ThresholdLow2 = value;
            }
        }

        public double ThresholdLow3
        {
            get
            {
                return (tracer.ThresholdLow3);
            }
            set
            {
                tracer.ThresholdLow3 = value;
            }
        }

        public double ThresholdHigh
        {
            get
            {
                return (tracer.ThresholdHigh);
            }
            set
            {
                tracer.ThresholdHigh = value;
            }
        }

        public double ThresholdHigh2
        {
            get
            {
                return (tracer.ThresholdHigh2);
            }
            set
            {
                tracer.ThresholdHigh2 = value;
            }
        }

        public double ThresholdHigh3
        {
            get
            {
                return (tracer.ThresholdHigh3);
            }
            set
            {
                tracer.ThresholdHigh3 = value;
            }
        }

        public long MinArea
        {
            get
            {
                return (tracer.MinArea);
            }
            set
            {
                tracer.MinArea = value;
            }
        }

        public bool Connectivity8
        {
            get
            {
                return (tracer.Connectivity8);
            }
            set
            {
                tracer.Connectivity8 = value;
            }
        }

        public MeasureFrame MeasureFrame
        {
            get
            {
                return (tracer.MeasureFrame);
            }
            set
            {
                tracer.MeasureFrame = value;
            }
        }

        public bool TraceBackground
        {
            get
            {
                return (tracer.TraceBackground);
            }
            set
            {
                tracer.TraceBackground = value;
            }
        }

        public int Trace(ImageAccessor maskImage)
        {
            return (tracer.Trace(maskImage));
        }

        public int Trace(Image2d image)
        {
            return (tracer.Trace(image));
        }

        /// <summary>
        /// The inner tracer ignores three-image input and returns 0.
        /// </summary>
        public int Trace(Image2d image, Image2d image2, Image2d image3)
        {
            return (tracer.Trace(image, image2, image3));
        }

        public void SetOutRegionCallback(OutRegionCallback callback)
        {
            this.tracer.SetOutRegionCallback(callback);
        }

        /// <summary>
        /// Created with the wrapper and never replaced, so the forwarding members never see null.
        /// </summary>
        private TracerGrayInternal tracer = new TracerGrayInternal();
    }
}
