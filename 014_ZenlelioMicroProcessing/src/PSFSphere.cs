/*
 * Generates a band-limited sphere as a PSF. It runs as a tiled function over each Z stack per
 * channel and time point, with the radius and auto-size options exposed as function properties.
 * Before execution it computes the total intensity of the sphere from its pixel radius and output
 * scale. It requests no input subset accessors.
 */
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Numerics;
using CyriTix;
using Zenlelio.Micro.Reflection;


namespace Zenlelio.Micro.Processing
{
	[ImageProcessing(AffectedImageParts.ImageMetadata | AffectedImageParts.Attachments,
	SupportedImageTypes = SupportedImageTypes.ImageDocument, RequiredImageDimensions = Dimensions.X | Dimensions.Y | Dimensions.Z)]
	[Function("PSFSphere", "Generates a band limited sphere in standard PSF/OTF format.")]
	public class PSFSphere : ImageProcessingFunction1In1Out
	{
		#region Fields

		private const int OversamplingDefault = 2;

		private const float Sigma = 2;
		private const double IntensityInsideSphere = 1;

		#endregion

		public PSFSphere()
		{
			this.Metadata.Add(new FunctionPropertyMetadata("Radius", new RangeMetadata(0.01, 10, 0.01, 0.1)));
			this.Metadata.Add(new FunctionPropertyMetadata("AutoSize") );
			this.BlockMode = Image3dTileMode.FlatBlocks;
			this.UseTiling = true;
			// Oversampling starts at 2 and is not registered in Metadata, so it is set only from
			// code.
			this.Oversampling = OversamplingDefault;
		}

		#region Public Properties

		[FunctionProperty]
		public double Radius { get; set; }

		/// <summary>
		/// If true, the input image size is takes as default, otherwise a size is
		/// calculated from the supplied parameters.
		/// </summary>
		[FunctionProperty]
		public bool AutoSize { get; set; }

		public int Oversampling { get; set; }

		public bool UseCosineBandlimit { get; set; }

		#endregion

		#region Private Fields

		private SubsetBounds inputBounds;
		private Vector inputScaling;
		private Vector normOutputScale;
		private Vector normSizeFactor;
		private Vector scaleRatio;

		private double pixelRadius;
		private double volumeIntensity;

		#endregion

		public Vector ScaleRatio
		{
			get { return this.scaleRatio; }
		}

		protected override void PreExecuteOverride()
		{
			this.ProcessingDimension = ImageDimension.Z | ImageDimension.C | ImageDimension.T;

			base.PreExecuteOverride();

			// The sphere volume 4/3·π·r³ is weighted by the product of normOutputScale. With a
			// radius of 2 pixels and a unit scale product this gives about 33.51. It relies on
			// pixelRadius and normOutputScale already holding values.
			this.volumeIntensity = IntensityInsideSphere * (4d * System.Math.PI) * this.normOutputScale.Product() * System.Math.Pow(this.pixelRadius, 3) / 3.0;
		}

		protected override ImageAccessorCollection[] GetInputSubsetImageAccessors(ImageSubsetSplitMode splitMode)
		{
			// Returning null supplies no input subset accessors to the base class.
			return null;
		}
	}
}
