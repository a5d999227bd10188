/*
 * Reconstructs three-beam SIM frames by separating the illumination orders from raw images,
 * weighted when weight images are given, and writing one order to an output image. Linear
 * reconstruction needs the grating frequency and start phase, which only the second constructor
 * sets; otherwise both stay NaN and GetSeparatedOrders rejects linear requests.
 * ReconstructImageDataMinMax sends integer outputs, except order 0 without normalization, through
 * a temporary image and ClipScale; everything else goes straight to ReconstructImageData.
 */
using System;
using System.Linq;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Primitives;
namespace Zenlelio.Micro.Processing
{
	/// <summary>
	/// This class implements structured illumination reconstruction of 3-beam SIM raw images.
	/// </summary>
	public partial class SimReconstruction : OrderSeparation
	{
		double omega;
		double ny;
		SimNormalizationInfo normalizeInfo;
		public SimReconstruction(double[] phaseAngles, int orderCount, SimCorrectionMode correctionMode) 
			: base(phaseAngles, orderCount, correctionMode)
		{
			// NaN marks both values as unknown; Omega and StartPhase can set them later.
			omega = double.NaN;
			ny = double.NaN;
		}

		/// <summary>
		/// SIM reconstruction ctor with grating period and start phase, as needed for linear reconstruction.
		/// </summary>
		public SimReconstruction(double[] phaseAngles, int orderCount, SimCorrectionMode correctionMode, double gratingPeriod, double startPhase) 
			: base(phaseAngles, orderCount, correctionMode)
		{
			// Angular frequency from the period: a period of 8 gives about 0.785.
			omega = 2 * Math.PI / gratingPeriod;
			ny = startPhase;
		}

		/// <summary>
		/// Clone ctor.
		/// </summary>
		private SimReconstruction(SimReconstruction other) : base(other)
		{
			this.omega = other.omega;
			this.ny = other.ny;
			this.normalizeInfo = other.normalizeInfo;
		}

		/// <summary>
		/// Returns the grating angular frequency.
		/// </summary>
		public double Omega 
		{ get { return omega; } set { omega = value; } }

		/// <summary>
		/// Returns the grating initial phase.
		/// </summary>
		public double StartPhase { get { return ny; } set { ny = value; } }

		/// <summary>
		/// Properties for transform scaling.
		/// </summary>
		public SimNormalizationInfo NormalizationInfo
		{ get { return this.normalizeInfo; } set { this.normalizeInfo = value; } }

		ExecutionSiteHelper siteHelper = new ExecutionSiteHelper("SIM reconstruction ...");
		/// <summary>
		/// Returns the execution site helper of the reconstruction.
		/// </summary>
		public ExecutionSiteHelper SiteHelper { get { return siteHelper; } }


		/// <summary>
		/// Reconstructs the frame data from the input [3] images.
		/// </summary>
		public void ReconstructImageDataMinMax(Image2dData[] inputDataArray, Image2dData outputData, int order, bool linear, bool isSideBySide, bool useTPL = true)
		{
			// Passing null weights selects unweighted order separation.
			ReconstructImageDataMinMax(inputDataArray, null, outputData, order, linear, isSideBySide, useTPL);
		}

		/// <summary>
		/// Reconstructs the frame data from the input [3] images.
		/// </summary>
		public void ReconstructImageDataMinMax(Image2dData[] inputDataArray, Image2dData[] weightsDataArray, Image2dData outputData, int order, bool linear, bool isSideBySide, bool useTPL = true)
		{
			if (isSideBySide)
			{
				// Side-by-side output always throws here.
				throw new NotSupportedException("Not yet implemented.");
			}
			// Order 0 without normalization is written directly, whatever the pixel type.
			bool returnOrder = this.normalizeInfo.NormalizationMode == NormalizeMode.None && order == 0;
			if (!returnOrder && PixelHelper.GetIsInteger(outputData.PixelType))
			{
				// The temporary reconstruction is locked while ClipScale reads it and is disposed
				// afterwards, so only the scaled result reaches the integer output.
				using (var image2d = ReconstructImageDataMinMax(inputDataArray, weightsDataArray, order, linear, isSideBySide, useTPL))
				{
					using (var imageLock = new ImageDataLock(image2d))
					{
						ClipScale(inputDataArray, image2d.Data, outputData, order, useTPL);
					}
				}
				return;
			}
			ReconstructImageData(inputDataArray, weightsDataArray, outputData, order, linear, isSideBySide, useTPL);
		}

		/// <summary>
		/// Reconstructs the frame data from the input [3] images.
		/// </summary>
		public void ReconstructImageData(Image2dData[] inputDataArray, Image2dData outputData, int order, bool linear, bool isSideBySide, bool useTPL = true)
		{
			ReconstructImageData(inputDataArray, null, outputData, order, linear, isSideBySide, useTPL);
		}


		/// <summary>
		/// Reconstructs and scales the image data to its MinMax over the full range. 
		/// </summary>
		public void ReconstructionMinMax(Image2dData[] inputDataArray, int order, bool linear, bool isSideBySide, bool useTPL = true)
		{
			this.ReconstructionMinMax(inputDataArray, null, order, linear, isSideBySide, useTPL);
		}


		/// <summary>
		/// Returns A COPY for this SIM Reconstruction.
		/// </summary>
		public SimReconstruction Clone()
		{
			return new SimReconstruction(this);
		}


		/// <summary>
		/// Separates the orders of the input images, weighted when weights are given.
		/// </summary>
		private Image2d[] GetSeparatedOrders(Image2dData[] inputDataArray, Image2dData[] weightsDataArray, int order, bool linear, bool useTPL = true)
		{
			// Valid orders run from 0 to OrderCount - 1: with three orders, 2 is the highest.
			if (order > OrderCount - 1)
			{
				throw new ArgumentException("Insufficient number of orders to be extracted.");
			}
			if (linear)
			{
				// Checked before any separation work starts, so a missing period or start phase
				// fails at once.
				if (double.IsNaN(this.omega) || double.IsNaN(this.ny))
				{
					throw new ArgumentException("Linear reconstruction requires grating period and start phase.");
				}
			}
			// Four separation routines cover TPL on or off, with or without weights; order and
			// linear serve here only for the checks above.
			if (useTPL)
			{
				if (weightsDataArray == null)
				{
					return SeparateImageDataParallel(inputDataArray);
				}
				else
				{
					return SeparateImageDataParallel(inputDataArray, weightsDataArray);
				}
			}
			else
			{
				if (weightsDataArray == null)
				{
					return SeparateImageData(inputDataArray);
				}
				else
				{
					return SeparateImageData(inputDataArray, weightsDataArray);
				}
			}
		}
	}
}
