/*
 * Combines a set of phase-shifted stripe-pattern images into one sectioned or widefield image by
 * handing the pixel data to a SimReconstruction. ExecuteImage2d is the static entry point. It
 * builds a configured instance and a SimNormalizationInfo, and in MinMax mode it runs Execute
 * twice: first with no output, so only the minimum and maximum are gathered, then again to write
 * the output scaled by factors taken from those extremes. Execute checks the phase count and locks
 * the images. When local-intensity correction is on, it first computes per-pixel weights into a
 * temporary Int32 stack over an enlarged region, then reconstructs through the static wrappers.
 */
using System;
using System.Linq;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;
using System.Windows;

namespace Zenlelio.Micro.Processing.Primitives
{
	public partial class ApoTomeProcessing2d : ImageProcessingPrimitive2d
	{
  	/// <summary>
  	/// Does the actual computation, so it must be set before Execute, with one PhaseAngles entry
  	/// per input image; its CorrectionMode also decides whether weights and a border are used.
  	/// </summary>
  	public SimReconstruction Reconstruction {
			get;
			set;
		}

		/// <summary>
		/// Only GratingPeriod is read here; half of it, rounded, sets the border radius for the
		/// weight computation.
		/// </summary>
		public GratingInfo GratingInfo {
			get;
			set;
		}

		public ApoTomeProcessingMode ProcessingMode {
			get;
			set;
		}

		/// <summary>
		/// Sets the weighting factor for noise suppresion in the sectioning process.
		/// </summary>
		public double Epsilon {
			get;
			set;
		}

		/// <summary>
		/// Reconstruction order used for sectioned output; Widefield mode replaces it with 0.
		/// </summary>
		public int SectionedOrder {
			get;
			set;
		}

		/// <summary>
		/// When set, GetBorder2d makes the border five times the half-period radius.
		/// </summary>
		public bool UseTiling {
			get;
			set;
		}

		/// <summary>
		/// When true, the output path calls ExecuteOnData; when false, it calls
		/// ExecuteOnDataMinMax.
		/// </summary>
		public bool MinMaxMode {
			get;
			set;
		}

		/// <summary>
		/// Passed unchanged to every reconstruction call.
		/// </summary>
		public bool UseTPL {
			get;
			set;
		}

 		/// <summary>
 		/// Forwards to the reconstruction's MinMax variant; the two false flags are fixed for every
 		/// caller.
 		/// </summary>
 		public static void ExecuteOnDataMinMax(
			Image2dData[] inputDataArray,
			Image2dData outputData,
			int order,
			SimReconstruction reconstruction,
			bool useTPL)
		{
			reconstruction.ReconstructImageDataMinMax (
				inputDataArray ,
				outputData ,
				order ,
				false, false, useTPL);
		}

 		/// <summary>
 		/// Same as the overload above, but also passes one weight plane per phase except the last.
 		/// </summary>
 		public static void ExecuteOnDataMinMax(
			Image2dData[] inputDataArray,
			Image2dData[] sabcWeightsArray,
			Image2dData outputData,
			int order,
			SimReconstruction reconstruction,
			bool useTPL)
		{
			reconstruction.ReconstructImageDataMinMax (
				inputDataArray ,
				sabcWeightsArray,
				outputData ,
				order ,
				false, false, useTPL);
		}

		/// <summary>
		/// Executes the apotome primitive on 2d image data.	This can be used in primitives that use ApoTomeProcessing2d as an inner primitive in order 
		/// to re-use primitive execution, in a loop for example.
		/// </summary>
 		public static void ExecuteOnData(
			Image2dData[] inputDataArray,
			Image2dData outputData,
			int order,
			SimReconstruction reconstruction,
			bool useTPL)
		{
			reconstruction.ReconstructImageData (
				inputDataArray ,
				outputData ,
				order ,
				false, false, useTPL);
		}

		/// <summary>
		/// Executes the apotome primitive on 2d image data.	This can be used in primitives that use ApoTomeProcessing2d as an inner primitive in order 
		/// to re-use primitive execution, in a loop for example.
		/// </summary>
 		public static void ExecuteOnData(
			Image2dData[] inputDataArray,
			Image2dData[] sabcWeightsArray,
			Image2dData outputData,
			int order,
			SimReconstruction reconstruction,
			bool useTPL)
		{
			reconstruction.ReconstructImageData (
				inputDataArray ,
				sabcWeightsArray,
				outputData ,
				order ,
				false, false, useTPL);
		}

		/// <summary>
		/// Only collects extremes into the reconstruction's NormalizationInfo and writes no image;
		/// Execute takes this path when OutputArray is null.
		/// </summary>
		public static void GetReconstructionMinMax(
			Image2dData[] inputDataArray,
			int order,
			SimReconstruction reconstruction,
			bool useTPL)
		{
			reconstruction.ReconstructionMinMax (
				inputDataArray,
				order,
				false, false, useTPL);
		}

		/// <summary>
		/// Weighted counterpart of the min/max pass, used when local-intensity correction is
		/// active.
		/// </summary>
		public static void GetReconstructionMinMax(
			Image2dData[] inputDataArray,
 			Image2dData[] sabcWeightsArray,
			int order,
			SimReconstruction reconstruction,
			bool useTPL)
		{
			reconstruction.ReconstructionMinMax (
				inputDataArray,
				sabcWeightsArray,
				order,
				false, false, useTPL);
		}

		/// <summary>
		/// Create Image2d output and calculate normalization input (min, max).
		/// </summary>
		public static void ExecuteImage2d(
			Image2d[] inputImages2d,
		 	Image2d outputImage2d,
			int validBits,
			double[] phases,
			ApoTomeProcessingMode processingMode,
			SimCorrectionMode correctionMode,
			int sectionedOrder, 	
			double epsilon,
			double gratingPeriod,
			NormalizeMode normalizationMode,
			int normalizeSaturationThreshold
		)
		{	     
      // Sizes the output like the first phase image, allocating data only, so that both passes
      // write into matching geometry.
      outputImage2d.InitializeFrom(inputImages2d[0], Image2dInitializeModes.CreateDataOnly);
      Image2d[] outputImage2dArray = new Image2d[] { outputImage2d };

			// Zero means the full component depth, so a 16-bit component type gives a ClipValue of
			// 65535.
			if (validBits == 0)
			{
				validBits = PixelHelper.GetComponentBitCount(inputImages2d[0].PixelType);
			}

			var apoTomeProcessing2d	= new ApoTomeProcessing2d ();
			apoTomeProcessing2d.ProcessingMode	= processingMode;
			apoTomeProcessing2d.SectionedOrder		= sectionedOrder;
			apoTomeProcessing2d.Epsilon						= epsilon;
			// The reconstruction is built with sectionedOrder + 1.
			apoTomeProcessing2d.Reconstruction		= new SimReconstruction (phases, sectionedOrder + 1, correctionMode);
			// The two NaN values are never read in this class; only the period is used.
			apoTomeProcessing2d.GratingInfo				= new GratingInfo(gratingPeriod, double.NaN, double.NaN);

			SimNormalizationInfo normalizationInfo = new SimNormalizationInfo();
			normalizationInfo.NormalizationMode = normalizationMode;
			// Largest value that fits in validBits bits, for example 12 bits gives 4095.
			normalizationInfo.ClipValue = validBits >= 31 ? int.MaxValue : (1 << validBits) - 1;

			normalizationInfo.SaturationThreshold = normalizeSaturationThreshold;

			// Starts the extremes at opposite limits so that the first measured value replaces
			// each of them.
			normalizationInfo.MaxSectioned = float.MinValue;
			normalizationInfo.MinSectioned = float.MaxValue;
			normalizationInfo.MaxWidefield = float.MinValue;
			normalizationInfo.MinWidefield = float.MaxValue;

			apoTomeProcessing2d.Reconstruction.NormalizationInfo = normalizationInfo;

			if (normalizationInfo.NormalizationMode == NormalizeMode.MinMax)
			{
				//min max to execute
				apoTomeProcessing2d.InputArray			= inputImages2d;
				// A null output makes Execute run only GetReconstructionMinMax, filling the
				// extremes without producing an image.
				apoTomeProcessing2d.OutputArray			= null;
				apoTomeProcessing2d.Execute();

				normalizationInfo = apoTomeProcessing2d.Reconstruction.NormalizationInfo;

				//normalization with norm factor and norm offset
				float maxSectioned = normalizationInfo.MaxSectioned;
				float minSectioned = normalizationInfo.MinSectioned;
				float maxWidefield = normalizationInfo.MaxWidefield;
				float minWidefield = normalizationInfo.MinWidefield;

				// Scales the measured range onto 0..ClipValue, for example a minimum of 100, a
				// maximum of 4195 and a clip of 4095 give factor 1.0 and offset -100; an empty
				// range falls back to factor 0.5 and offset 1.
				normalizationInfo.NormFactorSectioned = maxSectioned - minSectioned != 0 ?
					normalizationInfo.ClipValue / (maxSectioned - minSectioned) :
					0.5f;
				normalizationInfo.NormOffsetSectioned = maxSectioned - minSectioned != 0 ?
					-minSectioned :
					1f;

				normalizationInfo.NormFactorWidefield = maxWidefield - minWidefield != 0 ?
					normalizationInfo.ClipValue / (maxWidefield - minWidefield) :
					0.5f;
				normalizationInfo.NormOffsetWidefield = maxWidefield - minWidefield != 0 ?
					-minWidefield :
					1f;

				normalizationInfo.IsValid			= true;
				apoTomeProcessing2d.Reconstruction.NormalizationInfo = normalizationInfo;
			}

			// Second pass, or the only one when not in MinMax mode, this time writing into the
			// output.
			apoTomeProcessing2d.InputArray	= inputImages2d;
			apoTomeProcessing2d.OutputArray	= outputImage2dArray;
			apoTomeProcessing2d.Execute ();
		}


		/// <summary>
		/// Rejects complex pixel types and Bgr48; every other type is accepted.
		/// </summary>
		public override bool SupportsInputPixelType(PixelType pixelType)
		{
			bool isSupported = ! PixelHelper.IsComplex(pixelType) &&
				pixelType != PixelType.Bgr48;

			return isSupported;
		}

		public override void Execute()
		{
			// Raw data needs no reconstruction, so the inputs are left untouched and no output is
			// written.
			if (this.ProcessingMode == ApoTomeProcessingMode.RawData)
			{
				return;
			}

			// Hands the current site to the reconstruction for the duration of the run and clears
			// it again at the end.
			this.Reconstruction.SiteHelper.Site = this.ExecuteSite;
			try
			{

			int phaseCount = this.InputArray.Length;

			// Each input image must match one phase angle, otherwise the reconstruction would be
			// fed the wrong number of frames.
			if (phaseCount != this.Reconstruction.PhaseAngles.Length)
			{
				throw new ArgumentException(
					"Number of input phases does not match with phase count."
				);
			}

			Image2dData[] inputDataArray = new Image2dData[phaseCount];

			// Widefield output is reconstructed with order 0, whatever SectionedOrder is.
			int order = this.ProcessingMode == ApoTomeProcessingMode.Widefield ?
				0 :
				this.SectionedOrder;

			using (var indataLock = new ImageDataLock (InputArray))
			using (var outDataLock = new ImageDataLock (OutputArray))
			{
				// Only the local-intensity correction modes need per-pixel weights and the
				// enlarged working region.
				if (this.Reconstruction.CorrectionMode == SimCorrectionMode.LocalIntensity ||
				    this.Reconstruction.CorrectionMode == SimCorrectionMode.GlobalPhaseAndLocalIntensity)
				{
					//border
					//apply initial border (to close filter section)
					Image2dBorder initialBorder = GetBorder2d();
					Image2dBorder innerBorder = GetBorder2d();
					// Shrinks the border by half the grating period, rounded, so a period of 7
					// removes 4 pixels per side; when GetBorder2d already returned exactly that
					// radius, the result is empty.
					innerBorder.Deflate((int)(this.GratingInfo.GratingPeriod / 2.0 + 0.5));	//divide by 2 (get the radial value)
					int	width	= InputArray [0].Width;
					int height = InputArray [0].Height;

					Image3dBorder initialBorder3d = new Image3dBorder(
									initialBorder.left,
									initialBorder.top,
									0,
									initialBorder.right,
									initialBorder.bottom,
									0,
									innerBorder.Mode);

					// With an empty inner border, the weight stack's border is doubled on each
					// side.
					if (innerBorder.IsEmpty)
						initialBorder3d.Inflate(initialBorder3d);
					
			      // One Int32 weight plane per phase except the last, carrying the outer border.
			      using (Image3d img = new Image3d(width, height, (phaseCount - 1), PixelType.Gray32Float, initialBorder3d))
			      {
						Image3dBorder innerInitalBorder = new Image3dBorder(
							innerBorder.left,
							innerBorder.top,
							0,
							innerBorder.right,
							innerBorder.bottom,
							0,
							innerBorder.Mode);
						// Grows the planes by the inner border too, so they cover the same
						// enlarged area as the inputs.
						img.InflateSize (innerInitalBorder);
	
						// Presets every weight to 1 before the weights are computed.
						img.Clear(1);
						using (var imgdataLock = new ImageDataLock (img))
						{
							Image2d[] innerInputImages2d = new Image2d[phaseCount-1];
							Image2dData[] innerInputImages2dData = new Image2dData[phaseCount-1];

              // The inputs are enlarged so that weights are computed beyond the output area; the
              // Data references are re-read because the size has just changed.
              for (int i=0; i < phaseCount; ++i)	//Get weights w/o tiling
							{
								InputArray[i].InflateSize(innerBorder);
								inputDataArray[i] = InputArray[i].Data;

								if (i < phaseCount - 1)
								{
									innerInputImages2d[i] = img [i];
									innerInputImages2dData[i] = img [i].Data;
								}
							}

							// An empty inner border lets the raw data arrays be passed; otherwise
							// the Image2d objects are passed, each call with its own final flag.
							if (innerBorder.IsEmpty)
							{
								GetSABCWeightsArrayNoTiling (
									inputDataArray,
									innerInputImages2dData,
									this.Reconstruction.CorrectionWeights,
									(float)this.Epsilon,
									this.GratingInfo.GratingPeriod,
									null,
	                true);
							}
							else
							{
								GetSABCWeightsArrayNoTiling (
									InputArray,
									innerInputImages2d,
									this.Reconstruction.CorrectionWeights,
									(float)this.Epsilon,
									this.GratingInfo.GratingPeriod,
									null,
                  false);
							}

							// Restores the original input size before reconstruction and re-reads
							// every Data reference, so the reconstruction sees the original area
							// again.
							for (int i=0; i < phaseCount; ++i)	//Reconstruction
							{
								InputArray[i].DeflateSize(innerBorder);
								inputDataArray[i] = InputArray[i].Data;

								if (i < phaseCount - 1)
								{
									innerInputImages2d[i] = img [i];
									innerInputImages2dData[i] = img [i].Data;
								}
							}

  						if (this.OutputArray != null)
  						{
							if (this.MinMaxMode)
							{
								ExecuteOnData (
									inputDataArray,
									innerInputImages2dData,
									this.OutputArray[0].Data,
									order,
									this.Reconstruction,
									this.UseTPL);
							}
							else
							{
								ExecuteOnDataMinMax (
  									inputDataArray,
  									innerInputImages2dData,
  	  							this.OutputArray[0].Data,
  	  							order,
  	  							this.Reconstruction,
  									this.UseTPL);
							}
  						}
  						else
  						{
                GetReconstructionMinMax (
  									inputDataArray,
  									innerInputImages2dData,
  	  							order,
  	  							this.Reconstruction,
  									this.UseTPL);
  						}
						}
			      }
				}
				else
				{
          // Without local correction, the inputs are used at their current size and no weights are
          // computed.
          for (int i=0; i < phaseCount; i++)
					{
						inputDataArray[i] = this.InputArray[i].Data;
					}

					if (this.OutputArray != null)
					{
						if (this.MinMaxMode)
						{
							ExecuteOnData(inputDataArray,
							              this.OutputArray[0].Data,
                				order,
                				this.Reconstruction,
						              this.UseTPL);
						}
						else
						{
							ExecuteOnDataMinMax(inputDataArray ,
							                    this.OutputArray[0].Data ,
              					      	order,
              							  this.Reconstruction,
						                this.UseTPL);
						}
					}
					else
					{
						GetReconstructionMinMax(inputDataArray ,
						                        order ,
        							          this.Reconstruction,
						                      this.UseTPL);
					}
				}
			}

			}
			finally
			{
				this.Reconstruction.SiteHelper.Site = null;
			}
		}

		/// <summary>
		/// Border the pipeline must supply around each input: none unless local-intensity
		/// correction is active, otherwise half the grating period rounded, for example 4 for a
		/// period of 7, or 20 with tiling.
		/// </summary>
		public override Image2dBorder GetBorder2d()
		{
			if (this.Reconstruction != null)
			{
				if ((Reconstruction.CorrectionMode == SimCorrectionMode.LocalIntensity) ||
				    (Reconstruction.CorrectionMode == SimCorrectionMode.GlobalPhaseAndLocalIntensity))
				{
					if (this.UseTiling)
					{
						return new Image2dBorder((int)(this.GratingInfo.GratingPeriod / 2.0 + 0.5) * 5);
					}
					else
					{
						return new Image2dBorder((int)(this.GratingInfo.GratingPeriod / 2.0 + 0.5));
					}
				}
			}

			return Image2dBorder.Empty;
		}

		/// <summary>
		/// Collapses the H range to a single plane, because the phases are merged into one image;
		/// RawData keeps every plane.
		/// </summary>
		public override CyriTix.SubsetBounds GetBounds(ImageDocument referenceImage)
		{
			SubsetBounds subsetBounds = referenceImage.Bounds.Clone();

			//set only one phase unless raw data is requested
			if (ProcessingMode != ApoTomeProcessingMode.RawData)
			{
	  	  subsetBounds.StartH = 0;		
				subsetBounds.SizeH = 1;
			}

			return subsetBounds;
		}

		/// <summary>
		/// Copies the whole input buffer into the output with pixel-type conversion, offset by the
		/// difference between the two left and top borders; for example, borders of 8 and 4 place
		/// the copy 4 pixels in.
		/// </summary>
		private static void ConvertPixelType(Image2dData inputData,
			Image2dData outputData)
		{
			Int32Rect				maskRect		= Int32Rect.Empty;
			int relativeX = outputData.border.left - inputData.border.left;
			int relativeY = outputData.border.top - inputData.border.top;

			// Limits the copy to what fits in the output after the offset.
			int copyWidth = Math.Min(
				outputData.TotalWidth - relativeX,
				inputData.TotalWidth
			);

			int copyHeight = Math.Min(
				outputData.TotalHeight - relativeY,
				inputData.TotalHeight
			);

			Int32Rect inputCopyRect = new Int32Rect(
				0, 0,
				inputData.TotalWidth ,
				inputData.TotalHeight
			);

			Int32Rect outputCopyRect = new Int32Rect(
				relativeX, relativeY,
				copyWidth, copyHeight
			);

			PixelConverter.CopyPixels(
				inputData.GetDataBuffer(),
				inputData.GetStride(),
				inputCopyRect,
				inputData.PixelType,
				maskRect,
				outputData.GetDataBuffer(),
				outputData.GetStride(),
				outputCopyRect,
				outputData.PixelType,
				maskRect,
				null
			);
		}
	}
}
