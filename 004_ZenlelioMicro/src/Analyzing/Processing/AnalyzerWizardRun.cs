/*
 * Implements the run-mode wizard, which loads the region results stored with an image, lets them
 * be edited and writes them back. ActivateInteractiveSegmentation either runs a segment-only
 * analysis that embeds its result in the image, or stores a cloned setting on the document; both
 * paths then read the regions through LoadCurrentImageAccessorRegions. That load uses the stored
 * regions when present and otherwise builds empty ones with EnsureRegions. It also records the
 * accessor that SaveLastImageAccessorRegions later writes to. ApplyCondition sets the measurement
 * offset and scale and then picks a condition mode from its final and mustExec flags.
 */
using System.Linq;

using Zenlelio.Micro.Analyzing.Processing;
using Zenlelio.Micro.Analyzing.Regions;
using System.Windows;

namespace Zenlelio.Micro.Analyzing.Processing
{
	/// <summary>
	/// Encapsulates the functionality need for image analysis Run mode.
	/// </summary>
	public class AnalyzerWizardRun : AnalyzerWizardBase
	{
		/// <summary>
		/// Accessor whose regions were last loaded or activated; saving targets its bounds and does
		/// nothing while it is null.
		/// </summary>
		private CyriTix.ImageAccessor lastImageAccessor;

		/// <summary>
		/// Constructor with attribute setting.
		/// </summary>
		/// <param name="ias">Image analysis setting</param>
		public AnalyzerWizardRun(ImageAnalysisSetting ias)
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
			// The chord offset is the ROI origin relative to ImageOffsetW, truncated to int and
			// negated. Example: ROI at (40, 30) with ImageOffsetW (10.5, 5) gives x0 = 29, y0 = 25
			// and an offset of (-29, -25).
			x0 = (int)(this.AnalyzerParameter.Roi.X - this.AnalyzerParameter.ImageOffsetW.X);
			y0 = (int)(this.AnalyzerParameter.Roi.Y - this.AnalyzerParameter.ImageOffsetW.Y);
			this.AnalyzingFunction.AnalyzerData.Measure.SetChordOffset(-x0, -y0);
			this.AnalyzingFunction.AnalyzerData.Measure.SetScale(this.AnalyzerParameter.InputImageAccessor);
			

			// Final with mustExec applies the conditions. Final without mustExec runs with no
			// condition and then connects. Non-final with mustExec teaches, and otherwise it runs
			// with no condition and no connect.
			if (final)
			{
				if (mustExec)
				{
					this.AnalyzingFunction.Analyzer.ApplyCondition(this.AnalyzerParameter, ConditionMode.Apply);
				}
				else
				{
					this.AnalyzingFunction.Analyzer.ApplyCondition(this.AnalyzerParameter, 
						ConditionMode.NoCondition);
					this.AnalyzingFunction.Connect(this.AnalyzerParameter);
				}
			}
			else
			{
				if (mustExec)
				{
					this.AnalyzingFunction.Analyzer.ApplyCondition(this.AnalyzerParameter,
					ConditionMode.Teach);
				}
				else
				{
					this.AnalyzingFunction.Analyzer.ApplyCondition(this.AnalyzerParameter,
						ConditionMode.NoCondition);
				}
			}
			// Restores the offset that AutoSegment saved before zeroing the parameter's offset.
			this.AnalyzerParameter.ImageOffset = this.SegmentationImageOffset;
			
			analyzer2dResult.RegionsCollection = this.AnalyzerData.RegionsCollection;
			analyzer2dResult.ImageOffset = this.SegmentationImageOffset;
			analyzer2dResult.ImageOffsetW = this.AnalyzerParameter.ImageOffsetW;

			return analyzer2dResult;
		}


		/// <summary>
		/// Activate interactive segmentation for all processing steps required
		/// </summary>
		/// <returns>Act. regions collection with an semi segmentation</returns>
		public override Analyzer2dResult ActivateInteractiveSegmentation()
		{
			Analyzer2dResult result = new Analyzer2dResult();

			// The cloned setting is the one passed to the run or stored on the document.
			Regions.ImageAnalysisSetting ias = this.AnalyzerData.ImageAnalysisSetting.Clone() as Regions.ImageAnalysisSetting;
			

			if (ias.AnalysisStepCollection.ExistAutomaticSegmentationStep)
			{
				// The callback does nothing; the regions are read back through
				// LoadCurrentImageAccessorRegions after Run returns.
				RunAnalyzerCallback callback = delegate() { }; // do nothing anonymous delegate

				Imaging.ImageDocument imageDocument = this.AnalyzerParameter.InputImageAccessor.ContainerDocument;
				Imaging.ImageDocument maskImageDocument = this.AnalyzerParameter.InputMaskImageAccessor != null ? this.AnalyzerParameter.InputMaskImageAccessor.ContainerDocument : null;
				RunAnalyzer.Run(imageDocument, maskImageDocument, ias, AnalyzerModes.SegmentOnly, RunAnalyzer.RunAnalyzerProcessingMode.Synchronous, AnalyzerResultSinkType.Embed, callback);

				// Cleared in both branches so the loaded collection replaces whatever was shown
				// before.
				this.RegionsCollectionInteractive = null;
				result = this.LoadCurrentImageAccessorRegions();
			}
			else
			{
				this.RegionsCollectionInteractive = null;
				this.ImageDocument.ImageAnalysisSetting = ias;
				
				result = this.LoadCurrentImageAccessorRegions();
			}
			lastImageAccessor = this.AnalyzerParameter.InputImageAccessor;
			return result;
		}


		/// <summary>
		/// Load regions collection from current image accessor
		/// </summary>
		/// <returns>Act. regions collection</returns>
		public override Analyzer2dResult LoadCurrentImageAccessorRegions()
		{
			Analyzer2dResult result = new Analyzer2dResult();

			CyriTix.ImageAccessor imageAccessor = this.AnalyzerParameter.InputImageAccessor;

			// Stored results are looked up by document and by the current accessor's bounds. Both
			// branches attach the current setting to every region and return the parameter's
			// current offsets.
			Analyzer2dResult savedResult = Analyzer2dPersister.GetAnalyzer2dResult(this.ImageDocument, imageAccessor.Bounds);
			if (savedResult != null)
			{
				Regions.Regions2dCollection rc = savedResult.RegionsCollection;
				foreach (Regions.Regions2d r in rc)
				{
					r.ImageAnalysisSetting = this.AnalyzerData.ImageAnalysisSetting;
				}
				
				this.RegionsCollectionInteractive = savedResult.RegionsCollection;

				result.RegionsCollection = this.RegionsCollectionInteractive;
				result.ImageOffset = this.AnalyzerParameter.ImageOffset;
				result.ImageOffsetW = this.AnalyzerParameter.ImageOffsetW;
			}
			else
			{					
				// With nothing stored, the regions are built on the parameter's own collection,
				// which then becomes the interactive one.
				this.EnsureRegions(this.AnalyzerParameter);
				
				this.RegionsCollectionInteractive = this.AnalyzerParameter.RegionsCollection;

				result.RegionsCollection = this.RegionsCollectionInteractive;
				result.ImageOffset = this.AnalyzerParameter.ImageOffset;
				result.ImageOffsetW = this.AnalyzerParameter.ImageOffsetW;

				Regions.Regions2dCollection rc = result.RegionsCollection;
				foreach (Regions.Regions2d r in rc)
				{
					r.ImageAnalysisSetting = this.AnalyzerData.ImageAnalysisSetting;
				}
			}
			this.lastImageAccessor = this.AnalyzerParameter.InputImageAccessor;
			return result;
		}

		/// <summary>
		/// Save regions collection to last image accessor
		/// </summary>
		public override void SaveLastImageAccessorRegions()
		{
			// Does nothing until a load or activation has recorded an accessor and an interactive
			// collection exists.
			if (this.lastImageAccessor != null && (this.RegionsCollectionInteractive != null))
			{
				// Uses the main function's own parameter object rather than AnalyzerParameter,
				// pointing it at the image whose regions were last loaded or activated.
				Apl.Analyzer2dParameter ap = this.AnalyzingFunction.AnalyzingParameter;
				ap.InputImageAccessor = this.lastImageAccessor;
				// Regions are sized to the full accessor bounds, not to the ROI, before
				// connecting.
				this.RegionsCollectionInteractive.SetImageSize(ap.InputImageAccessor.Bounds.SizeX, ap.InputImageAccessor.Bounds.SizeY);					
				
				ap.RegionsCollection = this.RegionsCollectionInteractive;
				this.InteractiveAnalyzingFunction.Connect(ap);
				Analyzer2dResult result = new Analyzer2dResult();
				result.RegionsCollection = ap.RegionsCollection;
				result.RegionInstanceCollection = ap.RegionInstanceCollection;
				// The ROI is cleared after the collections are taken and before the offsets are
				// copied into the result.
				ap.Roi = Int32Rect.Empty;
				result.ImageOffset = ap.ImageOffset;
				result.ImageOffsetW = ap.ImageOffsetW;

				// The result is stored for the bounds of the accessor recorded at load time, with
				// the name ImageAnalysis:1.
				Analyzer2dPersister.SetAnalyzer2dResult(this.ImageDocument, "ImageAnalysis:1", this.lastImageAccessor.Bounds, result);
			}			
		}

		#endregion
	}
}
