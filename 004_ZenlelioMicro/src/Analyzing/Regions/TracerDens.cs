/*
 * Wraps a density tracer chosen by DensPrepareCode and forwards every setting and tracing call to
 * it unchanged. The constructor binds the generic TracerDensBase to the chord type that computes
 * the requested statistics: all values, sums, or minimum and maximum. After that this class adds
 * no logic, so thresholds, MinArea, connectivity, measure frame and background tracing reach the
 * inner tracer exactly as set. Settings should be applied before Trace, because the inner tracer
 * reads them during the scan.
 */
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Analyzing.Regions
{
    internal class TracerDens : ITracerBase
    {
        public TracerDens(DensPrepareCode densPrepareCode)
        {
            // Any value not listed here leaves tracer null, and every member below then throws
            // NullReferenceException.
            switch (densPrepareCode)
            {
                case DensPrepareCode.Calc1All:
                    tracer = new TracerDensBase<ChordDens1All>();
                    break;
                case DensPrepareCode.Calc1Sum01:
                    tracer = new TracerDensBase<ChordDens1Sum01>();
                    break;
                case DensPrepareCode.Calc1Sum012:
                    tracer = new TracerDensBase<ChordDens1Sum012>();
                    break;
                case DensPrepareCode.Calc1MinMax:
                    tracer = new TracerDensBase<ChordDens1MinMax>();
                    break;
            }
        }

        /// <summary>
        /// The callback is stored on the inner tracer; this object keeps no copy.
        /// </summary>
        public void SetOutRegionCallback(OutRegionCallback callback)
        {
            this.tracer.SetOutRegionCallback(callback);
        }

        /// <summary>
        /// Parent ID under which OutRegionCB files each region found.
        /// </summary>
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

        /// <summary>
        /// All three Trace calls return the inner tracer's result code unchanged.
        /// </summary>
        public int Trace(ImageAccessor maskImage)
        {
            return (tracer.Trace(maskImage));
        }

        public int Trace(Image2d image)
        {
            return (tracer.Trace(image));
        }

        public int Trace(Image2d image, Image2d image2, Image2d image3)
        {
            return (tracer.Trace(image, image2, image3));
        }

        /// <summary>
        /// Assigned only in the constructor and never replaced.
        /// </summary>
        private TracerBase tracer;
    }
}
