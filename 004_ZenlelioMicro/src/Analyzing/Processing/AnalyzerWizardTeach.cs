/*
 * Implements the teaching-mode wizard, where conditions are taught or applied on the live analyzer
 * data rather than on stored results. ActivateInteractiveSegmentation builds the per-class region
 * lists through EnsureRegions and returns the parameter's collections.
 * SaveLastImageAccessorRegions reconnects the regions in ROI-local coordinates and writes nothing
 * to the image. ApplyCondition and Measure both set the measurement chord offset and scale before
 * calling the analyzer.
 */
using System.Linq;
using Zenlelio.Micro.Analyzing.Apl;
using System.Windows;

namespace Zenlelio.Micro.Analyzing.Processing
{
	/// <summary>
	/// Encapsulates the functionality need for image analysis Teaching mode.
	/// </summary>
	public class AnalyzerWizardTeach : AnalyzerWizardBase
	{
		private CyriTix.ImageAccessor lastImageAccessor;
		/// <summary>
		/// Constructor with attribute setting.
		/// </summary>
		/// <param name="ias">Image analysis setting</param>
		public AnalyzerWizardTeach(Regions.ImageAnalysisSetting ias)
			: base(ias)
		{			
		}

		#region implementation of interface IAnalyzerWizard

		/// <summary>
		/// 1) Apply current condition to the current semi-segmentation
		/// 2) Apply all conditions to the current semi-segmentation if final
		/// 3) If final and MustExec, create a new final segmentation for inspection
		/// 
		/// The property Analyzer2dParameter.InputImageAccessor must be set properly.
		/// </summary>
		/// <param name="final">Apply all condition file instead of current condition file from GUI</param>
		/// <param name="mustExec">Re-run segmentation and measurement and store results</param>
		/// <returns>Analyzer2dResult structure</returns>
		public override Analyzer2dResult ApplyCondition(bool final, bool mustExec)
		{
			Analyzer2dResult analyzer2dResult = new Analyzer2dResult();
			if (this.AnalyzingFunction.Analyzer == null)
			{
				return analyzer2dResult;
			}
			int x0, y0;
			// Same offset rule as the run wizard: the ROI origin minus ImageOffsetW, truncated and
			// negated; e.g. ROI (40, 30) with ImageOffsetW (10.5, 5) gives (-29, -25).
			x0 = (int)(this.AnalyzerParameter.Roi.X - this.AnalyzerParameter.ImageOffsetW.X);
			y0 = (int)(this.AnalyzerParameter.Roi.Y - this.AnalyzerParameter.ImageOffsetW.Y);
			this.AnalyzingFunction.AnalyzerData.Measure.SetChordOffset(-x0, -y0);
			this.AnalyzingFunction.AnalyzerData.Measure.SetScale(this.AnalyzerParameter.InputImageAccessor);
			

			// Final applies the conditions and otherwise the current condition is taught; mustExec
			// does not change the mode here.
			if (final)
			{
				this.AnalyzingFunction.Analyzer.ApplyCondition(this.AnalyzerParameter, Regions.ConditionMode.Apply);
			}
			else
			{
				this.AnalyzingFunction.Analyzer.ApplyCondition(this.AnalyzerParameter, Regions.ConditionMode.Teach);
			}
			// Restores the offset saved by AutoSegment.
			this.AnalyzerParameter.ImageOffset = this.SegmentationImageOffset;
			
			analyzer2dResult.RegionsCollection = this.AnalyzerData.RegionsCollection;
			analyzer2dResult.ImageOffset = this.AnalyzerParameter.ImageOffset;
			analyzer2dResult.ImageOffsetW = this.AnalyzerParameter.ImageOffsetW;
			

			return analyzer2dResult;
		}


		/// <summary>
		/// Activate interactive segmentation for all processing steps required
		/// </summary>
		/// <returns>Act. regions collection with an semi segmentation</returns>
		public override Analyzer2dResult ActivateInteractiveSegmentation()
		{
			Analyzer2dResult analyzerResult = new Analyzer2dResult();
			this.EnsureRegions(this.AnalyzerParameter);
			
			// The interactive collection is the analyzer data's collection, while the returned one
			// is the parameter's.
			this.RegionsCollectionInteractive = this.AnalyzerData.RegionsCollection;
			analyzerResult.RegionInstanceCollection = this.AnalyzerParameter.RegionInstanceCollection;
			analyzerResult.RegionsCollection = this.AnalyzerParameter.RegionsCollection;
			analyzerResult.ImageOffset = this.AnalyzerParameter.ImageOffset;
			analyzerResult.ImageOffsetW = this.AnalyzerParameter.ImageOffsetW;
			lastImageAccessor = this.AnalyzerParameter.InputImageAccessor;
			return analyzerResult;
		}

		/// <summary>
		/// Save regions collection to last image accessor
		/// </summary>
		public override void SaveLastImageAccessorRegions()
		{
			// Nothing is persisted here, unlike in the run wizard. IDs are reassigned before
			// sizing to the ROI, and the main function connects in ROI-local coordinates; e.g. an
			// ROI at (100, 50) shifts the regions by (-100, -50) for Connect and back afterwards.
			Analyzer2dParameter ap = this.AnalyzerParameter;
			ap.RegionsCollection.ReassignIDs();
			ap.RegionsCollection.SetImageSize(ap.Roi.Width, ap.Roi.Height);
			int x0, y0;
			x0 = ap.Roi.X;
			y0 = ap.Roi.Y;
			ap.RegionsCollection.Translate(-x0, -y0);
			this.AnalyzingFunction.Connect(ap);
			ap.RegionsCollection.Translate(x0, y0);
		}

		#endregion

		#region additional functionality for this class

		/// <summary>
		/// Measure all existing segments and save results
		/// </summary>
		/// <returns>Analyzer2dResult structure</returns>
		public override Analyzer2dResult Measure()
		{
			Analyzer2dResult analyzerResult = new Analyzer2dResult();
			Apl.Analyzer2dParameter ap = this.AnalyzerParameter;
			// The flag is set for the MeasureAll call and cleared on normal return only.
			ap.IsInteractive = true;

			int x0, y0;
			x0 = (int)(this.AnalyzerParameter.Roi.X - this.AnalyzerParameter.ImageOffsetW.X);
			y0 = (int)(this.AnalyzerParameter.Roi.Y - this.AnalyzerParameter.ImageOffsetW.Y);
			this.AnalyzingFunction.AnalyzerData.Measure.SetChordOffset(-x0, -y0);
			this.AnalyzingFunction.AnalyzerData.Measure.SetScale(ap.InputImageAccessor);

			this.AnalyzingFunction.MeasureAll(ap);
			
			
			// All outputs come from the shared parameter after MeasureAll has filled it.
			analyzerResult.ShapesData = ap.ShapesCollection;
			analyzerResult.TableDocumentCollection = ap.TableDocumentCollection;
			analyzerResult.RegionInstanceCollection = ap.RegionInstanceCollection;
			analyzerResult.RegionsCollection = ap.RegionsCollection;
			analyzerResult.ImageOffset = ap.ImageOffset;
			analyzerResult.ImageOffsetW = ap.ImageOffsetW;
			
			// Raised after the result is assembled and before the interactive flag is cleared.
			this.AnalyzerData.ImageAnalysisSetting.RaiseSelectedRegionClassChanged();

			ap.IsInteractive = false;
			return analyzerResult;
		}

		#endregion
	}
}
