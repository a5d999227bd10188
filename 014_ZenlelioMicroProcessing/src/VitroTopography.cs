/*
 * Builds a topography document from two single-channel, non-mosaic z-stacks that must carry
 * z-position metadata: a texture channel and a 32-bit float height channel, each one plane. Before
 * execution, the z positions of both stacks are matched, so that each composite plane is tied to
 * its two nearest widefield planes with an interpolation weight. The resulting list, the
 * correction factor and the two method choices go to the VitroTopoMap3d primitive. That primitive
 * computes both output planes from the whole stack in one streaming block. Output metadata is
 * rebuilt from scratch, keeping only the XY scaling of the reference document.
 */
#region Using directives

using System;
using System.Collections.Generic;

using Zenlelio.Micro.Reflection;
using CyriTix;
using CyriTix.AccessModel;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Utilities;

using Zenlelio.Micro.Processing.DataStructures;
using Zenlelio.Micro.Processing.Numerics;

#endregion

namespace Zenlelio.Micro.Processing
{
	/// <summary>
	/// Performs the creation of a texture and a topographical map from an aperture correlation microscope
	/// </summary>
	[ImageProcessing(2, 1, AffectedImageParts.All, IsPixelOperation = false,
		CanProcessInPlace = false, CanProcessMultiBlockImages=false, CanProcessRois = false,
		SupportedPixelTypes = SupportedPixelTypes.All,
		NativelySupportedPixelTypes = SupportedPixelTypes.All,
		SupportedImageTypes = SupportedImageTypes.Image2d)]
	[Function("VitroTopography", "Performs the creation of a texture and a topographical map from an aperture correlation microscope.")]
	public partial class VitroTopography : ImageProcessingFunction, ITileMemoryOptimizer
	{
		/// <summary>
		/// Each property default is read back from the metadata just registered, so the initial
		/// values always match what the property descriptions advertise: CorrectionFactor starts at
		/// 1.0 within the range 0.2 to 1.3, and both method choices start at their first entry.
		/// </summary>
		public VitroTopography()
		{
			// CorrectionFactor property is used to compensate for difference between the distance from objective to sample
			Metadata.Add(new FunctionPropertyMetadata("CorrectionFactor", new RangeMetadata(0.2, 1.3, 0.0001), 1.0));
			
			// Define TopographyMethod property choices
			MetadataListItemCollection mMetaDataList = new MetadataListItemCollection(
				TopographyMethod.Centroid, "@TopographyMethod_Centroid|Centroid",
				TopographyMethod.Maximum, "@TopographyMethod_Maximum|Maximum");
			Metadata.Add(new FunctionPropertyMetadata("TopographyMethod", mMetaDataList, TopographyMethod.Centroid));

			// Define TextureMethod property choices
			mMetaDataList = new MetadataListItemCollection(
				TextureMethod.InterpolatedMapping, "@TextureMethod_InterpolatedMapping|InterpolatedMapping",
				TextureMethod.MaximumProjection, "@TextureMethod_MaximumProjection|MaximumProjection");
			Metadata.Add(new FunctionPropertyMetadata("TextureMethod", mMetaDataList, TextureMethod.InterpolatedMapping));

			// Initialize properties to defaults
			this.CorrectionFactor = this.Metadata["CorrectionFactor"].GetDefaultValue<double>();
			this.TopographyMethod = this.Metadata["TopographyMethod"].GetDefaultValue<TopographyMethod>();
			this.TextureMethod = this.Metadata["TextureMethod"].GetDefaultValue<TextureMethod>();
		}

		#region Input/Output Properties

		/// <summary>
		/// Widefield image used for topographical calculations
		/// </summary>
		[FunctionProperty(FunctionPropertyCategories.InputImage)]
		public IImage WidefieldZStack
		{
			// The widefield stack is input slot 0 and the composite stack is slot 1, matching the
			// two inputs and one output declared in the ImageProcessing attribute.
			get { return this.InputImages.GetItemSafe(0); }
			set { this.InputImages.SetItemSafe(0, value); }
		}
		
		/// <summary>
		/// Composite image used to create texture map
		/// </summary>
		[FunctionProperty(FunctionPropertyCategories.InputImage, 1)]
		public IImage CompositeZStack
		{
			get { return this.InputImages.GetItemSafe(1); }
			set { this.InputImages.SetItemSafe(1, value); }
		}
		
		/// <summary>
		/// Resulting image containing topo map and texture composite
		/// </summary>
		[FunctionProperty(FunctionPropertyCategories.OutputImage)]
		public IImage TopoImage
		{
			get { return this.OutputImages.GetItemSafe(0); }
			set { this.OutputImages.SetItemSafe(0, value); }
		}
		#endregion
		
		/// <summary>
		/// Correction factor passed to the topography computation
		/// </summary>
		[FunctionProperty]
		public double CorrectionFactor { get; set; }
		
		/// <summary>
		/// Describes the method the topographical height map was created
		/// </summary>
		[FunctionProperty]
		public TopographyMethod TopographyMethod { get; set; }

		/// <summary>
		/// Describes the method the texture map was created
		/// </summary>
		[FunctionProperty]
		public TextureMethod TextureMethod { get; set; }

		#region ImageProcessingFunction overrides

		public void ModifyBlockContext(BlockContext blockContext)
		{
			// Block-context setup is handed straight to PreExecute3d, so tiling follows the 3D
			// processing dimension and stream block mode chosen in PreExecuteOverride.
			this.PreExecute3d(blockContext);
		}

		public Image3dTileCollection Get3dTileCollection(Int32Box inpBox, Int32Box outBox, int voxelSize)
		{
			// The whole tiling reference becomes one tile anchored at the origin, so the primitive
			// always sees the full z-stack at once.
			Int32Box tilingRef = GetTilingReference3d(inpBox, outBox);
			return new Image3dTileCollection(this.BlockMode, 0, 0, 0, tilingRef.Width, tilingRef.Height, tilingRef.Depth, voxelSize);
		}
		
		public void SetMemoryLoad(double memoryLoad)
		{
		}

		/// <summary>
		/// Determines whether the implementation supports the specified pixel type
		/// for source image processing
		/// </summary>
		/// <param name="pixelType">Supplied pixel type</param>
		/// <returns>true, if the implementation suuports the pixel type, false otherwise</returns>
		public override bool SupportsInputPixelType(PixelType pixelType)
		{
			// Pixel-type support is delegated to a fresh VitroTopoMap3d, so the function accepts
			// exactly the types the primitive that does the work accepts.
			return new VitroTopoMap3d().SupportsInputPixelType(pixelType);
		}
		
		/// <summary>
		/// Pre-execution reporting; virtual method that descendants must
		/// override to implement their pre-execution reporting functionality.
		/// </summary>
		protected override void PreExecuteOverride()
		{
			// The checks run in a fixed order, and each throws on failure, so later checks can
			// assume the earlier ones passed: single channel, no mosaic, a z-stack, and z-position
			// metadata on both inputs.
			this.ClassDataChecks.CheckData(this);

			if (this.WidefieldZStack.Bounds.IsMultiChannel || this.CompositeZStack.Bounds.IsMultiChannel)
				throw new ImageProcessingException("This function does not accept multi-channel inputs.");
			
			if (this.WidefieldZStack.Bounds.IsTiles || this.CompositeZStack.Bounds.IsTiles)
				throw new ImageProcessingException("This function does not accept mosaic inputs.");
			
			if (!this.WidefieldZStack.Bounds.IsZStack || !this.CompositeZStack.Bounds.IsZStack)
				throw new ImageProcessingException("This function requires z-stack inputs.");
			
			if (!IsZMetadataValid(this.WidefieldZStack) || !IsZMetadataValid(this.CompositeZStack))
				throw new ImageProcessingException("The inputs require z-position metadata.");

			this.ProcessingDimension = ImageDimension.ThreeD;
			this.BlockMode = Image3dTileMode.Stream;

			// The height table must be built here, before the base pre-execution and before any
			// call to Execute3d, which copies it into the primitive; without this step heighInfo
			// is still null at execution.
			heighInfo = GetHeightInfo(WidefieldZStack, CompositeZStack);
			
			base.PreExecuteOverride();
		}
		
		/// <summary>
		/// Initializes the output-image document before execution; virtual method
		/// that descendants must override to implement their initialization
		/// </summary>
		/// <param name="referenceImageDocument">Reference image document</param>
		/// <param name="outputImageDocument">Output image document</param>
		protected override void InitializeOutputImageDocumentOverride(ImageDocument referenceImageDocument, ImageDocument outputImageDocument)
		{
			// Initialize the metadata
			TopographyAccessor sourceTopographyAccessor = new TopographyAccessor();
			// The texture pixel type is taken from the first texture of the reference document's
			// topography view, and it is read before the output document's sub-blocks and metadata
			// are cleared.
			sourceTopographyAccessor.Attach(referenceImageDocument);
			var textureType = sourceTopographyAccessor.Items[0].Textures[0].CreateImageAccessor().PixelType;
			
			var subsetBounds = referenceImageDocument.Bounds;
			// Clearing sub-blocks, metadata and appliances leaves an empty document, so the two
			// channels added below are its only content.
			outputImageDocument.SubBlocks.Clear();
			outputImageDocument.Metadata.Clear();
			outputImageDocument.Metadata.Appliances.Clear();
			
			TopographyAccessor topographyAccessor = new TopographyAccessor();
			topographyAccessor.Attach(outputImageDocument);
			
			// Create a channel for texture (texture channel will always be interleaved with height channel)
			topographyAccessor.AddTexture(
				textureType,
				new SubsetBounds(subsetBounds.SizeX, subsetBounds.SizeY) { StartC = 0 }
			);
			
			// Create a channel for the topography result (height channel)
			topographyAccessor.AddHeightMap(
				PixelType.Gray32Float,
				new SubsetBounds(subsetBounds.SizeX, subsetBounds.SizeY) { StartC = 1 }
			);
			
			// Set the output document type
			outputImageDocument.DocumentSubType = "Topography";
			
			// Copy scaling information from the composite stack, remove z scaling
			var scaling = referenceImageDocument.Metadata.Scaling.Clone();
			// Z scaling is dropped because the output holds a single plane, while X and Y scaling
			// carry over unchanged.
			if (scaling.Items.Contains("Z"))
			{
				scaling.Items.Remove("Z");
			}
			outputImageDocument.Metadata.Scaling = scaling;
		}
		
		/// <summary>
		/// Computes the texture and the height map from the input stacks
		/// </summary>
		protected override void Execute3d(Image3d[] inputs3d, Image3d[] outputs3d, BlockContext blockContext)
		{
			// topo
			var topomap3d = new VitroTopoMap3d()
			{
				TopographyMethod = this.TopographyMethod,
				TextureMethod = this.TextureMethod,
				Info = heighInfo.ToArray(),
				CFactor = this.CorrectionFactor,
			    ThreadCount = this.primitiveThreadCount,
			};

			// Set output image buffer size, tile context will handle any processing adjustments if larger
			if (blockContext != null)
			{
				// Each output buffer is one plane deep. Channel 0 keeps the input pixel type for
				// texture, and channel 1 is Gray32Float for heights, matching the channels
				// declared in InitializeOutputImageDocumentOverride.
				outputs3d[0].Initialize(inputs3d[0].Width, inputs3d[0].Height, 1, inputs3d[0].PixelType, Image3dBorder.Empty);
				outputs3d[1].Initialize(inputs3d[0].Width, inputs3d[0].Height, 1, PixelType.Gray32Float, Image3dBorder.Empty);
			}
			
			// The execution site is attached only for the duration of Execute, so the primitive
			// can report through this function while it runs.
			topomap3d.ExecuteSite = ExecuteSite;
			topomap3d.Execute(inputs3d, outputs3d);
			topomap3d.ExecuteSite = null;
		}
		#endregion
		
		#region Height Mapping

		/// <summary>
		/// One entry per composite plane. Index1 and Index2 are zero-based plane indices of the two
		/// nearest widefield planes, Weight1 is the weight given to Index1, and Height is the
		/// composite plane's absolute z position.
		/// </summary>
		public struct HeightInfo
		{
			public int Index1;
			public int Index2;
			public double Weight1;
			public double Height;

			public HeightInfo(int index1, int index2, double weight, double height)
			{
				Index1 = index1;
				Index2 = index2;
				Weight1 = weight;
				Height = height;
			}

			public override string ToString()
			{
				return string.Format("z={0}", Height);
			}
		}

		/// <summary>
		/// Filled by GetHeightInfo during PreExecuteOverride and read in Execute3d, in composite
		/// plane order.
		/// </summary>
		List<HeightInfo> heighInfo;
		int primitiveThreadCount = 0;

		private static List<HeightInfo> GetHeightInfo(IImage wfImage, IImage cImage)
		{
			List<Vector> cPositions = GetZPositionList(cImage);
			List<Vector> wfPositions = GetZPositionList(wfImage);

			// Keys are one-component vectors of absolute z, so only z takes part in the
			// nearest-neighbour search; the stored values keep [absolute z, plane index].
			KDTree<Vector> wfkd = new KDTree<Vector>(1);
			foreach (var wfpos in wfPositions)
			{
				// Any exception from Insert, such as the one for a repeated z position, skips that
				// widefield plane, so the tree may hold fewer points than the stack has planes.
				try
				{
					wfkd.Insert(new Vector(wfpos[0]), wfpos);
				}
				catch (Exception)
				{
					// duplicate z positions, skip this one
					continue;
				}
			}

			List<HeightInfo> result = new List<HeightInfo>();
			foreach (var cpos in cPositions)
			{
				// The two nearest widefield points are returned with nn[0] as the closer one, and
				// their second component carries back the widefield plane index.
				var nn = wfkd.Nearest(new Vector(cpos[0]), 2);
				// cpos is "between" nn[0] and nn[1]
				var weight = Math.Min(1, (cpos[0] - nn[1][0]) / (nn[0][0] - nn[1][0]));
				result.Add(new HeightInfo((int)nn[0][1], (int)nn[1][1], weight, cpos[0]));
			}

			return result;
		}

		private static bool IsZMetadataValid(IImage image)
		{
			// Validity means only that z metadata exists; the number of positions and their order
			// are not checked here.
			DimensionsZMetadata data = GetZMetadata(image);
			if (data == null)
				return false;
			
			return true;
		}

		private static List<Vector> GetZPositionList(IImage image)
		{
			DimensionsZMetadata data = GetZMetadata(image);
			if (data != null)
			{
				List<Vector> vectors = new List<Vector>();
				// i counts planes from 0 and is stored as the index, while j walks absolute z from
				// StartZ to look up positions. For a stack with StartZ=5, plane 0 therefore takes
				// the position of z=5.
				for (int i = 0, j = image.Bounds.StartZ; i < image.Bounds.SizeZ; i++, j++)
				{
					// [absolute position, index]
					vectors.Add(new Vector(data.GetAbsolutePosition(j), i));
				}

				return vectors;
			}

			return null;
		}
		
		#endregion
	}
}
