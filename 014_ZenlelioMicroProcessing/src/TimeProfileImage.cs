/*
 * Turns a time series into an image whose rows are time points and whose columns are samples taken
 * along a curve ROI. Before execution, SampleCurveRoi turns the curve into integer sampling paths
 * shifted to their bounding box and stores that box as the ROI bounds. When the output document is
 * set up, ApplyChannelSelection builds the input-to-output channel mapping and TransformBounds
 * moves time onto the Y axis. Input accessors are filtered by plane and mapped channel, output
 * accessors are derived one-to-one from them, and each 2D slice is reduced by a fresh primitive to
 * one output row. Per-run state lives in fields and is reset in PostExecuteOverride.
 */
namespace Zenlelio.Micro.Processing
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows;
	using Zenlelio.Micro.Analyzing;
	using Zenlelio.Micro.Analyzing.Measurement;
	using Zenlelio.Micro.Analyzing.Regions;
	using Zenlelio.Micro.Graphics;
	using CyriTix;
	using CyriTix.Primitives;
	using Zenlelio.Micro.Metadata;
	using Zenlelio.Micro.Processing.Primitives;
	using Zenlelio.Micro.Reflection;

	/// <summary>
	/// This function provides different representations of time profile data. It calculates an image of the intensity along a curve versus time.
	/// The curve is assumed to be one-dimensional without any self-intersections and must not cross the image boundary smaller than its width.
	/// The output document is updated directly after each 2D slice of input data is finished. Therefore the output is available incrementally.
	/// </summary>
	///
	/// <param="Output">
	/// Updated after each time slice.
	/// </param>
	///
	[Function("TimeProfileImage", "Calculates an image of the intensity along a curve versus time.")]
	public class TimeProfileImage : ImageProcessingFunction1In1Out
	{
		#region NestedTypes
		[LocalizedEnum]
		public enum ChannelSelection
		{
			/// <summary>
			/// All channels are used.
			/// </summary>
			All,
			/// <summary>
			/// Only visible channels are used.
			/// </summary>
			Visible
		}
		#endregion

		/// <summary>
		/// Shared zero-length path used while no curve has been sampled, so OutputSizeX reads 0
		/// instead of failing on null.
		/// </summary>
		static readonly int[] EmptyPath = new int[0];

		/// <summary>
		/// Indexed by absolute input channel (including indices below StartC); each entry is the
		/// output channel index or -1 for a dropped channel.
		/// </summary>
		int[]? channelMapping; // null: 1:1
		/// <summary>
		/// Filtered input accessors stored by GetInputSubsetImageAccessors;
		/// GetOutputSubsetImageAccessors builds one output accessor per entry, so it must run after
		/// that method.
		/// </summary>
		ImageAccessorCollection? inputSubsetImageAccessors;
		GraphicElement? lineRoi;
		int outputSizeC;
		/// <summary>
		/// Holds either an int[] with one entry per sample or an int[,] with one row per sample and
		/// one column per offset across the stroke; OutputSizeX is dimension 0 in both cases.
		/// </summary>
		Array? samplingPathX; // array of int[OutputSizeX]
		Array? samplingPathY; // array of int[OutputSizeX]
		ChannelSelection selectionC;
		/// <summary>
		/// Carries the zero-based plane selection in StartZ and, after sampling, the path's
		/// bounding box in input X/Y coordinates.
		/// </summary>
		readonly SubsetBounds roiBounds = new SubsetBounds();

		/// <summary>
		/// Constructor.
		/// </summary>
		public TimeProfileImage()
		{
			// The rule is added only while no custom rules exist, and the lock stops two
			// constructors from both adding it.
			lock (ClassDataChecks)
			{
				if (!ClassDataChecks.HasCustomRules)
				{
					ClassDataChecks.AddPropertyCheck(
						"CurveRoi",
						curveRoi => curveRoi != null,
						(function, value) => new ImageProcessingParameterException(
						                     	"CurveRoi",
						                     	Name,
						                     	Localizer.Instance.GetString(
						                     	                             "TimeProfileImage_MissingCurveRoi",
						                     	                             "You must create a curve ROI before you can apply this function.\n" +
						                     	                             "You can use one of the Profile Definition tools in the Profile view to interactively create such a curve ROI."),
						                     	null));
				}
			}

			var item1 = new ImageProcessingFunctionPropertyMetadata("CurveRoi", new MetadataListItemCollection()); // New curve roi button created only
			Metadata.Add(item1);

			var item3 = new ImageProcessingFunctionPropertyMetadata("Width", new RangeMetadata(1, 51, 1, 1));
			Metadata.Add(item3);

			var item4 = new ImageProcessingFunctionPropertyMetadata("SelectionZ", new RangeMetadata(1, 1, 1, 1))
			{
				Visibility = System.Windows.Visibility.Collapsed
			};
			Metadata.Add(item4);

			var item5 = new ImageProcessingFunctionPropertyMetadata("SelectionC", MetadataListItemCollection.ForEnum(typeof(ChannelSelection)));
			Metadata.Add(item5);

			CanRoiProcessing = true;
		}

		[FunctionProperty(FunctionPropertyCategories.Parameter)]
		public GraphicElement? CurveRoi
		{
			get { return lineRoi; }
			set
			{
				// Assigning the same instance does nothing; a non-null curve must pass
				// IsProfileDomain or an ArgumentException leaves the old curve in place, while
				// null is accepted here and reported by the constructor's check rule.
				if (!ReferenceEquals(CurveRoi, value))
				{
					if (value != null && !IsProfileDomain(value)) // may be null
					{
						throw new ArgumentException($"Cannot use { value.GetType() } as a base for profiles.");
					}

					lineRoi = value;
				}
			}
		}

		[FunctionProperty(FunctionPropertyCategories.Parameter)]
		public ChannelSelection SelectionC
		{
			get
			{
				return selectionC;
			}
			set
			{
				if (SelectionC != value)
				{
					selectionC = value;
				}
			}
		}

		[FunctionProperty(FunctionPropertyCategories.Parameter)]
		public int SelectionZ
		{
			get
			{
				// The user sees a one-based plane number while roiBounds stores it zero-based,
				// e.g. SelectionZ 3 is StartZ 2.
				return roiBounds.StartZ + 1;
			}
			set
			{
				if (SelectionZ != value)
				{
					roiBounds.StartZ = value - 1;
				}
			}
		}

		[FunctionProperty(FunctionPropertyCategories.Parameter)]
		public int Width
		{
			get
			{
				// The width lives on the curve as its stroke thickness, truncated to int; with no
				// curve it reads 1 and writes are ignored.
				return CurveRoi != null ? (int)CurveRoi.StrokeThickness : 1;
			}
			set
			{
				if (CurveRoi != null)
				{
					CurveRoi.StrokeThickness = value;
				}
			}
		}

		private bool AllC
		{
			get
			{
				// True when no channel has to be dropped: all are requested, there is no image
				// input, the input has one channel, or the output channel count already equals the
				// input's.
				return SelectionC == ChannelSelection.All ||
				       InputDocument == null ||
				       !InputDocument.Bounds.IsMultiChannel ||
				       InputDocument.Bounds.SizeC == outputSizeC;
			}
		}

		private bool AllZ
		{
			get
			{
				return InputDocument == null || !InputDocument.Bounds.IsZStack;
			}
		}

		private ImageDocument? InputDocument
		{
			get
			{
				return Input as ImageDocument;
			}
		}

		private SubsetBounds InternalRoiBounds
		{
			get
			{
				return roiBounds;
			}
		}

		private int OutputSizeX
		{
			get { return SamplingPathX.GetLength(0); }
		}

		private Array SamplingPathX
		{
			get
			{
				return samplingPathX ?? EmptyPath;
			}
		}

		private Array SamplingPathY
		{
			get
			{
				return samplingPathY ?? EmptyPath;
			}
		}

		/// <summary>
		/// Only elements whose runtime type carries SimplyConnectedManifoldAttribute with Dimension
		/// 1 qualify; null yields false.
		/// </summary>
		public static new bool IsProfileDomain(GraphicElement? graphicElement)
		{
			var result = graphicElement != null;
			if (result)
			{
				var attr = graphicElement!.GetType().GetCustomAttributes(false).OfType<SimplyConnectedManifoldAttribute>().FirstOrDefault();
				result = attr is not null && attr.Dimension == 1;
			}
			return result;
		}

		public override bool SupportsInputPixelType(PixelType pixelType)
		{
			return GetPrimitive().SupportsInputPixelType(pixelType);
		}

		/// <summary>
		/// 2d execution of the function
		/// </summary>
		///
		protected override void Execute2d(Image2d input2d, Image2d output2d, TileContext tileContext)
		{
			output2d.Initialize(tileContext.OutputRect.Width, tileContext.OutputRect.Height, input2d.PixelType);
			var primitive = GetPrimitive();
			// A new primitive is created per call, so the paths and execute site are handed over
			// each time, and the site is cleared afterwards.
			primitive.SamplingPathX = SamplingPathX;
			primitive.SamplingPathY = SamplingPathY;
			primitive.ExecuteSite = ExecuteSite;
			primitive.Execute(input2d, output2d);
			primitive.ExecuteSite = null;
		}

		protected override ImageAccessorCollection[] GetInputSubsetImageAccessors()
		{
			var inputSubsetImageAccessors = base.GetInputSubsetImageAccessors();
			IEnumerable<ImageAccessor> source = inputSubsetImageAccessors[0];

			// With a z-stack only the selected plane is kept, and with a mapping only channels not
			// mapped to -1; both filters are lazy and run when the collection is built.
			if (!AllZ)
			{
				var startZ = SelectionZ - 1;
				source = source.Where(s => s.Bounds.StartZ == startZ);
			}
			if (channelMapping is not null)
			{
				source = source.Where(s => channelMapping[s.Bounds.StartC] != -1);
			}

			// The reference differs only when a filter was applied, and only then are the filtered
			// accessors copied into a new collection.
			if (!ReferenceEquals(source, inputSubsetImageAccessors[0]))
			{
				var collection = new ImageAccessorCollection();
				foreach (var item in source)
				{
					collection.Add(item);
				}
				inputSubsetImageAccessors = new[] { collection };
			}

			this.inputSubsetImageAccessors = inputSubsetImageAccessors[0];
			return inputSubsetImageAccessors;
		}

		protected override ImageAccessorCollection[] GetOutputSubsetImageAccessors()
		{
			var outputImageDocument = Output as ImageDocument;
			if (outputImageDocument is null)
			{
				throw ProcessingExceptionHelper.MissingOutput(Name);
			}
			var inputSubsetImageAccessors = this.inputSubsetImageAccessors!;
			var accessors = new ImageAccessorCollection();
			var transformZ = !AllZ;
			var transformC = channelMapping is not null;
			foreach (var accessor in inputSubsetImageAccessors)
			{
				// Each input slice becomes one output row at its time index: for example the slice
				// at T=4 writes row Y=4 across the full output width, with T reset to 0, Z
				// collapsed to 0 when a plane is selected and C remapped.
				var bounds = accessor.Bounds.Clone();
				bounds.StartX = 0;
				bounds.SizeX = outputImageDocument.Bounds.SizeX;
				bounds.StartY = bounds.StartT;
				bounds.SizeY = 1;
				bounds.StartT = 0;
				if (transformZ)
				{
					bounds.StartZ = 0;
				}
				if (transformC)
				{
					bounds.StartC = channelMapping![bounds.StartC];
				}
				bounds.ValidB = false;
				accessors.Add(outputImageDocument.CreateAccessor(bounds));
			}
			return new[] { accessors };
		}

		protected override void InitializeOutputImageDocumentOverride(ImageDocument referenceImageDocument, ImageDocument outputImageDocument)
		{
			// Must come before TransformBounds, which reads channelMapping and outputSizeC;
			// TransformBounds also reads OutputSizeX, so the curve must already be sampled.
			ApplyChannelSelection();
			var bounds = TransformBounds(referenceImageDocument.Bounds);
			outputImageDocument.Initialize(referenceImageDocument.PixelType, bounds);
			outputImageDocument.SetMetadata(referenceImageDocument.Metadata.Clone());

			// Clear graphic elements
			foreach (GraphicLayer? layer in outputImageDocument.Metadata.Layers)
			{
				layer.Elements.Clear();
			}

			// Set specific meta data:
			outputImageDocument.Metadata.Scaling = referenceImageDocument.Metadata.Scaling.Clone();
			// The output Y axis carries input time, so Y takes the T scaling.
			outputImageDocument.Metadata.Scaling[ImageDimension.Y] = referenceImageDocument.Metadata.Scaling[ImageDimension.T].Clone();

			// Set image properties:
			outputImageDocument.Metadata.DisplaySetting = referenceImageDocument.Metadata.DisplaySetting.Clone();

			// Additional modifications to the metadata:
			{
				{
					if (channelMapping is not null)
					{
						var channels = outputImageDocument.Metadata.DisplaySetting.Channels;
						int i;
						// Display channels past the mapping are removed first, then dropped ones
						// from the top down so lower indices stay valid; e.g. mapping [0,-1,1]
						// with four channels removes index 3, then index 1.
						for (i = (channels.Count - 1); i >= channelMapping.Length; i--)
						{
							channels.RemoveAt(i);
						}
						for (; i >= 0; i--)
						{
							if (channelMapping[i] == -1)
							{
								channels.RemoveAt(i);
							}
						}
					}
					outputImageDocument.DocumentSubType = referenceImageDocument.DocumentSubType;
				}
			}
		}

		protected override void PostExecuteOverride()
		{
			SetProgress(99.0, 100.0, Localizer.Instance.GetString("TimeProfile_Progress2", "Constructing the output image..."));
			IsProgressIndeterminate = true;
			// Clears per-run state so the next run rebuilds the mapping and accessor list.
			channelMapping = null;
			outputSizeC = -1;
			inputSubsetImageAccessors = null;
			base.PostExecuteOverride();
		}

		protected override void PreExecute2d(TileContext tileContext)
		{
			base.PreExecute2d(tileContext);
			// Each tile's output is forced to one row of OutputSizeX pixels at the origin.
			tileContext.OutputRect = new Int32Rect(0, 0, OutputSizeX, 1);
		}

		protected override void PreExecuteCoreOverride()
		{
			base.PreExecuteCoreOverride();
			CanRoiProcessing = true;
			// Sampling fills the X/Y part of roiBounds, which is then copied into RoiBounds
			// together with the plane selection.
			SampleCurveRoi();
			RoiBounds = InternalRoiBounds.Clone();
		}

		private void ApplyChannelSelection()
		{
			outputSizeC = 0;

			var inputChannels = InputDocument!.Bounds.GetRange(ImageDimension.C);
			var allC = AllC;
			// A mapping is built when channels start above 0 or some are dropped. Channels with a
			// display setting are kept if all are wanted or the setting is selected, and channels
			// beyond the display list are always kept. Example: StartC 0, SizeC 3, channels 0 and
			// 2 selected gives [0,-1,1] and outputSizeC 2.
			if (inputChannels.Start != 0 || !allC)
			{
				var sizeC = InputDocument.Bounds.SizeC;
				var channels = InputDocument.Metadata.DisplaySetting.Channels;
				var channelCount = channels.Count;
				sizeC += InputDocument.Bounds.StartC;
				channelMapping = new int[sizeC];
				int channelIndex;
				for (channelIndex = 0; channelIndex < sizeC; channelIndex++)
				{
					channelMapping[channelIndex] = -1;
				}
				var inputChannelIndex = InputDocument.Bounds.StartC;
				var outputChannelIndex = 0;
				for (; inputChannelIndex < sizeC && inputChannelIndex < channelCount; inputChannelIndex++)
				{
					channelMapping[inputChannelIndex] = (allC || channels[inputChannelIndex].IsSelected) ? outputChannelIndex++ : -1;
				}
				for (; inputChannelIndex < sizeC; inputChannelIndex++)
				{
					channelMapping[inputChannelIndex] = outputChannelIndex++;
				}
				outputSizeC = outputChannelIndex;
			}
			else
			{
				channelMapping = null;
			}
		}

		private void CheckBounds(int minX, int minY, int maxX, int maxY)
		{
			var iBounds = InputDocument!.Bounds;
			ImageDimensionRange rangeX = iBounds.GetRange(ImageDimension.X);
			ImageDimensionRange rangeY = iBounds.GetRange(ImageDimension.Y);
			// All four extremes must fall inside the input's X and Y ranges, otherwise a parameter
			// error is raised for CurveRoi.
			if (!rangeX.Contains(minX) || !rangeX.Contains(maxX) || !rangeY.Contains(minY) || !rangeY.Contains(maxY))
			{
				string msg = Localizer.Instance.GetString("TimeProfile_CurveRoiIsNotInsideImage", "Curve ROI must lie entirely within the image.");
				throw new ImageProcessingParameterException(nameof(CurveRoi), Name, msg, null);
			}
		}

		private TimeProfileImage2d GetPrimitive()
		{
			return new TimeProfileImage2d();
		}

		private void SampleCurveRoi()
		{
			if (CurveRoi != null)
			{
				// Thickness below 1 counts as 1, and the sample width is its integer part.
				var width = Math.Max(CurveRoi.StrokeThickness, 1.0);
				var measure05 = new Measure2dGeometric();
				measure05.Region = Zenlelio.Micro.Analyzing.Regions.Regions2dOperations.CreateRegionFromGraphics(CurveRoi);
				measure05.PolygonSampleDelta = 1.0;
				measure05.PolygonSampleWidth = (int)width; // The center line is at width/2
				Point[] points = measure05.GetPolygonSample();
				byte[]? orients = measure05.GetPolygonSampleOrientation();
				int length = points.Length;

				int[] xs = new int[length];
				int[] ys = new int[length];
				// Calculate the bounds of the sampling path:
				var imageBounds = InputDocument!.Bounds;
				int firstX = imageBounds.StartX;
				int firstY = imageBounds.StartY;
				int lastX = imageBounds.StartX + imageBounds.SizeX - 1;
				int lastY = imageBounds.StartY + imageBounds.SizeY - 1;
				// Minimums start at the far image edge and maximums at the near edge, so any
				// sample inside the image replaces them.
				int minX = lastX;
				int minY = lastY;
				int maxX = firstX;
				int maxY = firstY;
				int i;
				for (i = 0; i < length; ++i)
				{
					Point p = points[i];
					xs[i] = Common.D2I(p.X);
					minX = Math.Min(xs[i], minX);
					maxX = Math.Max(xs[i], maxX);
					ys[i] = Common.D2I(p.Y);
					minY = Math.Min(ys[i], minY);
					maxY = Math.Max(ys[i], maxY);
				}
				CheckBounds(minX, minY, maxX, maxY);
				// Without orientations the path is the center line alone, stored as
				// one-dimensional arrays.
				if (orients is null)
				{
					// Fill result data and normalize path so top left is origin:
					for (i = 0; i < length; i++)
					{
						xs[i] -= minX;
						ys[i] -= minY;
					}
					samplingPathX = xs;
					samplingPathY = ys;
				}
				else
				{
					// Calculate path with arbitrary width by looking up offsets relative to center line:
					var lut = new Measure2dGeometric.OrientationLookupTable();
					lut.Initialize(measure05.PolygonSampleWidth);
					// Offsets run from -centerLine to +centerLine across the stroke; a sample
					// width of 4 or 5 gives centerLine 2 and 5 columns.
					int centerLine = lut.SampleWidth / 2;
					int centerLineLength = 2 * centerLine + 1;
					var xCenterLine = new int[length, centerLineLength];
					var yCenterLine = new int[length, centerLineLength];

					for (i = 0; i < length; i++)
					{
						var orient = orients[i];
						int x = -centerLine;
						int col = 0;
						while (x <= centerLine)
						{
							xCenterLine[i, col] = xs[i] + lut.GetX(orient, x);
							yCenterLine[i, col] = ys[i] + lut.GetY(orient, x);

							// The box grows to include every offset point, so it is checked again
							// after this loop.
							minX = Math.Min(xCenterLine[i, col], minX);
							maxX = Math.Max(xCenterLine[i, col], maxX);
							minY = Math.Min(yCenterLine[i, col], minY);
							maxY = Math.Max(yCenterLine[i, col], maxY);
							x++;
							col++;
						}
					}

					// Shifting waits until the full box is known, so every path coordinate is
					// relative to its top-left corner.
					for (i = 0; i < length; i++)
					{
						for (int coli = 0; coli < centerLineLength; coli++)
						{
							xCenterLine[i, coli] -= minX;
							yCenterLine[i, coli] -= minY;
						}
					}

					CheckBounds(minX, minY, maxX, maxY);
					samplingPathX = xCenterLine;
					samplingPathY = yCenterLine;
				}

				// Save original curveRoi bounds
				roiBounds.StartX = minX;
				roiBounds.SizeX = maxX - minX + 1;
				roiBounds.StartY = minY;
				roiBounds.SizeY = maxY - minY + 1;
			}
		}

		private SubsetBounds TransformBounds(SubsetBounds subsetBounds)
		{
			// The input data is a 2d x*z slice of the source data.
			// The output data is a 1d line.
			var outputBounds = subsetBounds.Clone();
			// For example, a 100-sample path over 20 time points yields a 100 by 20 output with
			// one time point; Z and C shrink only when a plane or a channel mapping applies.
			outputBounds.StartX = 0;
			outputBounds.SizeX = OutputSizeX;
			outputBounds.StartY = 0;
			outputBounds.SizeY = outputBounds.SizeT;
			outputBounds.StartT = 0;
			outputBounds.SizeT = 1;
			if (!AllZ)
			{
				outputBounds.StartZ = 0;
				outputBounds.SizeZ = 1;
			}
			if (channelMapping is not null)
			{
				outputBounds.SizeC = outputSizeC;
				outputBounds.StartC = 0;
			}
			outputBounds.ValidB = false;
			return outputBounds;
		}
	}
}
