/*
 * Builds a synthetic test image: the pattern, size in X, Y, Z, C and T, pixel type and gray-value
 * range are properties whose limits and visibility are kept in metadata. UpdateMetadata re-derives
 * those limits whenever settings change. A run goes through PreExecuteOverride, which checks the
 * parameters and precomputes one or three sets of waveform tables, then
 * InitializeOutputImageOverride, which allocates the output and picks the processing dimension,
 * then Execute2d or Execute3d. Those two hand the tables and gray range to a fresh 2D or 3D
 * primitive. The subclass in the second file narrows the pattern and pixel-type choices.
 */
using System;
using System.Linq;
using System.Windows;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Processing.Numerics;
using Path = System.IO.Path;

namespace Zenlelio.Micro.Processing
{
	[Function(Name="ImageGenerator", Description="Generates an image with a specified pattern.")]
	public partial class ImageGenerator: MultiDimensionalIPFunction
	{
		/// <summary>
		/// Not read anywhere in the code below.
		/// </summary>
		private const int MaxNoOfTrials = 20;
		/// <summary>
		/// Exists only while ExecuteCore runs so GetProgressInfo can forward to it; null otherwise.
		/// </summary>
		private ImageProcessingFunction.FunctionComposer composer;
		/// <summary>
		/// Indexed [set][axis]; filled in PreExecuteOverride and handed by reference to every
		/// primitive created by GetPrimitive.
		/// </summary>
		private Single[][][] waveForms;
		/// <summary>
		/// Backing store for Width, Height, SizeZ, SizeC and SizeT; it also serves as the output
		/// bounds in InitializeOutputImageOverride.
		/// </summary>
		private SubsetBounds bounds;

		public ImageGenerator()
		{
			// The generator has no input image whose bounds could drive the output.
			this.MonitorsInputBounds = false;

			// Fill Metadata
			this.Metadata.Add(new FunctionPropertyMetadata("Width", new RangeMetadata(32, 4096) { SmallChange = 1.0 }, 1024, ShowAllMode.ShowAlways));
			this.Metadata.Add(new FunctionPropertyMetadata("Height", new RangeMetadata(32, 4096) { SmallChange = 1.0 }, 1024, ShowAllMode.ShowAlways));
			this.Metadata.Add(new FunctionPropertyMetadata("SizeZ", "ImageGeneratorIP_SizeZ", new RangeMetadata(1, 256) { SmallChange = 1.0 }, 1, ShowAllMode.ShowInAdvMode));
			this.Metadata.Add(new FunctionPropertyMetadata("SizeC", "ImageGeneratorIP_SizeC", new RangeMetadata(1, 20) { SmallChange = 1.0 }, 1, ShowAllMode.ShowInAdvMode));
			this.Metadata.Add(new FunctionPropertyMetadata("SizeT", "ImageGeneratorIP_SizeT", new RangeMetadata(1, 256) { SmallChange = 1.0 }, 1, ShowAllMode.ShowInAdvMode));
			this.Metadata.Add(new FunctionPropertyMetadata("MinimumGrayValue", "ImageGeneratorIP_MinimumGrayValue", new RangeMetadata(0, 255) { SmallChange = 1.0 }, 0.0f, ShowAllMode.ShowAlways));
			this.Metadata.Add(new FunctionPropertyMetadata("MaximumGrayValue", "ImageGeneratorIP_MaximumGrayValue", new RangeMetadata(0, 255) { SmallChange = 1.0f }, 255.0f, ShowAllMode.ShowAlways));
			this.Metadata.Add(new ImageProcessingFunctionPropertyMetadata("PixelType", MetadataListItemCollection.ForEnum(typeof(Imaging.PixelType), "PixelTypes"), Imaging.PixelType.Gray8, ShowAllMode.ShowAlways));
			var pixelTypeMetaData = this.Metadata["PixelType"].GetValueMetadata<MetadataListItemCollection> ();

			// Floating-point types are removed from the choice list, so only the remaining types
			// can be picked.
			pixelTypeMetaData.RemoveByEnum(Imaging.PixelType.Gray32Float);
			pixelTypeMetaData.RemoveByEnum(Imaging.PixelType.Bgr96Float);
			pixelTypeMetaData.RemoveByEnum(Imaging.PixelType.Bgr96Float);

			this.Metadata.Add(new ImageProcessingFunctionPropertyMetadata("Pattern", MetadataListItemCollection.ForEnum(typeof(ImageGeneratorPattern)), ImageGeneratorPattern.Checker, ShowAllMode.ShowAlways));
			this.Metadata.Add(new FunctionPropertyMetadata("SphereDiameter", "ImageGeneratorIP_SphereDiameter", new RangeMetadata(2, 200) {SmallChange = 0.1, LargeChange = 1.0}, 4.0, ShowAllMode.ShowAlways));
			this.Metadata.Add(new FunctionPropertyMetadata("NumberOfSpheres", "ImageGeneratorIP_NumberOfSpheres", new RangeMetadata(1, 200) {SmallChange = 1.0}, 5, ShowAllMode.ShowAlways));
			// Dimension3rd is not added here, so this expects the base class to have registered it
			// already.
			this.Metadata["Dimension3rd"].ShowAll = ShowAllMode.ShowInAdvMode;

			// Fill Parameter
			this.Pattern = this.Metadata["Pattern"].GetDefaultValue<ImageGeneratorPattern>();
			this.SphereDiameter = this.Metadata["SphereDiameter"].GetDefaultValue<double>();
			this.NumberOfSpheres = this.Metadata["NumberOfSpheres"].GetDefaultValue<Int32>();

			this.PixelType = this.Metadata["PixelType"].GetDefaultValue<Imaging.PixelType>();
			this.MaximumGrayValue = this.Metadata["MaximumGrayValue"].GetDefaultValue<Single>();
			this.MinimumGrayValue = this.Metadata["MinimumGrayValue"].GetDefaultValue<Single>();
			// Only Width and Height come from metadata here; Z, C and T keep whatever SubsetBounds
			// sets for them.
			this.bounds = new SubsetBounds(this.Metadata["Width"].GetDefaultValue<Int32>(), this.Metadata["Height"].GetDefaultValue<Int32>());

			// Applies the ranges and visibility for the default Checker pattern before the first
			// use.
			UpdateMetadata();
		}

		[FunctionProperty(FunctionPropertyCategories.PrimaryOutputImage)]
		public IImage Output
		{
			get { return this.OutputImages.GetItemSafe(0); }
			set { this.OutputImages.SetItemSafe(0, value); }
		}

		[FunctionProperty()]
		public Int32 Width
		{
			get { return this.bounds.SizeX; }
			set { this.bounds.SizeX = value; }
		}

		[FunctionProperty()]
		public Int32 Height
		{
			get { return this.bounds.SizeY; }
			set { this.bounds.SizeY = value; }
		}

		[FunctionProperty()]
		public Int32 SizeZ
		{
			get { return this.bounds.SizeZ; }
			set
			{
				// Unlike Width and Height, a change here republishes bounds to MonitoredBounds,
				// which UpdateMetadata reads to decide whether Dimension3rd is shown.
				if (this.bounds.SizeZ != value)
				{
					this.bounds.SizeZ = value;
					this.MonitoredBounds = this.bounds;
				}
			}
		}

		[FunctionProperty()]
		public Int32 SizeC
		{
			get { return this.bounds.SizeC; }
			set
			{
				if (this.bounds.SizeC != value)
				{
					this.bounds.SizeC = value;
					this.MonitoredBounds = this.bounds;
				}
			}
		}

		[FunctionProperty()]
		public Int32 SizeT
		{
			get { return this.bounds.SizeT; }
			set
			{
				if (this.bounds.SizeT != value)
				{
					this.bounds.SizeT = value;
					this.MonitoredBounds = this.bounds;
				}
			}
		}

		[FunctionProperty()]
		public Single MinimumGrayValue { get; set; }

		[FunctionProperty()]
		public Single MaximumGrayValue { get; set; }

		[FunctionProperty()]
		public ImageGeneratorPattern Pattern { get; set; }

		[FunctionProperty()]
		public Imaging.PixelType PixelType { get; set; }

		[FunctionProperty()]
		public Double SphereDiameter { get; set; }

		[FunctionProperty()]
		public Int32 NumberOfSpheres { get; set; }

		public static double GetMinimumGrayValue(Imaging.PixelType pixelType)
		{
			// Bounds the minimum at -65535, so a type with a lower native minimum is reported as
			// -65535.
			return Math.Max(-65535, PixelHelper.GetMinValue(pixelType));
		}

		public static double GetMaximumGrayValue(Imaging.PixelType pixelType)
		{
			// Example: a type whose maximum is 255 keeps 255, while a type with a far larger
			// maximum is capped at 65535.
			return Math.Min(65535, PixelHelper.GetMaxValue(pixelType));
		}

		public override void UpdateMetadata()
		{
			base.UpdateMetadata();

			// Dimension3rd
			object originalDimension3rdDefaultValue = this.Metadata["Dimension3rd"].DefaultValue;
			ThirdProcessingDimension originalDim3rd = this.Dimension3rd;
			this.SetDimension3rd();
			this.Dimension3rd = originalDim3rd;
			this.Metadata["Dimension3rd"].DefaultValue = originalDimension3rdDefaultValue;

			// The three sphere patterns are volumetric; they force Z as the third dimension and
			// raise the SizeZ minimum below.
			bool isDual = Pattern == ImageGeneratorPattern.RandomSpheres || Pattern == ImageGeneratorPattern.SphereArray || Pattern == ImageGeneratorPattern.SingleSphere;
			// MonitoredBounds is only assigned by the Z, C and T setters; while it is null, is3d
			// stays false.
			bool is3d = this.MonitoredBounds != null && (this.MonitoredBounds.IsMultiChannel || this.MonitoredBounds.IsZStack || this.MonitoredBounds.IsTimeLapse);
			this.Metadata["Dimension3rd"].Visibility = is3d && !isDual ? Bool2Visi(true) : Bool2Visi(false);

			// Uniform uses only MinimumGrayValue, because the primitives copy it into the maximum.
			this.Metadata["MaximumGrayValue"].Visibility = Bool2Visi(!(Pattern == ImageGeneratorPattern.Uniform));
			// Gaussian and Ramp always start at 0 in the primitives, so the minimum has no effect
			// and is hidden.
			this.Metadata["MinimumGrayValue"].Visibility = Bool2Visi(!(Pattern == ImageGeneratorPattern.Gaussian || Pattern == ImageGeneratorPattern.Ramp));

			this.Metadata["NumberOfSpheres"].Visibility = Bool2Visi(isDual && !(Pattern == ImageGeneratorPattern.SingleSphere));
			this.Metadata["SphereDiameter"].Visibility = Bool2Visi(isDual);

			// SizeZ
			this.Metadata["SizeZ"].ShowAll = isDual ? ShowAllMode.ShowAlways : ShowAllMode.ShowInAdvMode;
			RangeMetadata sizeZMetaData = this.Metadata.GetValueMetadata<RangeMetadata>("SizeZ");
			if (isDual)
			{
				sizeZMetaData.Minimum = 10;
				this.Dimension3rd = ThirdProcessingDimension.Z;
				// Position
				RangeMetadata sphereDiameterRangeMetaData = this.Metadata.GetValueMetadata<RangeMetadata>("SphereDiameter");
				RangeMetadata numberOfSpheresRangeMetaData = this.Metadata.GetValueMetadata<RangeMetadata>("NumberOfSpheres");
				// Example: Width and Height 1024 and SizeZ 1 give min(1024, max(10, 1)) = 10,
				// because the SizeZ minimum of 10 takes part even before SizeZ itself is raised.
				int minSideLength = Math.Min(Math.Min(this.Width, this.Height), Math.Max((int)sizeZMetaData.Minimum, this.SizeZ));
				// With diameter 4 and a side of 10, SphereArray allows at most max(1, 10/4) = 2.5
				// spheres; the other sphere patterns allow 200.
				numberOfSpheresRangeMetaData.Maximum = (this.Pattern == ImageGeneratorPattern.SphereArray) ? Math.Max(numberOfSpheresRangeMetaData.Minimum, minSideLength/this.SphereDiameter) : 200;
				// SphereArray with 5 spheres and SizeZ 60 gives 60/6 = 10 between spheres, so the
				// diameter may reach 8. In other cases the distance is minSideLength, which gives
				// 10 and a maximum diameter of 8.
				double sphereDistance = (this.Pattern == ImageGeneratorPattern.SphereArray) && this.NumberOfSpheres > 1 ? ((double)this.SizeZ/(this.NumberOfSpheres + 1)) : minSideLength;
				sphereDiameterRangeMetaData.Maximum = Math.Max(sphereDiameterRangeMetaData.Minimum, sphereDistance * 0.8);
			}
			else
			{
				sizeZMetaData.Minimum = 1;
			}

			Single minGray = (Single)GetMinimumGrayValue(PixelType);
			Single maxGray = (Single)GetMaximumGrayValue(PixelType);

			RangeMetadata minMetaData = this.Metadata.GetValueMetadata<RangeMetadata>("MinimumGrayValue");
			RangeMetadata maxMetaData = this.Metadata.GetValueMetadata<RangeMetadata>("MaximumGrayValue");

			// Both gray values share the same limits, which follow from the current pixel type.
			minMetaData.Minimum = minGray;
			minMetaData.Maximum = maxGray;
			maxMetaData.Minimum = minGray;
			maxMetaData.Maximum = maxGray;

			if (PixelHelper.GetIsInteger(PixelType))
			{
				minMetaData.SmallChange = 1;
				maxMetaData.SmallChange = 1;
			}
			else
			{
				minMetaData.SmallChange = 0.1;
				maxMetaData.SmallChange = 0.1;
			}

			// Both values are passed through IpMath.Clip with the pixel-type limits just computed,
			// so a value kept from another pixel type is brought back into range.
			this.MaximumGrayValue = IpMath.Clip(this.MaximumGrayValue, maxGray, minGray);
			this.MinimumGrayValue = IpMath.Clip(this.MinimumGrayValue, maxGray, minGray);

			// This keeps the minimum at or below the maximum for every pattern except Uniform,
			// where the maximum is ignored. It is the same rule that CheckParameters enforces.
			if (Pattern != ImageGeneratorPattern.Uniform)
			{
				if (MinimumGrayValue > MaximumGrayValue)
				{
					MinimumGrayValue = MaximumGrayValue;
				}
			}
		}

		public override ProgressInfo GetProgressInfo()
		{
			// A local copy is used because ExecuteCore sets the field to null when it finishes,
			// and that may happen between the check and the call.
			var composerLocal = this.composer;
			ProgressInfo info = base.GetProgressInfo();
			if (composerLocal != null)
				return composerLocal.GetProgressInfo(info);
			return info;
		}

		protected override void PreExecuteOverride()
		{
			// The output image is created on demand so the base preparation always has a target.
			if (this.Output == null)
			{
				this.Output = new ImageDocument();
			}

			// Invalid gray ranges throw here, before the base class prepares anything.
			this.CheckParameters();
			base.PreExecuteOverride();
			ImageAccessor outputImage = GetObjectAsImageAccessor(this.Output);

			// Make sure the tiling is off. In preExecute we don't initialize the output image, which we
			// need here to see the image dimensions.
			this.TileMode = Image2dTileMode.Off;
			this.BlockMode = Image3dTileMode.SingleTile;

			Int32 w = outputImage.Bounds.SizeX;
			Int32 h = outputImage.Bounds.SizeY;
			// The third table covers whichever dimension UsedImageDimension names, not necessarily
			// Z.
			Int32 d = outputImage.Bounds.GetSize(this.UsedImageDimension);

			// We need to fill buffers with 3 different size (sizeX, sizeY and sizeZ) which
			// represent a sine waveform that uses n samples across horizontal, vertical
			// or depth dimension. The normal raffle than uses points of this wave table
			// to compute the result image. Since in pattern generation we have 3 raffles in sync
			// we fill 3 sets of arrays which represent 3 different frequencies (or resolutions),
			// e.g. a sine waveform filled with 4 samples only has very low resolution and so on.
			// It is important to know that we do not use a FFT for this and therefore we can
			// generate arbitrary size waveforms and do not need any kind of powerOfTwo arrays.
			if (PixelHelper.GetIsColor(this.PixelType))
			{
				// Color types get three table sets with 4, 8 and 16 samples; gray types get only
				// the 4-sample set.
				this.waveForms = new Single[3][][];
				this.waveForms[0] = new Single[3][];
				this.waveForms[0][0] = ImageGenerator2d.FunctionGenerator(w, Pattern, 4, 0);
				this.waveForms[0][1] = ImageGenerator2d.FunctionGenerator(h, Pattern, 4, 1);
				this.waveForms[0][2] = ImageGenerator2d.FunctionGenerator(d, Pattern, 4, 2);
				this.waveForms[1] = new Single[3][];
				this.waveForms[1][0] = ImageGenerator2d.FunctionGenerator(w, Pattern, 8, 0);
				this.waveForms[1][1] = ImageGenerator2d.FunctionGenerator(h, Pattern, 8, 1);
				this.waveForms[1][2] = ImageGenerator2d.FunctionGenerator(d, Pattern, 8, 2);
				this.waveForms[2] = new Single[3][];
				this.waveForms[2][0] = ImageGenerator2d.FunctionGenerator(w, Pattern, 16, 0);
				this.waveForms[2][1] = ImageGenerator2d.FunctionGenerator(h, Pattern, 16, 1);
				this.waveForms[2][2] = ImageGenerator2d.FunctionGenerator(d, Pattern, 16, 2);
			}
			else
			{
				this.waveForms = new Single[1][][];
				this.waveForms[0] = new Single[3][];
				this.waveForms[0][0] = ImageGenerator2d.FunctionGenerator(w, Pattern, 4, 0);
				this.waveForms[0][1] = ImageGenerator2d.FunctionGenerator(h, Pattern, 4, 1);
				this.waveForms[0][2] = ImageGenerator2d.FunctionGenerator(d, Pattern, 4, 2);
			}
		}

		protected override void ExecuteCore()
		{
			// The composer is created per run and is cleared in finally, even when the run throws,
			// so GetProgressInfo then falls back to the base information.
			this.composer = new ImageProcessingFunction.FunctionComposer(this);

			try
			{
				base.ExecuteCore();
			}
			finally
			{
				this.composer = null;
			}
		}

		protected override void InitializeOutputImageOverride(object referenceImage, object outputImage)
		{
			if (outputImage is ImageSubBlock)
			{
				(outputImage as ImageSubBlock).Initialize(this.PixelType, this.bounds);
			}
			else if (outputImage is ImageDocument)
			{
				// The required bytes are GetTotalSize times the bytes per pixel; the image is
				// refused above 70 % of available memory. Example: a total size of 1,048,576 at 4
				// bytes per pixel needs 4 MiB.
				Int64 size =  this.bounds.GetTotalSize() * PixelHelper.GetBytesPerPixel(this.PixelType);
				if (size > MemoryInfo.CurrentAvailablePhysicalOrVirtualMemory * 0.7)
				{
					string errorMessage = Localizer.Instance.GetStringFormat("ImageGenerator_ImageTooLarge", "Image dimensions exceed available memory.");
					throw new ImageProcessingException(this.Name, errorMessage);
				}

				ImageDocument imdoc = outputImage as ImageDocument;
				imdoc.Initialize(this.PixelType, this.bounds);
				// The metadata pixel type and bit count are set on the image and on every channel,
				// so all of them agree with the generated data.
				imdoc.Metadata.Information.Image.PixelType = this.PixelType;
				int componentBitCount = PixelHelper.GetComponentBitCount (this.PixelType);
				imdoc.Metadata.Information.Image.ComponentBitCount = componentBitCount;
				foreach (DimensionChannelMetadata channelMetaData in imdoc.Metadata.Information.Image.Dimensions.Channels)
				{
					channelMetaData.PixelType = this.PixelType;
					channelMetaData.ComponentBitCount = componentBitCount;
				}
			}

			// If RandomSpheres are choosen, the Dimension3rd property is hidden and always none. 3d processing mode needs set directly at the image generator function.
			if (this.bounds.Dimensionality > 2 && this.bounds.GetSize(this.UsedImageDimension) > 1)
			{
				if (this.Dimension3rd == ThirdProcessingDimension.Z)
				{
					ProcessingDimension = ImageDimension.Z;
				}
				else if (this.Dimension3rd == ThirdProcessingDimension.C)
				{
					ProcessingDimension = ImageDimension.C;
				}
				else if (this.Dimension3rd == ThirdProcessingDimension.T)
				{
					ProcessingDimension = ImageDimension.T;
				}
				else
				{
					ProcessingDimension = ImageDimension.None;
				}
			}
			else
			{
				ProcessingDimension = ImageDimension.None;
			}
		}

		protected override void ExecuteImageAccessor2dArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
		{
			// The output accessors go into both slots, so Execute2d and Execute3d read the pixel
			// type from input[0], which is the output image itself.
			base.ExecuteImageAccessor2dArray(outputImageAccessorArray, outputImageAccessorArray);
		}

		protected override void Execute2d(Imaging.Primitives.Image2d[] input, Imaging.Primitives.Image2d[] output, TileContext tileContext)
		{
			// The tile is sized from the output rectangle. YStart passes the tile's row offset to
			// the primitive.
			output[0].Initialize(tileContext.OutputRect.Width, tileContext.OutputRect.Height, input[0].PixelType);
			ImageGenerator2d prim = this.GetPrimitive() as ImageGenerator2d;
			prim.YStart = tileContext.OutputRect.Y;

			// ExecuteSite is attached only for the duration of the Execute call.
			prim.ExecuteSite = this.ExecuteSite;
			prim.Execute(input[0], output[0]);
			prim.ExecuteSite = null;
		}

		protected override void Execute3d(Imaging.Primitives.Image3d[] input, Imaging.Primitives.Image3d[] output, BlockContext blockContext)
		{
			// Each block is sized from the output box. YStart and ZStart pass its offsets to the
			// primitive.
			output[0].Initialize(blockContext.OutputBox.Width, blockContext.OutputBox.Height, blockContext.OutputBox.Depth, input[0].PixelType, Image3dBorder.Empty);
			ImageGenerator3d prim = this.GetPrimitive() as ImageGenerator3d;
			prim.YStart = blockContext.OutputBox.Y;
			prim.ZStart = blockContext.OutputBox.Z;
			prim.ExecuteSite = this.ExecuteSite;
			prim.Execute(input[0], output[0]);
			prim.ExecuteSite = null;
		}

		protected override ImageProcessingPrimitive GetPrimitive()
		{
			// Since IMAGE3D has been set the setMode to SingleTile, the tiledimensions are always
			// the size of the image in x,y and z. For traversing we therefore only need to know the
			// size of the images, not about positions or tilesizes.
			if (this.IsMultiDimensional)
			{
				// Every call returns a new primitive built from the current properties and the
				// shared waveform tables.
				return this.Get3dPrimitive();
			}
			else
			{
				return this.Get2dPrimitive();
			}
		}

		protected override void PostExecuteOverride()
		{
			// Display settings are reset once generation has finished, before the base
			// post-processing runs.
			this.ResetDisplaySetting();
			base.PostExecuteOverride();
		}

		private static Visibility Bool2Visi(bool b)
		{
			// Collapsed rather than Hidden, so hidden properties take no layout space in WPF.
			return b==true ? Visibility.Visible : Visibility.Collapsed;
		}


		private ImageGenerator2d Get2dPrimitive()
		{
			var im = new ImageGenerator2d();
			im.WaveForms = this.waveForms;
			im.Pattern = Pattern;
			im.MinimumGrayValue = this.MinimumGrayValue;
			im.MaximumGrayValue = this.MaximumGrayValue;
			// Uniform writes one value everywhere: a minimum of 50 and a maximum of 200 give the
			// primitive 50 for both.
			if (Pattern == ImageGeneratorPattern.Uniform)
			{
				im.MaximumGrayValue = this.MinimumGrayValue;
			}

			// Ramp or Gaussian with a minimum of 30 and a maximum of 200 gives the primitive the
			// range 0 to 200.
			if (Pattern == ImageGeneratorPattern.Gaussian || Pattern == ImageGeneratorPattern.Ramp)
			{
				im.MinimumGrayValue = 0;
			}

			return im;
		}

		private ImageGenerator3d Get3dPrimitive()
		{
			var im = new ImageGenerator3d();
			im.WaveForms = this.waveForms;
			im.Pattern = this.Pattern;
			im.MinimumGrayValue = this.MinimumGrayValue;
			im.MaximumGrayValue = this.MaximumGrayValue;
			// Same gray-value adjustments as Get2dPrimitive, so 2D and 3D runs produce matching
			// values.
			if (Pattern == ImageGeneratorPattern.Uniform)
			{
				im.MaximumGrayValue = this.MinimumGrayValue;
			}

			if (Pattern == ImageGeneratorPattern.Gaussian || Pattern == ImageGeneratorPattern.Ramp)
			{
				im.MinimumGrayValue = 0;
			}

			return im;
		}

		private void CheckParameters()
		{
			// The checks run in order and the first one that fails throws. Uniform skips the order
			// check because its maximum is not used.
			if (this.MaximumGrayValue < this.MinimumGrayValue && Pattern != ImageGeneratorPattern.Uniform)
			{
				string errorMessage = Localizer.Instance.GetStringFormat("ImageGenerator_MaximumGrayNotGreaterThanMin", "MaximumGrayValue {0:G4} must be greater than the MinimumGrayValue {1:G4}.", this.MaximumGrayValue, this.MinimumGrayValue);
				throw new ImageProcessingParameterException("MaximumGrayValue", this.Name, errorMessage);
			}

			if (this.MaximumGrayValue > GetMaximumGrayValue(this.PixelType))
			{
				string errorMessage = Localizer.Instance.GetStringFormat("ImageGenerator_MaximumGrayValueOutOfRange", "MaximumGrayValue {0:G4} must be not be greater than the maximum gray value {1:G4} for the Pixel Type {2}.", this.MaximumGrayValue, GetMaximumGrayValue(this.PixelType), this.PixelType);
				throw new ImageProcessingParameterException("MaximumGrayValue", this.Name, errorMessage);
			}

			if (this.MinimumGrayValue < GetMinimumGrayValue(this.PixelType))
			{
				string errorMessage = Localizer.Instance.GetStringFormat("ImageGenerator_MinimumGrayValueOutOfRange", "MinimumGrayValue {0:G4} must be not be greater than the minimum gray value {1:G4} for the Pixel Type {2}.", this.MinimumGrayValue, GetMinimumGrayValue(this.PixelType), this.PixelType);
				throw new ImageProcessingParameterException("MinimumGrayValue", this.Name, errorMessage);
			}
		}
	}
}
