/*
 * Implements the multichannel analyzer. It picks a segmenter plug-in by key from attributed types,
 * shares its own analyzer data with it, and forwards segmentation calls to it. Segment keeps the
 * segmenter's histogram names, thresholds and ROI, then renumbers the regions and connects them
 * into instances unless told not to. ApplyCondition builds a per-class list from the setting and
 * then, depending on the mode, filters, classifies or teaches each class's regions. MeasureAll
 * prepares feature images and a measure frame, points the measurement state at the first plane and
 * region set, and copies the resulting feature vectors and tables onto the parameter object.
 */
using System;
using System.Collections.Generic;
using Zenlelio.Micro.Analyzing.Regions;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Analyzing.Measurement;
using Zenlelio.Micro.Analyzing.Apl;
using System.Windows.Threading;
using System.Windows;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Analyzing.Parameters;

namespace Zenlelio.Micro.Analyzing.Processing
{
    public class Analyzer2dMultiChannel : Analyzer2dBase
    {
        private SegmenterBase segmenter;

        public Analyzer2dMultiChannel(ImageAnalysisSetting ias)
            : base(new Analyzer2dData())
        {
            this.AnalyzerData.ImageAnalysisSetting = ias;
            // An empty source falls back to the default built-in segmenter key.
            string segmenterKey = ias.ScriptDescription.SegmenterSource;
            if (string.IsNullOrEmpty(segmenterKey))
            {
                segmenterKey = "SegmenterBuiltinDefault";
            }

            // The first type whose attribute key matches is used. There is no fallback: if no key
            // matches, or the instance is not a SegmenterBase, segmenter stays null, and the
            // methods below dereference it directly.
            foreach (TypeInformation ti in AssemblyAttributeReflector.Instance.GetTypesForAttribute(typeof(SegmenterAttribute)).Values)
            {
                SegmenterAttribute sa = ti.Attribute as SegmenterAttribute;
                if (segmenterKey == sa.Key)
                {
                    this.segmenter = ti.CreateInstance() as SegmenterBase;
                    if (this.segmenter != null)
                    {
                        // The segmenter is given this same Analyzer2dData instance, so state
                        // written into it by either side is shared.
                        this.segmenter.AnalyzerData = this.analyzerData;
                    }
                    break;
                }
            }
        }

        public override int BorderSize
        {
            get
            {
                if (this.AnalyzerData.ImageAnalysisSetting == null)
                {
                    return 0;
                }

                int borderSize = 0;
                // GetRegionClassParameters only resets borderSize to 0, and its returned list is
                // discarded here, so this property returns 0.
                GetRegionClassParameters(this.AnalyzerData.ImageAnalysisSetting, ref borderSize, false);
                return borderSize;
            }
        }

        /// <summary>
        /// These fields hide the base class fields of the same name, so values set through these
        /// overrides are stored here and not in Analyzer2dBase.
        /// </summary>
        private string[] histogramImageNames;
        public override string[] HistogramImageNames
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
        public override double[] Thresholds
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

        public override void SemiSegment(Analyzer2dParameter ap, double x, double y, AnalysisInteractiveParameterBase interactiveParameters)
        {
            // The int cast truncates toward zero, so x = 12.7 becomes pixel 12 and -0.5 becomes 0.
            interactiveParameters.SemiSegment(this.AnalyzerData, ap, (int)x, (int)y);
        }

        public override void ResetSegmenter(Analyzer2dParameter ap)
        {
            this.segmenter.ResetSegmenter(ap);
        }

        public override void UpdateSegmenter(Analyzer2dParameter ap)
        {
            this.segmenter.UpdateSegmenter(ap);
        }

        public override List<ImageChannelInformation> GetAdditionalChannels()
        {
            return this.segmenter.GetAdditionalChannels();
        }

        public override bool Segment(Analyzer2dParameter ap, bool interactive, bool noconnect)
        {
            ImageAccessor inputAccessor = ap.InputImageAccessor;
            if (inputAccessor == null)
            {
                return false;
            }

            // The pixel type is recorded before segmenting, so it is kept even when segmentation
            // then returns nothing.
            this.PixelType = inputAccessor.PixelType;

            // On a null result, the histogram names, thresholds and ROI from the previous run are
            // left untouched.
            SegmentReturnPara segmenteReturenPara = this.segmenter.Segment(ap, interactive);
            if (segmenteReturenPara == null)
            {
                return false;
            }

            this.HistogramImageNames = segmenteReturenPara.SegmentImageNames;
            this.Thresholds = segmenteReturenPara.Thresholds;
            this.Roi = segmenteReturenPara.Roi;

            // IDs are reassigned before Connect, so the instances it builds see the renumbered
            // regions.
            if (!noconnect)
            {
                ap.RegionsCollection.ReassignIDs();
                this.Connect(ap);
            }

            return true;
        }

        public override bool ChannelSegmentWizard(Analyzer2dParameter ap, bool interactive, bool noconnect)
        {
            ImageAccessor inputAccessor = ap.InputImageAccessor;
            if (inputAccessor == null)
            {
                return false;
            }

            this.PixelType = inputAccessor.PixelType;

            // Only noconnect is passed on, not interactive, and true is returned whenever an input
            // image exists.
            this.segmenter.Segment1(ap, noconnect);

            return true;
        }

        /// <summary>
        /// One WAnalyzer is kept per analyzer and reused by every SegmentWizard call.
        /// </summary>
        WAnalyzer wanalyzer = new WAnalyzer();
        public override bool SegmentWizard(Analyzer2dParameter ap, bool interactive, bool noconnect)
        {
            Diagnostics.StopwatchTracer tr = new Diagnostics.StopwatchTracer();

            ImageAccessor inputAccessor = ap.InputImageAccessor;
            if (inputAccessor == null)
            {
                return false;
            }

            this.PixelType = inputAccessor.PixelType;

            // This path bypasses the segmenter plug-in and hands this analyzer to WAnalyzer
            // together with the input, mask and ROI. Only the resulting region collection is kept,
            // and no connect step runs.
            Analyzer2dResult res = this.wanalyzer.AnalyzeInteractive(inputAccessor, ap.InputMaskImageAccessor, ap.Roi, this);
            ap.RegionsCollection = res.RegionsCollection;

            Console.WriteLine(tr.StopMessage("Segment"));

            return true;
        }

        public override void ApplyCondition(Analyzer2dParameter ap, ConditionMode mode)
        {
            // Apply and Teach both prepare the feature images first; NoCondition and other modes
            // skip this step.
            switch (mode)
            {
                case ConditionMode.Apply:
                    Analyzer2dHelper.EnsureFeatureImages(AnalyzerData, ap);
                    break;
                case ConditionMode.Teach:
                    Analyzer2dHelper.EnsureFeatureImages(AnalyzerData, ap);
                    break;
            }

            ImageAnalysisSetting ias = this.AnalyzerData.ImageAnalysisSetting;
            if (ias == null)
            {
                return;
            }

            // Without a condition step in the setting, regions stay as segmented in every mode.
            if (!ias.AnalysisStepCollection.ExistConditionStep)
            {
                return;
            }

            int borderSize = 0;
            bool hasRgb = false;
            ImageAnalyzingSettingPara parameters = GetRegionClassParameters(ias, ref borderSize, hasRgb);
            if (parameters == null)
            {
                return;
            }

            List<RegionClassParaCommon> ps = parameters.Parameters;
            if (ps == null)
            {
                return;
            }

            Regions2dCollection rs = ap.RegionsCollection;

            // The region collection must hold at least as many sets as there are parameter
            // entries, or nothing changes; for example, three classes with image channels and only
            // two region sets return here.
            int pc = ps.Count;
            if (rs.Count < pc)
            {
                return;
            }

            switch (mode)
            {
                case ConditionMode.Apply:
                    for (int i = 0; i < pc; i++)
                    {
                        // A new rsEls is made for each class, and every Filter call for that class
                        // writes into this same object.
                        Regions2d rsEls = new Regions2d();
                        RegionClassParaCommon p = ps[i];
                        RegionClass rc = p.RegionClass;
                        // Region sets are looked up by class name, so each listed class needs a
                        // set carrying its name.
                        Regions2d rsTmp = rs[rc.Name];
                        if (rc.Conditions.Count > 0)
                        {
                            foreach (var ccCond in rc.Conditions)
                            {
                                string conditions = ccCond.GenerateExpression(p.RegionId, ConditionMode.Apply);
                                this.segmenter.rr.Filter(rsTmp, rsEls, conditions);
                            }

                            // The class's set is emptied and refilled from rsEls, so after Apply
                            // it holds exactly what all of the class's conditions together left in
                            // rsEls.
                            rsTmp.Clear();
                            foreach (Region2d rs2d in rsEls.Regions)
                            {
                                rsTmp.Add(rs2d);
                            }
                        }
                        else
                        {
                            // A class without conditions keeps all its regions unfiltered and is
                            // classified with its own ID.
                            Measure2dOperations.Classify(rsTmp, rc.ID);
                        }
                    }

                    // The same collection object is assigned back, because its sets were changed
                    // in place above.
                    ap.RegionsCollection = rs;
                    break;
                case ConditionMode.NoCondition:
                    // NoCondition classifies each class's regions by ID, without filtering and
                    // without preparing feature images.
                    for (int i = 0; i < pc; i++)
                    {
                        RegionClassParaCommon p = ps[i];
                        RegionClass rc = p.RegionClass;
                        Regions2d rsTmp = rs[rc.Name];
                        this.segmenter.rr.Classify(rsTmp, p.RegionClass.ID);
                    }
                    break;
                case ConditionMode.Teach:
                    for (int i = 0; i < pc; i++)
                    {
                        RegionClassParaCommon p = ps[i];
                        RegionClass rc = p.RegionClass;
                        Regions2d rsTmp = rs[rc.Name];
                        if (rc.Conditions.Count > 0)
                        {
                            // The first condition's validity decides for the whole class: if it is
                            // invalid, the class's regions are left as they are.
                            bool bValid = rc.Conditions[0].IsConditionValid;
                            if (bValid)
                            {
                                // Regions start at class 0, then each valid condition is passed to
                                // Iterate in turn; an invalid condition sets the set back to class
                                // 0 before the next one runs. Example: with conditions valid,
                                // invalid, valid, the third runs on regions reset to 0.
                                Measure2dOperations.Classify(rsTmp, 0);

                                foreach (var ccCond in rc.Conditions)
                                {
                                    if (ccCond.IsConditionValid)
                                    {
                                        string conditions = ccCond.GenerateExpression(p.RegionId, ConditionMode.Teach);
                                        this.segmenter.rr.Iterate(rsTmp, conditions);
                                    }
                                    else
                                    {
                                        Measure2dOperations.Classify(rsTmp, 0);
                                    }
                                }
                            }
                        }
                        else
                        {
                            Measure2dOperations.Classify(rsTmp, rc.ID);
                        }
                    }

                    ap.RegionsCollection = rs;
                    break;
            }
        }

        /// <summary>
        /// One entry per region class that has an image channel, pairing the class with its ID and
        /// channel name.
        /// </summary>
        internal class RegionClassParaCommon
        {
            public RegionClass RegionClass
            {
                get;
                set;
            }

            public int RegionId
            {
                get;
                set;
            }

            public string ImageChannelName
            {
                get;
                set;
            }
        }

        /// <summary>
        /// MustCondition mirrors the Condition step's MustExecute flag and stays false when the
        /// setting has no such step.
        /// </summary>
        internal class ImageAnalyzingSettingPara
        {
            List<RegionClassParaCommon> parameters = new List<RegionClassParaCommon>();
            public List<RegionClassParaCommon> Parameters
            {
                get { return this.parameters; }
            }

            public bool MustCondition
            {
                get;
                set;
            }
        }

        private static ImageAnalyzingSettingPara GetRegionClassParameters(ImageAnalysisSetting ias, ref int borderSize, bool isColor)
        {
            ImageAnalyzingSettingPara ianalyzings = new ImageAnalyzingSettingPara();
            List<RegionClassParaCommon> ra = ianalyzings.Parameters;

            if (ias.AnalysisStepCollection.Contains("Condition"))
            {
                ianalyzings.MustCondition = ias.AnalysisStepCollection["Condition"].MustExecute;
            }

            borderSize = 0;
            {
                if (ias == null)
                {
                    return null;
                }

                // Entries follow the order of this list, and ApplyCondition relies on that order
                // to index the region sets.
                IList<RegionClass> rcs = ias.GetRegionClassList(false, true);
                foreach (RegionClass rc in rcs)
                {
                    if (rc.HasImageChannel)
                    {
                        RegionClassParaCommon pr = new RegionClassParaCommon();
                        ra.Add(pr);
                        pr.RegionClass = rc;
                        pr.RegionId = rc.ID;
                        pr.ImageChannelName = rc.ImageChannelName;
                    }
                }
            }

            // An empty list is returned as null, which callers treat as nothing to do.
            if (ra.Count == 0)
            {
                return null;
            }

            return ianalyzings;
        }

        public override void MeasureAll(Analyzer2dParameter ap)
        {
            // Feature images are prepared before any of the checks below, so this runs even when
            // the method then returns early.
            Analyzer2dHelper.EnsureFeatureImages(this.AnalyzerData, ap);

            ImageAccessor inputAccessor = ap.InputImageAccessor;
            if (inputAccessor == null)
            {
                return;
            }

            ImageAnalysisSetting ias = this.AnalyzerData.ImageAnalysisSetting;
            if (ias == null)
            {
                return;
            }

            SubsetBounds bounds = Analyzer2dParameter.GetBounds(this.AnalyzerData, ap);

            if (bounds == null)
            {
                return;
            }

            // As in EnsureFeatureImages, only the first Z/T plane within the bounds is measured,
            // split into per-channel images.
            ImageAccessorCollection imageAccessorCollection = inputAccessor.Split3d(CyriTix.ImageDimension.ZdimT, bounds);
            if (imageAccessorCollection.Count < 1)
            {
                return;
            }

            ImageAccessorCollection imageAccessorCollection2c = imageAccessorCollection[0].Split2d();
            if (imageAccessorCollection2c.Count < 1)
            {
                return;
            }

            // Create MeasureFrame
            MeasureFrame mFrame = null;
            if (ias.MeasureFrame != null)
            {
                // The frame is cloned, so the SetFrame calls below act on the clone and not on
                // ias.MeasureFrame directly.
                mFrame = (MeasureFrame)ias.MeasureFrame.Clone();
                if (mFrame != null)
                {
                    // An inside-only frame with no regions, or a maximized frame, is set to cover
                    // the whole input from (0,0); a 1024x768 input gives a 1024x768 frame.
                    if (mFrame.IsFrameInsideOnly &&
                        mFrame.Regions.Count == 0)
                    {
                        mFrame.SetFrame(0, 0, inputAccessor.Bounds.SizeX, inputAccessor.Bounds.SizeY);
                    }
                    if (mFrame.IsFrameMaximize)
                    {
                        mFrame.SetFrame(0, 0, inputAccessor.Bounds.SizeX, inputAccessor.Bounds.SizeY);
                    }
                }
            }

            if (mFrame != null)
            {
                // The width and height come from the first channel plane, which may differ from
                // the full input size used just above.
                mFrame.ImageWidth = imageAccessorCollection2c[0].Bounds.SizeX;
                mFrame.ImageHeight = imageAccessorCollection2c[0].Bounds.SizeY;
            }

            // input image
            this.AnalyzerData.Measure.Image.SetImage(imageAccessorCollection2c[0]);

            // do measure
            Regions2dCollection rcsCollection = ap.RegionsCollection;

            this.AnalyzerData.Measure.ImageOffset = ap.ImageOffset;
            this.AnalyzerData.Measure.ImageOffsetW = ap.ImageOffsetW;
            this.AnalyzerData.Measure.ImageAnalysisSetting = ias;
			this.AnalyzerData.MeasureFrame = mFrame;
			// Only the first region set goes to the measurement state; with no sets, Regions keeps
			// its previous value.
			if (rcsCollection.Count > 0) 
			{
				this.AnalyzerData.Measure.Regions = rcsCollection[0];
			}

            // Passes the instance collection built by Connect, not the raw regions, together with
            // the data's table collection, to the segmenter's rd member.
            this.segmenter.rd.MeasureHierarchy(ap.RegionInstanceCollection, this.AnalyzerData.TableDocumentCollection);

            // The parameter receives the analyzer data's own collections rather than copies made
            // here.
            ap.FeatureVectorsCollection = this.AnalyzerData.FeatureVectorsCollection;
            ap.TableDocumentCollection = this.AnalyzerData.TableDocumentCollection;
        }
    }
}
