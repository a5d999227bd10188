/*
 * The interface steps of the wizards. Applying conditions, activating the interactive
 * segmentation and saving regions differ between the teaching and the run wizard, so each
 * supplies them. Loading the regions of the current image and measuring them are shared: both
 * work on the shared parameter object.
 */
namespace Zenlelio.Micro.Analyzing.Processing
{
	public abstract partial class AnalyzerWizardBase
	{
		public abstract Analyzer2dResult ApplyCondition(bool final, bool mustExec);

		public abstract Analyzer2dResult ActivateInteractiveSegmentation();

		public abstract void SaveLastImageAccessorRegions();

		/// <summary>
		/// Builds the region lists on the parameter's own collection, which becomes the
		/// interactive one, and returns it with the parameter's offsets.
		/// </summary>
		public virtual Analyzer2dResult LoadCurrentImageAccessorRegions()
		{
			Analyzer2dResult result = new Analyzer2dResult();
			this.EnsureRegions(this.AnalyzerParameter);
			this.RegionsCollectionInteractive = this.AnalyzerParameter.RegionsCollection;
			result.RegionsCollection = this.RegionsCollectionInteractive;
			result.ImageOffset = this.AnalyzerParameter.ImageOffset;
			result.ImageOffsetW = this.AnalyzerParameter.ImageOffsetW;
			return result;
		}

		/// <summary>
		/// Measures all regions of the shared parameter, with the chord offset of its ROI and the
		/// scale of its input image, and returns what the measurement filled in.
		/// </summary>
		public virtual Analyzer2dResult Measure()
		{
			Analyzer2dResult analyzerResult = new Analyzer2dResult();
			Apl.Analyzer2dParameter ap = this.AnalyzerParameter;
			int x0 = (int)(ap.Roi.X - ap.ImageOffsetW.X);
			int y0 = (int)(ap.Roi.Y - ap.ImageOffsetW.Y);
			this.AnalyzingFunction.AnalyzerData.Measure.SetChordOffset(-x0, -y0);
			this.AnalyzingFunction.AnalyzerData.Measure.SetScale(ap.InputImageAccessor);
			this.AnalyzingFunction.MeasureAll(ap);
			analyzerResult.ShapesData = ap.ShapesCollection;
			analyzerResult.TableDocumentCollection = ap.TableDocumentCollection;
			analyzerResult.RegionInstanceCollection = ap.RegionInstanceCollection;
			analyzerResult.RegionsCollection = ap.RegionsCollection;
			analyzerResult.ImageOffset = ap.ImageOffset;
			analyzerResult.ImageOffsetW = ap.ImageOffsetW;
			return analyzerResult;
		}
	}
}
