/*
 * Supplies the behaviour every 2D analyzer shares. It wraps an Analyzer2dData object fixed at
 * construction and accepts only Gray8 input. Segmentation, condition handling and measurement are
 * overridable methods that here do nothing or return false. The one real step is Connect, which
 * builds a new instance collection from the parameter's regions using the analysis setting and
 * stores it back on the parameter. Results of a segmentation run (pixel type, histogram image
 * names, thresholds, ROI) live in properties whose setters are limited to derived classes or the
 * assembly.
 */
using System;
using System.Collections.Generic;
using Zenlelio.Micro.Analyzing.Regions;
using CyriTix;
using Zenlelio.Micro.Analyzing.Apl;
using CyriTix.Primitives;
using System.Windows;
using Zenlelio.Micro.Analyzing.Parameters;

namespace Zenlelio.Micro.Analyzing.Processing
{
    public abstract class Analyzer2dBase : CyriTix.Primitives.ImageProcessingPrimitive2d1In1Out, IAnalyzer2d
    {
        protected Analyzer2dData analyzerData;

        protected Analyzer2dBase(Analyzer2dData analyzerData)
            : base()
        {
            // Every member reads through AnalyzerData, so a null is rejected here at construction
            // rather than failing later on first access.
            if (analyzerData == null)
            {
                throw new ArgumentNullException("Analyzer2dData parameter of Analyzer2dBase constructor should be not null!");
            }

            this.analyzerData = analyzerData;
        }

        public virtual Analyzer2dData AnalyzerData
        {
            get
            {
                return this.analyzerData;
            }
        }

        public virtual int BorderSize
        {
            get
            {
                // Zero means no border; Analyzer2dMultiChannel overrides this with its own
                // calculation.
                return 0;
            }
        }

        private PixelType pixelType;
        public PixelType PixelType
        {
            get
            {
                return this.pixelType;
            }
            protected set
            {
                this.pixelType = value;
            }
        }

        public ImageDimension ImageAccessorDimension
        {
			get
			{
				// Without a setting there is nothing to describe the image layout, so None is
				// returned instead of throwing.
				if (this.AnalyzerData.ImageAnalysisSetting == null)
				{
					return CyriTix.ImageDimension.None;
				}
				return this.AnalyzerData.ImageAnalysisSetting.ImageAccessorDimension;
			}
        }

        private string[] histogramImageNames;
        public virtual string[] HistogramImageNames
        {
            get
            {
                return this.histogramImageNames;
            }
            internal set
            {
                this.histogramImageNames = value;
            }
        }

        private double[] thresholds;
        public virtual double[] Thresholds
        {
            get
            {
                return this.thresholds;
            }
            internal set
            {
                this.thresholds = value;
            }
        }

        private System.Windows.Int32Rect roi;
        public virtual System.Windows.Int32Rect Roi
        {
            get
            {
                return roi;
            }
            internal set
            {
                roi = value;
            }
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.Gray8:
                    return true;
                default:
                    return false;
            }
        }

        public override void Execute()
        {
        }

        public virtual void Reset()
        {
            this.AnalyzerData.Reset();
        }

        public virtual List<ImageChannelInformation> GetAdditionalChannels()
        {
            return null;
        }

        public virtual void ResetSegmenter(Analyzer2dParameter ap)
        {
        }

        public virtual void UpdateSegmenter(Analyzer2dParameter ap)
        {
        }

        public virtual bool Segment(Analyzer2dParameter ap, bool interactive, bool noconnect)
        {
            return false;
        }

        public virtual bool ChannelSegmentWizard(Analyzer2dParameter ap, bool interactive, bool noconnect)
        {
            return false;
        }

        public virtual bool SegmentWizard(Analyzer2dParameter ap, bool interactive, bool noconnect)
        {
            return false;
        }

        public virtual void ApplyCondition(Analyzer2dParameter ap, ConditionMode mode)
        {
        }

        /// <summary>
        /// The work sits in the private Connect1, so a derived override can still reach it by
        /// calling base.Connect.
        /// </summary>
        public virtual void Connect(Analyzer2dParameter ap)
        {
            Connect1(ap);
        }

        public virtual void SemiSegment(Analyzer2dParameter ap, double x, double y, AnalysisInteractiveParameterBase interactiveParameters)
        {
            
        }

        public virtual void MeasureAll(Analyzer2dParameter ap)
        {
        }

        private void Connect1(Analyzer2dParameter ap)
        {
            ImageAnalysisSetting ias = this.AnalyzerData.ImageAnalysisSetting;
            Regions2dCollection regions = ap.RegionsCollection;
            // If either input is missing, ap.RegionInstanceCollection keeps whatever it held
            // before.
            if (ias == null || regions == null)
            {
                return;
            }

            // A fresh collection is built on every call, so instances from an earlier call are
            // replaced, not merged.
            Region2dInstanceCollection instances = new Region2dInstanceCollection();
            Measurement.Measure2dOperations.Connect(instances, regions, null, null, ias);
            ap.RegionInstanceCollection = instances;
        }
    }
}
