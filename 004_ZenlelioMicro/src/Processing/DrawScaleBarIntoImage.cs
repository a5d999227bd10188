/*
 * Adds a scale bar annotation to an image in place, at a chosen corner, with a chosen orientation
 * and a margin from the border. Setting Input puts the same image into the input and output slots,
 * so no pixel copy is made and the bar lands in the input's own annotation layer. ExecuteCore does
 * nothing. The bar is built in the post-execution step, which derives its length, margin, font
 * size and stroke width from the image's region size. The three parameters are written to and read
 * from XML under fixed attribute names, and the batch path reads them the same way.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.BatchProcessing;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing
{
	/// <summary>
	/// The function adds a scale bar, using a ScaleBarGraphics object,
	/// to the annotation layer of the input image.
	/// </summary>
	[ImageProcessingAttribute(1, 0, AffectedImageParts.Pixels | AffectedImageParts.ImageMetadata // changes meta and pixels
	                              , SupportedImageTypes = SupportedImageTypes.All
	                              , CanProcessMultiBlockImages = false // needs to be executed from beginning of the image -> no blocks, only whole image
	                              , CanProcessInPlace = true // true: makes Outputs = Inputs, false: copies input list into output list
	                              , CanExecuteAsync = false // false: execute in main thread (when running from UI), true: own thread
	                              , CanUseDirtyHandling = false // this function manipulates everything, no local changes -> no dirty handling.
	                              , CanProcessRois = false)]
	[Function("DrawScaleBarIntoImage", "Draws a ScaleBar Into an Image.")]
	public class DrawScaleBarIntoImage : ImageProcessingFunction, IBatchableFunction, IXPersistable
	{
		/// <summary>
		/// Not initialized, so it starts at the enum's zero value. For the WPF Orientation that
		/// value is Horizontal, the same default used when loading.
		/// </summary>
		Orientation orientation;
		System.Drawing.ContentAlignment alignment = System.Drawing.ContentAlignment.BottomRight;
		/// <summary>
		/// Requested margin in pixels, 40 for a new instance. PostExecuteOverride passes it through
		/// LimitTo, with 4 and a third of the shorter region side as bounds, before using it.
		/// </summary>
		int distanceFromBorder = 40;

		/// <summary>
		/// Initializes a new instance of the <see cref="DrawScaleBarIntoImage" /> class.
		/// </summary>
		public DrawScaleBarIntoImage()
		{
		}

		#region Public and Protected Properties

		/// <summary>
		/// Gets or sets the image the scale bar is added to.
		/// </summary>
		[FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
		public IImage Input {
			get { return this.InputImages.GetItemSafe(0); }
			// Writing the same image into output slot 0 is what makes the function work in place.
			// This matches CanProcessInPlace and GetModifiedImages, which reports the input as the
			// changed image.
			set { this.InputImages.SetItemSafe(0, value); this.OutputImages.SetItemSafe(0, value); }
		}

		/// <summary>
		/// defines the corner chosen where the scale bar sohould be positioned
		/// </summary>
		[FunctionProperty(FunctionPropertyCategories.Parameter)]
		public System.Drawing.ContentAlignment Alignment
		{
			get { return this.alignment; }
			set { this.alignment = value; }
		}

		/// <summary>
		/// defines the orientation horizontal or vertical of the scale bar.
		/// </summary>
		[FunctionProperty(FunctionPropertyCategories.Parameter)]
		public Orientation Orientation
		{
			get { return this.orientation; }
			set { this.orientation = value; }
		}

		/// <summary>
		/// Distance from the image border to the scale bar.
		/// </summary>
		[FunctionProperty(FunctionPropertyCategories.Parameter)]
		public int DistanceFromBorder
		{
			get { return this.distanceFromBorder; }
			set { this.distanceFromBorder = value; }
		}

		/// <summary>
		/// Gets or sets the reference to the context of a specific sample.
		/// </summary>
		/// <value>The reference to the context  of a sample.</value>
		public IBatchInfoBlock BatchContext { get; set; }

		/// <summary>
		/// Gets the last consistency info that has been checked.
		/// </summary>
		/// <value>The last consistency info that has been checked.</value>
		public IConsistencyInfo ConsistencyInfo { get; set; }
		#endregion


		#region Public and Protected Methods

		/// <summary>
		/// Check if the function, and its parameters are consistent and can be run
		/// later on by itself, or as a part of the batch process.
		/// </summary>
		/// <remarks>
		/// Every function should implement this method.
		/// </remarks>
		/// <returns>The consistency info.</returns>
		public IConsistencyInfo CheckConsistency()
		{
			ConsistencyInfoGeneral info = new ConsistencyInfoGeneral();

			// Check if there is anything to work on?
			if (this.Input == null) {
				// Only a missing input is reported. No value of alignment, orientation or distance
				// produces an issue.
				info.Issues.Add(new Issue("Input is null", "Can't work"));
			}

			return info;
		}

		/// <summary>
		/// Gets all images that have been modified.
		/// </summary>
		/// <remarks>
		/// This is similar to <see cref="ImageProcessingFunction.GetOutputImages"/>, but it does not return channels.
		/// </remarks>
		/// <returns>An enumeration of all images that have been modified.</returns>
		public override IEnumerable<IImage> GetModifiedImages()
		{
			// returning the image even for non active channels
			if (this.Input != null) {
				// The input is itself the modified image, because the bar is added to its
				// metadata. With no input, an empty array is returned, never null.
				return new IImage[] { this.Input};
			}
			else {
				return new IImage[] { };
			}
		}

		/// <summary>
		/// Determines whether the pixel type of the input images are supported for execution.
		/// </summary>
		/// <param name="pixelType">The pixel type to test.</param>
		/// <returns>Returns <c>true</c> if pixel type is supported, otherwise <c>false</c>.</returns>
		public override bool SupportsInputPixelType(PixelType pixelType)
		{
			// All input pixel types are supported
			return true;
		}

		/// <summary>
		/// This method needs to be implemented to store and restore all properties from the batch framework.
		/// So settings can be save and then restored later on.
		/// </summary>
		/// <param name="storage">A storage to put the settings into, or load them back from.</param>
		/// <returns>A bool indicating if anything is to be serialized.</returns>
		public bool MergeAndApplyParameters(IXStorage storage)
		{
			// Reads the same attributes and defaults as LoadFromXmlCore. An absent attribute falls
			// back to BottomRight, Horizontal and a distance of 10, not to the 40 a new instance
			// starts with. Always returns true.
			this.alignment = storage.GetAttributeValue("Alignment", string.Empty).GetEnumFromString(System.Drawing.ContentAlignment.BottomRight);
			this.orientation = storage.GetAttributeValue("Orientation", string.Empty).GetEnumFromString(System.Windows.Controls.Orientation.Horizontal);
			this.distanceFromBorder = storage.GetAttributeValue("DistFromBorder", 10);

			return true;
		}
		#endregion


		#region Private and Internal Methods
		/// <summary>
		/// The scale bar is added in <see cref="PostExecuteOverride"/>.
		/// </summary>
		protected override void ExecuteCore()
		{
			//Nothing needs to be done here.
		}

		/// <summary>
		/// Descendants override this method to perform step directly after the execution.
		/// </summary>
		protected override void PostExecuteOverride()
		{
			// A non-ImageDocument input makes this cast throw InvalidCastException. A null input
			// skips the whole step, and no bar is added.
			ImageDocument input = (ImageDocument)this.Input;
			if (input != null) {
				Zenlelio.Micro.Graphics.GraphicLayer layer = input.Metadata.Layers.EnsureLayer(GraphicLayerUsage.Annotation);
				// All sizes come from the document's region bounds. Example: a 1200 x 900 region
				// gives smallerRoiDim 900, so the margin bounds are 4 and 300, and a requested 40
				// is used unchanged.
				Int32Rect rect = input.Bounds.GetRoi();
				int smallerRoiDim = Math.Min(rect.Width, rect.Height);
				int distance = Zenlelio.Micro.Utilities.DiverseExtensions.LimitTo(this.DistanceFromBorder, 4, smallerRoiDim / 3);
				System.Drawing.Rectangle inputBounds = rect.ToRectangle();
				// The alignment area is the image rectangle padded by the margin on all four
				// sides. The bar is aligned within this area later, so its distance from the
				// chosen corner follows the margin.
				System.Drawing.Rectangle bounds = inputBounds.PadWith(distance, distance, distance, distance);

				// compute the approx length
				int length = rect.Width / 10;

				// create the scalebar element with the correct length
				Zenlelio.Micro.Graphics.ScaleBarGraphics ele = new Zenlelio.Micro.Graphics.ScaleBarGraphics();
				// The requested length is a tenth of the region width, 120 pixels for a 1200-wide
				// region. Orientation is set and the element is added to the layer before
				// ComputeScaleBarLength runs. ele.Length is read afterwards as the length actually
				// chosen.
				ele.Orientation = this.Orientation;
				ele.IsMeasurementVisible = true;
				layer.Elements.Add(ele);

				// now, adapt it to the actual length in image length units
				ele.ComputeScaleBarLength(length);

				// now, create an empty area of the align length spot in the image
				System.Drawing.Rectangle rectShape = new System.Drawing.Rectangle(0, 0, (int)ele.Length, 0);
				// The shape starts as a zero-height line as long as the bar. For a vertical bar,
				// TransposeSides swaps width and height so the shape becomes zero-width.
				// AlignWithinRectangle then places it at the chosen corner of the padded area.
				if (this.Orientation == Orientation.Vertical) {
					rectShape = rectShape.TransposeSides();
				}
				rectShape = rectShape.AlignWithinRectangle(bounds, this.Alignment);

				// The end points are the aligned rectangle's edges. A horizontal bar therefore
				// gets Y1 equal to Y2, and a vertical one gets X1 equal to X2.
				ele.X1 = rectShape.Left;
				ele.X2 = rectShape.Right;
				ele.Y1 = rectShape.Top;
				ele.Y2 = rectShape.Bottom;

				// Text size and line width scale with the shorter side, using integer division and
				// floors of 4 and 1. A 900-pixel side gives font 18 and stroke 3. A 150-pixel side
				// computes 3 and 0, which are raised to 4 and 1.
				ele.FontSize = (smallerRoiDim / 50) < 4 ? 4 : (smallerRoiDim / 50);
				ele.StrokeThickness = (smallerRoiDim / 300) < 1 ? 1 : (smallerRoiDim / 300);

				// Marks the document as changed now that its annotation layer holds the new bar.
				input.IsModified = true;
			}
		}

		/// <summary>
		/// This function stores the paramters to a Xml storage.
		/// </summary>
		/// <param name="storage">The strorage to write to.</param>
		protected override void SaveToXmlCore(IXStorage storage)
		{
			// These attribute names must match the ones read in LoadFromXmlCore and
			// MergeAndApplyParameters, or saved settings reload as the defaults.
			storage.SetAttributeValue("Alignment", this.alignment.GetInvariantStringFromEnum());
			storage.SetAttributeValue("Orientation", this.orientation.GetInvariantStringFromEnum());
			storage.SetAttributeValue("DistFromBorder", this.distanceFromBorder.GetInvariantStringFromInt32());
		}

		/// <summary>
		/// This function restores the paramters from a Xml storage.
		/// </summary>
		/// <param name="storage">The storage to restore from.</param>
		protected override void LoadFromXmlCore(IXStorage storage)
		{
			this.alignment = storage.GetAttributeValue("Alignment", string.Empty).GetEnumFromString(System.Drawing.ContentAlignment.BottomRight);
			this.orientation = storage.GetAttributeValue("Orientation", string.Empty).GetEnumFromString(System.Windows.Controls.Orientation.Horizontal);
			this.distanceFromBorder = storage.GetAttributeValue("DistFromBorder", 10);
		}
		#endregion
	}
}
