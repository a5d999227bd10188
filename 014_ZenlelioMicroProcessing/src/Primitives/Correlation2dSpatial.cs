/*
 * Runs a direct spatial-domain correlation of two Gray32Float images into Output, choosing between
 * a plain, a normalized and a list-based normalized variant. Execute checks the pixel types and
 * resizes Output to Input's width, height and border when the sizes differ. It then dispatches on
 * Normalize and on whether List has entries. The ROI is set by the constructors and passed to
 * every variant. The two-image constructor derives the ROI from Input's border and inner size. No
 * border is requested.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriTix.Primitives;
using CyriTix;
using System.Windows;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Processing;
using Vector = Zenlelio.Micro.Processing.Numerics.Vector;
namespace Zenlelio.Micro.Processing.Primitives
{
	/// <summary>
	/// Correlates two float images of the same size (2D or 3D only, one slice per plane).
	/// The following mathematical formula is calculated:
	/// 1/N sum_images sum_plane sum_x sum_y Image1(x, y, 0...) Image2(x - XOffset,y - YOffset, 0...) / sqrt(sum_x sum_y Image1^2 * sum_x sum_y Image2^2)
	/// The slowest part is the calculation of the square roots.
	/// You can boost performance setting Normalize to false (setting it to true is very expensive)
	/// The Output cannot be the same as any of the inputs.
	/// </summary>
	/// <remarks>
	/// THis primitive is more exact than the other correlation primitives as it doesn't perform a DFT transformation.
	/// </remarks>
	public partial class Correlation2dSpatial : ImageProcessingPrimitive2d2In1Out
	{

		/// <summary>
		/// Stored only; the shown code does not read it during Execute or GetBorder2d.
		/// </summary>
		private ConvolutionBorder padding = ConvolutionBorder.ApodizingZero;

		/// <summary>
		/// How do we handle the borders of the images. Setting it to Mean is
		/// slowest, to None is fastest (use see the hints above).
		/// </summary>
		public ConvolutionBorder Padding
		{
			get { return padding; }
			set { padding = value; }
		}
		private SpatialCorrelationNormalization normalize;

		/// <summary>
		/// How do we normalize the correlation value.
		/// False is fastest, true the slowest).
		/// </summary>
		public SpatialCorrelationNormalization Normalize
		{
			get { return normalize; }
			set { normalize = value; }
		}

		public Correlation2dSpatial(Image2d input, Image2d input2, Image2d output)
		{
			this.Input = input;
			this.Input2 = input2;
			this.Output = output;
			// The ROI starts at Input's left and top border offsets and spans Width by
			// Height. Example: a left border of 8 and a top border of 4 on a 100 by 50 inner
			// image give (8, 4, 100, 50).
			roi = new Int32Rect(input.Border.left, input.Border.top, input.Width, input.Height);
		}

		public Correlation2dSpatial(Image2d input, Image2d input2, Image2d output, Int32Rect roi)
		{
			this.Input = input;
			this.Input2 = input2;
			this.Output = output;
			// Uses the caller's rectangle unchanged; it is not clipped to the images here.
			ROI = roi;
		}

		/// <summary>
		/// The images stay unset and ROI keeps its default value until assigned.
		/// </summary>
		public Correlation2dSpatial()
		{ }

		#region ROI
		private Int32Rect roi;

		/// <summary>
		/// Region of interests. Following select operations are possible:
		/// Input1 and ROI - Input2 correlation
		/// Input2 and ROI - Input1 correlation
		/// Input1 - Input2 and ROI correlation
		/// If ROI is not in the image range, only the part from roi(x,y) to image(w,h) will be taken for the ROI image.
		/// </summary>
		public Int32Rect ROI
		{
			get { return roi; }
			set { roi = value; }
		}

		#endregion

		#region List
		/// <summary>
		/// Stays null unless set. Execute treats null and an empty dictionary the same way and
		/// falls back to the single normalized correlation.
		/// </summary>
		private Dictionary<string, Vector> list;

		/// <summary>
		/// List of normalized corrected value.
		/// </summary>
		public Dictionary<string, Vector> List
		{
			get { return list; }
			set { list = value; }
		}

		#endregion

		#region debug execution

		private ImageDocument debugImageDocument;

		/// <summary>
		/// If the ImageDocument is not null debug images and information are written into the document.
		/// This does not match the normal pattern of the debug images as it uses the structure
		/// as defined in FftCorrelationRoutine.Proc.cs for display (scaling values needed by the routine).
		/// It by default (AutoMergeToImageDocument) will not auto merge documents but they must be added
		/// to the document by a Debug.AddDocument().
		/// </summary>
		public ImageDocument DebugImageDocument
		{
			get { return debugImageDocument; }
			set { debugImageDocument = value; }
		}
		#endregion

		#region OverlapNumber
		/// <summary>
		/// can be used to limit the size of the FFTs, reducing memory consumption and 
		/// for large images reducing computation time.
		/// </summary>
		public int OverlapNumber
		{
			get;
			set;
		}
		#endregion

		public override void Execute()
		{
			// Reads the three images once into locals, which shadow the properties for the rest of
			// the method.
			Image2d Input = this.Input;
			Image2d Input2 = this.Input2;
			Image2d Output = this.Output;
			ExecutionSiteHelper executionSiteHelper = new ExecutionSiteHelper(this.ExecuteSite, "Correlation2d...");

			// Both inputs must be Gray32Float. This is checked before Output is touched, so a
			// wrong type leaves Output unchanged.
			if (Input.PixelType != PixelType.Gray32Float ||
				 Input2.PixelType != PixelType.Gray32Float)
				throw new ArgumentException("Image pixeltype must be float!");

			// Output is reinitialized only when its width or height differs from Input's. When the
			// size matches, Output keeps its existing border and pixel type even if they differ
			// from Input's.
			if ((Output.Height != Input.Height) ||
				 (Output.Width != Input.Width))
				Output.Initialize(Input.Width, Input.Height, Input.PixelType, Input.Border);

			// Normalize None takes the plain correlation; every other value goes to a normalized
			// variant.
			if (normalize == SpatialCorrelationNormalization.None)
			{
				SpatialCorrelation(Input, Input2, Output, ROI);
			} else
			{
				// The list variant runs only when List holds at least one entry.
				if (List == null || list.Count <= 0)
					SpatialCorrelationNormalized(Input, Input2, Output, ROI);
				else
					SpatialCorrelationNormalizedList(Input, Input2, Output, ROI, List);
			}
		}

		public override bool SupportsInputPixelType(PixelType pixelType)
		{
			return (pixelType == PixelType.Gray32Float);
		}

		/// <summary>
		/// Returns the size in each direction that this primitive can't work without.
		/// The spatial correlation needs no border, so the result is always empty.
		/// </summary>
		/// <returns></returns>
		public override Image2dBorder GetBorder2d()
		{
			return Image2dBorder.Empty;
		}
	}
}
