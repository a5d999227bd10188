/*
 * Builds a point spread function from a 3D stack that holds a single bead, working on each Z stack
 * per channel and time point. Execute3d runs in two modes. When there is no output it finds the
 * brightest tile position and merges it into maxPosVector. When there is an output it calls
 * CopyCenterGetCropBox with a 1/maxIntensity scale and widens cropBox. Once beadLocation is set,
 * PreExecute3d shifts each block so the bead lands at its centre. Sub-functions for extrema
 * search, stack correction and subset cropping run through the shared composer, and lockObj
 * serialises the merges made by parallel tiles.
 */
#region | Header |
using System;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using System.Windows;


using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Processing.Components;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Reflection;

using Vector = Zenlelio.Micro.Processing.Numerics.Vector;
#endregion

namespace Zenlelio.Micro.Processing
{
	/// <summary>
	/// This Plugin creates a PSF in standard PSF/OTF format from an image containing a single bead.
	/// </summary>
	[ImageProcessing(AffectedImageParts.ImageMetadata | AffectedImageParts.Attachments,
		SupportedImageTypes=SupportedImageTypes.ImageDocument, RequiredImageDimensions=Dimensions.X | Dimensions.Y | Dimensions.Z)]
	[Function("PSFImport", "Creates a PSF from the given input image, containing one single sphere.")]
	public partial class PSFImport : ImageProcessingFunction1In1Out, IDynamicMetadata
	{
		#region Constants

		/// <summary>
		/// GetProgressWeight compares Diameter / minScale against this value, so a bead spanning
		/// more than 15 pixels adds a further 1 + subsets progress steps.
		/// </summary>
		private const int MinBeadPixelsForReAlignment = 15;
		private const int MaxIterations = 50;
		private const double AutoStopPercentage = 0.0025;
		private const double ScaleRationThreshold = 0.05;

		#endregion

		#region Constructors

		/// <summary>
		/// Guards cropBox and maxPosVector, which parallel tiles merge their results into from
		/// Execute3d.
		/// </summary>
		private object lockObj = new object();

		/// <summary>
		/// Constructor of the PSFImport plugin.
		/// </summary>
		public PSFImport()
		{
			// Sigma set here is only a starting value, because GetBeadLocations overwrites it with
			// its sigma argument before every run.
			this.localExtrema = new LocalExtrema()
			{
				IsJobmanagerVisible = false,
				SmoothingPrior = SmoothingPrior.DifferenceOfGaussians,
				Sigma = 5,
                DeltaSigma = 0.4,
				LogCurvature = -5,
				ExtremaInPositionList = true,
				CreatePositionList = true,
			};

			// Crops the PSF through a subset string built in GetThresholdCropping, and is hidden
			// from the job manager like the other sub-functions.
			createSubset = new CreateSubsetFlat() { IsJobmanagerVisible = false };

			this.stackCorrection = new StackCorrection()
			{
				IsJobmanagerVisible = false,
				CorrectionMode = ImageCorrectionModes.Background | ImageCorrectionModes.Flicker
			};

			this.psfConverter = new PSFConverter()
			{
				IsJobmanagerVisible = false,
				DestinationType = PsfTypes.Intensity
			};

			// Visible properties
			this.Metadata.Add(new FunctionPropertyMetadata("ZStackCorrection", "PSFImport_ZStackCorrection", null, true, ShowAllMode.ShowAlways));
			// Each property is registered before the defaults below are read from Metadata, so
			// this order must be kept or GetDefaultValue has no entry to look up.
			this.Metadata.Add(new FunctionPropertyMetadata("CircularAverage", "PSFImport_CircularAverage", null, false, ShowAllMode.ShowAlways));
			this.Metadata.Add(new FunctionPropertyMetadata("ThresholdCropping", "PSFImport_ThresholdCropping", null, true, ShowAllMode.ShowAlways));
			// Threshold is a percentage that Execute3d multiplies by 0.01, so the default 0.25
			// becomes a cutoff of 0.0025 of the normalised intensity.
			this.Metadata.Add(new FunctionPropertyMetadata("Threshold", "PSFImport_Threshold", new RangeMetadata(0.01, 5, 0.01, 0.1), 0.25, ShowAllMode.ShowAlways));
			this.Metadata.Add(new FunctionPropertyMetadata("IterativeRestoration", "PSFImport_IterativeRestoration", null, false, ShowAllMode.ShowNever));
			this.Metadata.Add(new FunctionPropertyMetadata("Diameter", "PSFImport_Diameter", new RangeMetadata(0.05, 50, 0.1, 1.0), 1.0, ShowAllMode.ShowNever));

			// Use metadata defaults
			this.Threshold = this.Metadata["Threshold"].GetDefaultValue<double>();
			this.Diameter = this.Metadata["Diameter"].GetDefaultValue<double>();
			this.ThresholdCropping = this.Metadata["ThresholdCropping"].GetDefaultValue<bool>();
			this.ZStackCorrection = this.Metadata["ZStackCorrection"].GetDefaultValue<bool>();
			this.CircularAverage = this.Metadata["CircularAverage"].GetDefaultValue<bool>();
			this.IterativeRestoration = this.Metadata["IterativeRestoration"].GetDefaultValue<bool>();
			// Runs after all defaults are set, so Threshold starts visible (ThresholdCropping
			// defaults to true) and Diameter starts collapsed (IterativeRestoration defaults to
			// false).
			this.UpdateMetadata();

			// The whole stack is needed to locate and centre the bead, so regions of interest are
			// turned off.
			this.CanRoiProcessing = false;

			// Flat-block tiling lets Execute3d run on several tiles at once, which is why its
			// merges lock on lockObj.
			this.BlockMode = Image3dTileMode.FlatBlocks;
			this.UseTiling = true;
		}
		#endregion

		#region Public Properties controling the function
		[FunctionProperty]
		public bool ZStackCorrection { get; set; }

		[FunctionProperty]
		public bool CircularAverage { get; set; }

		[FunctionProperty]
		public bool ThresholdCropping { get; set; }

		[FunctionProperty]
		public bool IterativeRestoration { get; set; }

		/// <summary>
		/// Percentage of maximum intensity used to threshold image to find bead extend.
		/// </summary>
		[FunctionProperty]
		public double Threshold { get; set; }

		/// <summary>
		/// Bead diameter in microns.
		/// </summary>
		[FunctionProperty]
		public double Diameter { get; set; }

		/// <summary>
		/// Shows Threshold only while ThresholdCropping is on and Diameter only while
		/// IterativeRestoration is on. It also rejects a Threshold outside 0–100, because the value
		/// is read as a percent.
		/// </summary>
		public void UpdateMetadata()
		{
			this.Metadata["Threshold"].Visibility = this.ThresholdCropping ? Visibility.Visible : Visibility.Collapsed;
			this.Metadata["Diameter"].Visibility = this.IterativeRestoration ? Visibility.Visible : Visibility.Collapsed;

			if (this.Threshold > 100 || this.Threshold < 0)
			{
				throw new ImageProcessingException("Theshold parameter must be in the interval 0-100.");
			}
		}
		#endregion

		public override bool SupportsInputPixelType(PixelType pixelType)
		{
			// Gray32Float is the only input pixel type this function accepts.
			return pixelType == PixelType.Gray32Float;
		}

		#region Progress helpers

		/// <summary>
		/// Holds the composer that runs the sub-functions, and is null when none is active.
		/// </summary>
		private FunctionComposer composer;

		public override ProgressInfo GetProgressInfo()
		{
			// The field is copied to a local first, so one read is used for both the null check
			// and the call, even if another thread resets the field in between.
			FunctionComposer composer = this.composer;
			ProgressInfo baseinfo = base.GetProgressInfo();
			return composer == null ? baseinfo : composer.GetProgressInfo(baseinfo);
		}
		#endregion

		protected override Image3dBorder GetBorder3d()
		{
			// Borrows the 3D binomial filter's border, so tiles get that filter's overlap margin.
			return new Binomial3d().GetBorder3d();
		}

		#region Private Variables

		private StackCorrection stackCorrection;
		private LocalExtrema localExtrema;
		private PSFConverter psfConverter;
		private CreateSubsetFlat createSubset;

		/// <summary>
		/// Stays null during the maximum search. A non-null value makes PreExecute3d re-centre
		/// blocks on element [0].
		/// </summary>
		private Vector[] beadLocation;
		/// <summary>
		/// Merged over all tiles as the smallest start and the largest extent per axis, then used
		/// by GetThresholdCropping.
		/// </summary>
		private Int32Box cropBox;
		/// <summary>
		/// Brightest intensity of the stack, and Execute3d scales copied data by its reciprocal.
		/// </summary>
		private double maxIntensity;
		private double minScale;
		/// <summary>
		/// Holds x, y, z and the intensity at index 3. GetBeadLocations resets it to −1 everywhere
		/// before each search.
		/// </summary>
		private Vector maxPosVector;

		#endregion

		protected override void PreExecuteOverride()
		{
			// Z, C and T are processed together, so each 3D stack per channel and time point is
			// one unit of work.
			this.ProcessingDimension = ImageDimension.Z | ImageDimension.C | ImageDimension.T;

			// Sanity checks
			var pluginHash = (this.Input as ImageDocument).DocumentSubType;
			// A document with no subtype, or with subtype PSF, passes. Any other plugin subtype is
			// rejected before processing starts.
			if (!string.IsNullOrEmpty(pluginHash) && pluginHash != "PSF")
			{
				throw new ImageProcessingException("Plugin images (except PSF) are not supported!");
			}
		}

		protected override void Execute3d(Image3d input3d, Image3d output3d, BlockContext tileContext)
		{
			// Copy Image Data. If ouput3d is set, this is the functions second execution.
			if (output3d != null)
			{
				// With ThresholdCropping off, −1 is passed in place of a cutoff fraction. When it
				// is on, Threshold 0.25 becomes 0.0025.
				Int32Box tileCropBox = this.CopyCenterGetCropBox(input3d, output3d, tileContext, this.ExecuteSite, this.cropBox, 1.0 / this.maxIntensity, (this.ThresholdCropping ? this.Threshold * 0.01 : -1));

				// Thread safe writes to cropBox
				lock (this.lockObj)
				{
					// Worked merge: cropBox X=10, Width=40 and a tile returning X=8, Width=44
					// leave X=8, Width=44. Start and extent are merged independently.
					this.cropBox.X = Math.Min(this.cropBox.X, tileCropBox.X);
					this.cropBox.Y = Math.Min(this.cropBox.Y, tileCropBox.Y);
					this.cropBox.Z = Math.Min(this.cropBox.Z, tileCropBox.Z);
					this.cropBox.Width = Math.Max(this.cropBox.Width, tileCropBox.Width);
					this.cropBox.Height = Math.Max(this.cropBox.Height, tileCropBox.Height);
					this.cropBox.Depth = Math.Max(this.cropBox.Depth, tileCropBox.Depth);
				}
			}
			// Find bead maximum.
			else
			{
				// maxPosVector is passed in as well as merged below, so every tile sees the same
				// shared vector.
				Vector maxTilePos = this.GetMaxPos(input3d, tileContext, this.ExecuteSite, this.maxPosVector);

				// Thread safe writes to maxPosVector
				lock (this.lockObj)
				{
					// A tile wins only with a strictly higher intensity at index 3. The reset
					// value −1 therefore loses to any real sample, and ties keep the first tile
					// merged.
					if (this.maxPosVector[3] < maxTilePos[3])
					{
						this.maxPosVector[0] = maxTilePos[0];
						this.maxPosVector[1] = maxTilePos[1];
						this.maxPosVector[2] = maxTilePos[2];
						this.maxPosVector[3] = maxTilePos[3];
					}
				}
			}
		}

		/// <summary>
		/// If one input pixelblocks can really map two output pixelblocks, this function
		/// gives you the chance to expand the output box to include both mapped regions.
		/// </summary>
		/// <remarks>If you expand tile size during PreExecuteTile3d than this will
		/// always lead to overlapping tiles. To avoid exceptions, either override GetSupportedPixelTypeRequired()
		/// to return a PixelType that does not use tiling or ensure that this function
		/// always returns false if used during previews.</remarks>
		protected override void PreExecute3d(BlockContext blockContext)
		{
			// The second execution has a valid beadLocation object that is used to properly align the block context.
			if (this.beadLocation != null)
			{
				// Worked case: input width 128 and output width 100 give a breaking offset of 64 −
				// 14 = 50. A bead at x 60.4 rounds to 60, so deltaX is 10 and the input box moves
				// +10 while the output box stays put. A bead at 40 gives −10, which leaves the
				// input box and moves the output box by −10.
				Int32Box inputBox    = blockContext.InputBoundingBox,
				         outputBox   = blockContext.OutputBoundingBox;

				// Calculate the bead offset from the input block center
				int beadOffsetX      = (int)(this.beadLocation[0][0] + 0.5),
				    beadOffsetY      = (int)(this.beadLocation[0][1] + 0.5),
				    beadOffsetZ      = (int)(this.beadLocation[0][2] + 0.5),

				// Calculate the block boundary overflow
				    breakingOffsetX = (inputBox.Width  >> 1) - ((inputBox.Width  - outputBox.Width ) >> 1),
				    breakingOffsetY = (inputBox. Height>> 1) - ((inputBox.Height - outputBox.Height) >> 1),
				    breakingOffsetZ = (inputBox.Depth  >> 1) - ((inputBox.Depth  - outputBox.Depth ) >> 1);

				// Positive deltas shift only the input box and negative deltas shift only the
				// output box, so neither box moves toward negative coordinates because of the
				// Math.Max and Math.Min clamps.
				int deltaX = beadOffsetX - breakingOffsetX,
				    deltaY = beadOffsetY - breakingOffsetY,
				    deltaZ = beadOffsetZ - breakingOffsetZ; // delta translation

				// Translate the input and block boxes to match bead positions
				blockContext.InputBox = new Int32Box( blockContext.InputBox.X + Math.Max(0, deltaX),
				                                      blockContext.InputBox.Y + Math.Max(0, deltaY),
				                                      blockContext.InputBox.Z + Math.Max(0, deltaZ),
				                                      blockContext.InputBox.Width,
				                                      blockContext.InputBox.Height,
				                                      blockContext.InputBox.Depth);
				blockContext.OutputBox = new Int32Box(blockContext.OutputBox.X + Math.Min(0, deltaX),
				                                      blockContext.OutputBox.Y + Math.Min(0, deltaY),
				                                      blockContext.OutputBox.Z + Math.Min(0, deltaZ),
				                                      blockContext.OutputBox.Width,
				                                      blockContext.OutputBox.Height,
				                                      blockContext.OutputBox.Depth);
			}
			// The base call comes last so that it sees the translated boxes.
			base.PreExecute3d(blockContext);
		}

		#region Private helpers

		/// <summary>
		/// Each channel must yield exactly one bead. The error names channels starting from 1.
		/// </summary>
		private static void CheckNoOfBeads(List<Vector[]> beadList)
		{
			for (int channel = 0; channel < beadList.Count; channel++)
			{
				Vector[] beads = beadList[channel];
				if (beads.Length == 0)
				{
					throw new ImageProcessingException(string.Format("No beads bound in channel {0}", channel + 1));
				}

				if (beads.Length > 1)
				{
					throw new ImageProcessingException("Multiple beads found, bead-averaging is not yet implemented.");
				}
			}
		}

		/// <summary>
		/// Full width at half maximum of the given profile, multiplied by scale.
		/// </summary>
		private static double FWHM(float[] input, double scale)
		{
			// Crossings are taken from the normalised copy, so the 0.5 level is half of the
			// profile's maximum.
			float[] profile = Normalize2Unity(input);
			List<double> crossings = new List<double>();

			for (int i = 0; i < profile.Length - 1; i++)
			{
				// For a profile scaled to a maximum of 1, this accepts any sample between −0.01
				// and 1.01.
				if (Math.Abs(profile[i] - 0.5) < 0.51)
				{
					float current = profile[i],
					      next    = profile[i + 1];

					// rising edge
					if (current < next && current < 0.5 && next > 0.5)
					{
						// Linear interpolation between samples: 0.2 at i=3 and 0.8 at i=4 give
						// (0.5 − 0.2) / 0.6 + 3 = 3.5.
						crossings.Add((0.5 - current) / (next - current) + i);
					}

					// falling edge
					if (current > next && current > 0.5 && next < 0.5)
					{
						crossings.Add((0.5 - current) / (next - current) + i);
					}
				}
			}

			int count = crossings.Count;
			if (count >= 2)
			{
				// The width spans the first crossing to the last, so any inner crossings from side
				// lobes are ignored.
				return scale * (crossings[count - 1] - crossings[0]);
			}

			if (count == 1)
			{
				// A single crossing is measured from index 0 and doubled. A crossing at 4.5 with
				// scale 0.1 returns 0.9.
				return 2.0 * scale * crossings[0];
			}

			return double.NaN;
		}

		/// <summary>
		/// LINQ Max throws on an empty array.
		/// </summary>
		private static float[] Normalize2Unity(float[] inpArray)
		{
			float max = inpArray.Max();
			if (max == 1.0)
			{
				// An array whose maximum is exactly 1 comes back as the same instance, so callers
				// must not modify the result.
				return inpArray;
			}

			float[] normalized = new float[inpArray.Length];
			int index = 0;
			foreach (float value in inpArray)
			{
				normalized[index++] = value / max;
			}
			return normalized;
		}

		/// <summary>
		/// Half of the given progress weight covers the extrema search. The other half is shared
		/// out over the fallback search, one portion per subset.
		/// </summary>
		private List<Vector[]> GetBeadLocations(IImage image, double sigma, double progWeigth)
		{
			progWeigth *= 0.5;

			this.localExtrema.Input = image;
			this.localExtrema.Dimension3rd = ThirdProcessingDimension.Z | ThirdProcessingDimension.C | ThirdProcessingDimension.T;
			this.localExtrema.Sigma = sigma;
			// Sigma is set just before the run, because the constructor's value would otherwise
			// carry over.
			this.composer.ExecuteSubFunction(this.localExtrema, progWeigth);

			List<Vector[]> beadLocations = LocalExtrema.FilterExtremaLocationsArray(this.localExtrema.ExtremaLocations, 0.5, false, 3);

			// Use the intensity maximum for subsets without detected extrema
			if (beadLocations.Any(v => v.Length == 0))
			{
				// Subsets come in the same order as beadLocations, so index i refers to the same
				// stack in both.
				ImageAccessorCollection subsets = ImageProcessingFunction.GetObjectAsImageAccessor(image).Split3dBySubBlocks(this.ProcessingDimension);
				progWeigth *= 1.0 / subsets.Count;

				for (int i = 0; i < subsets.Count; i++)
				{
					if (beadLocations[i].Length == 0)
					{
						this.maxPosVector = new Vector(new double[] { -1, -1, -1, -1 });
						// The reset to −1 lets the check below tell whether any pixel was found.
						// The run has no output, so Execute3d takes its maximum-search branch.
						this.composer.ExecuteImageAccessor3dArray(new ImageAccessor[] { subsets[i] }, null, progWeigth);

						double x = this.maxPosVector[0],
						       y = this.maxPosVector[1],
						       z = this.maxPosVector[2];

						// When no maximum is found the channel keeps an empty bead list, and
						// CheckNoOfBeads then reports it.
						if (x >= 0 && y >= 0 && z >= 0)
						{
							beadLocations[i] = new Vector[] { new Vector(new double[] { x, y, z }) };
						}
					}
					else
					{
						// Progress still advances for subsets that already have extrema, so the
						// total added matches the weight.
						this.composer.IncrementProgress(progWeigth);
					}
				}
			}
			else
			{
				this.composer.IncrementProgress(progWeigth);
			}

			return beadLocations;
		}

		private IImage GetZStackCorrection(IImage image, double progWeigth)
		{
			// The output document is created once and reused, so each call overwrites the image
			// returned by the previous one.
			if (this.stackCorrection.Output == null)
			{
				this.stackCorrection.Output = new ImageDocument();
			}

			this.stackCorrection.Input = image;
			((MultiDimensionalIPFunction)this.stackCorrection).Dimension3rd = ThirdProcessingDimension.Z | ThirdProcessingDimension.C | ThirdProcessingDimension.T;
			this.composer.ExecuteSubFunction(this.stackCorrection, progWeigth);

			return this.stackCorrection.Output;
		}

		private void GetThresholdCropping(IImage input, IImage output, double progWeigth)
		{
			SubsetBounds bounds = input.Bounds.Clone();
			// Worked crop: sizeX 200, cropBox.X 30, Width 120 give start min(30, 80) = 30 and size
			// 200 − 60 = 140, which yields the subset X(31-170).
			int sizeX = bounds.SizeX,
			    sizeY = bounds.SizeY,
			    sizeZ = bounds.SizeZ;

			// Crop symmetrically around the image center
			int startX = Math.Min(this.cropBox.X, sizeX - this.cropBox.Width),
			    startY = Math.Min(this.cropBox.Y, sizeY - this.cropBox.Height),
			    startZ = Math.Min(this.cropBox.Z, sizeZ - this.cropBox.Depth);

			// The same margin is removed from both ends, so the crop stays centred on the image,
			// which PreExecute3d's alignment has made the bead centre.
			sizeX -= 2 * startX;
			sizeY -= 2 * startY;
			sizeZ -= 2 * startZ;

			SubsetBounds cropBounds = new SubsetBounds(startX, startY, sizeX, sizeY) { StartZ = startZ, SizeZ = sizeZ };

			this.createSubset.SubsetString = string.Empty;
			foreach (ImageDimension dimension in cropBounds.GetContainedDimensions(true))
			{
				// Subset ranges are 1-based and inclusive. Each dimension adds one
				// "|Name(start-end)" segment.
				this.createSubset.SubsetString += string.Format("|{0}({1}-{2})", dimension.ToString(), cropBounds.GetStart(dimension) + 1, cropBounds.GetStart(dimension) + cropBounds.GetSize(dimension));
			}

			((ImageProcessingFunction1In1Out)this.createSubset).Input = input;
			((ImageProcessingFunction1In1Out)this.createSubset).Output = output;
			this.composer.ExecuteSubFunction(this.createSubset, progWeigth);
		}

		private double GetProgressWeight(int subsets)
		{
			// Two base steps plus one per subset. For example, 2 subsets with ZStackCorrection and
			// ThresholdCropping on and IterativeRestoration off give 6 steps and a weight of 1/6.
			double steps = 2 + subsets;

			if (this.ZStackCorrection)
			{
				steps++;
			}

			if (this.ThresholdCropping)
			{
				steps++;
			}

			if (this.IterativeRestoration)
			{
				steps += 2;
				// This extra work counts only when the bead spans more than
				// MinBeadPixelsForReAlignment pixels at the finest scale.
				if (this.Diameter / this.minScale > MinBeadPixelsForReAlignment)
				{
					steps += 1 + subsets;
				}
			}

			return 1.0 / steps;
		}

		/// <summary>
		/// The source is written both on the document-level PSF metadata and on every channel
		/// entry, so the two stay in agreement.
		/// </summary>
		private void SetPsfSource(ImageDocument psf, PsfSource source)
		{
			ProcessingPSFMetadata psfMetadata = psf.Metadata.Information.Processing.PSF;
			psfMetadata.Source = source;

			foreach (ProcessingPSFChannelMetadata channel in psfMetadata.Channels)
			{
				channel.Source = source;
			}
		}

		#endregion
	}
}
