/*
 * The per-slice correction of the SIM reconstruction and the ROI test that chooses between the
 * composer and direct proxies.
 */
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing
{
	public partial class ApoTomeProcessing
	{
		/// <summary>
		/// The correction of one slice: without a correction mode the block's correction as it is;
		/// else the grating measured on the slice's phase images (projection profiles and period,
		/// GratingInfo.Update) and the weights and phases corrected on them.
		/// </summary>
		protected SimCorrection GetSimCorrection(Image2d[] phaseImages)
		{
			if (this.CorrectionMode == Primitives.SimCorrectionMode.None)
			{
				return this.correction.Clone();
			}

			GratingInfo gratingInfo = this.correction.GratingInfo.Clone();
			gratingInfo.Update(phaseImages);
			int order = this.ProcessingMode == Primitives.ApoTomeProcessingMode.RawData ? 2 : this.SectionedOrder + 1;
			return new SimCorrection(gratingInfo, this.CorrectionMode, order, this.Tolerance);
		}

		/// <summary>
		/// True when a ROI limits X or Y of the input.
		/// </summary>
		private bool RoiBoundsInvolveXY()
		{
			SubsetBounds roi = this.RoiBounds;
			if (roi == null || this.Input == null)
			{
				return false;
			}

			SubsetBounds bounds = this.Input.Bounds;
			return (roi.ValidX && (roi.StartX != bounds.StartX || roi.SizeX != bounds.SizeX))
				|| (roi.ValidY && (roi.StartY != bounds.StartY || roi.SizeY != bounds.SizeY));
		}
	}
}
