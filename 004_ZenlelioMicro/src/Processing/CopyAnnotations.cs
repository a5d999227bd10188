/*
 * Copies the annotation layer of one image document onto another and, when asked, rescales every
 * copied element so it keeps its physical size under the output's scaling. All of the work happens
 * in the pre-execution step. The inputs are checked first. The input's annotation layer is then
 * cloned into the output's, and only after that are bounds multiplied by per-axis factors derived
 * from the two documents' metric scalings. Missing or non-metric scaling does not stop the step:
 * it logs a warning and leaves the copied elements at their original pixel bounds. Property
 * setters refuse changes while the function is running.
 */
using System;
using System.Windows;
using Zenlelio.Micro;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Graphics;
using CyriTix;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing.Components;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
	/// <summary>
	/// Copies all graphical elements from an annotation layer of one image to an annotation layer
	/// of another.
	/// </summary>
	[ImageProcessingAttribute(AffectedImageParts.ImageMetadata,
	                          SupportedImageTypes = SupportedImageTypes.All,
	                          CanProcessMultiBlockImages = true,
	                          CanProcessInPlace = false,
	                          CanProcessRois = false)]
	[Function("CopyAnnotations", "Copies annotations")]
	public class CopyAnnotations : FunctionBase
	{
		ImageDocument input = null;
		ImageDocument output = null;
		/// <summary>
		/// When true, PreExecuteOverride follows the copy with ScaleAnnotations. It is false for a
		/// new instance, so a plain copy keeps the pixel bounds unchanged.
		/// </summary>
		bool preservesScaledSize = false;

		/// <summary>
		/// Input image.
		/// </summary>
		[FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
		public ImageDocument Input
		{
			get { return this.input; }
			set
			{
				this.VerifyAccess();
				this.input = value;
			}
		}

		/// <summary>
		/// Output image.
		/// </summary>
		[FunctionProperty(FunctionPropertyCategories.PrimaryOutputImage)]
		public ImageDocument Output
		{
			get { return this.output; }
			set
			{
				this.VerifyAccess();
				this.output = value;
			}
		}

		/// <summary>
		/// If <c>true</c>, copied annotations are rescaled according to the different metric scalings
		/// of input and output. </summary>
		[FunctionProperty(FunctionPropertyCategories.Parameter, 1)]
		public bool PreservesScaledSize
		{
			get { return this.preservesScaledSize; }
			set
			{
				this.VerifyAccess();
				this.preservesScaledSize = value;
			}
		}

		/// <summary>
		/// Descendants override this method to perform preexecution steps.
		/// </summary>
		protected override void PreExecuteOverride()
		{
			// Both documents must be set before anything is copied. The copy must come before
			// scaling, because ScaleAnnotations looks up the annotation layer on the output that
			// CopyAllAnnotations makes sure exists.
			if (this.Input == null) {
				throw ProcessingExceptionHelper.MissingInput(this.Name);
			}
			if (this.Output == null) {
				throw ProcessingExceptionHelper.MissingOutput(this.Name);
			}

			// Copy annotations
			CopyAllAnnotations(this.Input, this.Output);

			// adjust annotations to scaling of output, if applicable
			if (this.PreservesScaledSize) {
				this.ScaleAnnotations();
			}
		}

		/// <summary>
		/// Converts the bounds of all elements on the output image from input image scaling to output image scaling.
		/// </summary>
		void ScaleAnnotations()
		{
			// Each failed check below logs through Warn and returns. The annotations already
			// copied stay unscaled, and the function is not aborted.
			ImageMetadataStore outMeta = this.Output.Metadata;

			// Check preconditions
			if (!outMeta.HasScaling) {
				Warn(Localizer.Instance.GetString("CopyAnnotations_OutputHasNoScaling", "The output image does not have scaling information."));
				return;
			}
			if (!Input.Metadata.HasScaling) {
				Warn(Localizer.Instance.GetString("CopyAnnotations_InputHasNoScaling", "The input image does not have scaling information."));
				return;
			}

			// Factors are computed separately per axis, so pixels of different width and height
			// scale X and Y by different amounts. GetScale returns NaN for an axis whose scaling
			// item is not a distance.
			double scaleX = this.GetScale(ImageDimension.X);
			double scaleY = this.GetScale(ImageDimension.Y);

			// if the scale on one axis is invalid (e.g. > pixels, unknown scaling), just skip all resizes.
			if (double.IsNaN(scaleX) || double.IsNaN(scaleY)) {
				Warn(Localizer.Instance.GetString("CopyAnnotations_InvalidScaling", "The X- or Y-scaling of input or output is invalid or not a metric distance."));
				return;
			}

			// iterate over all elements and adjust their size
			var annotations = outMeta.Layers.FindFirstLayer(GraphicLayerUsage.Annotation.ToString()).Elements;
			// Every element in the output's first annotation layer is resized, including any that
			// were there before the copy. Position and size are both multiplied, so elements keep
			// the same physical place relative to the image origin. Example: scaleX 2 and scaleY 2
			// turn bounds (10, 5, 100, 40) into (20, 10, 200, 80).
			foreach (GraphicElement element in annotations) {
				Rect oldBounds = element.Bounds;
				Rect newBounds = new Rect(oldBounds.X * scaleX, oldBounds.Y * scaleY, oldBounds.Width * scaleX, oldBounds.Height * scaleY);
				element.AdjustElementToNewBounds(newBounds);
			}
		}

		/// <summary>
		/// Writes a warning message to the log. It will claim that some annotations could not be
		/// adjusted to scaling.
		/// </summary>
		/// <param name="reason">Translated string describing the reason for resizing error.
		/// This will be embedded into a bigger <see cref="String"/> describing what has happened.</param>
		void Warn(string reason)
		{
			// The localized format takes the function name as {0} and the specific reason as {1},
			// so every warning names which function failed to resize and why.
			string logFormat = Localizer.Instance.GetString("CopyAnnotations_CannotScaleAnnotations", "{0}: Cannot resize annotations: {1}");
			LoggerFactory.Instance.GetLogger(typeof(CopyAnnotations)).WarnFormat(logFormat, this.Name, reason);
		}

		/// <summary>
		/// Computes the factor by which the given dimension needs to be multiplied in order to convert the scale
		/// from the input image to the output image.
		/// </summary>
		/// <param name="dimension">Index of the image dimension to convert, in ImageDimension notation.</param>
		/// <returns>Factor by which to multiply the annotation scaling. <c>Double.Nan</c> if one of input or output
		/// dimension has no physical distance.</returns>
		double GetScale(ImageDimension dimension)
		{
			// Divides the input's distance item for the axis by the output's, both in micrometers.
			// Example: an input item of 0.5 µm and an output item of 0.25 µm give 2, so an element
			// spanning 100 pixels becomes 200 pixels wide. If either item is not a
			// DistanceUnitItem, the cast yields null and NaN is returned.
			Scaling inScale = this.Input.Metadata.Scaling;
			Scaling outScale = this.Output.Metadata.Scaling;
			double scale = Double.NaN;
			DistanceUnitItem distanceIn = inScale[dimension] as DistanceUnitItem;
			DistanceUnitItem distanceOut = outScale[dimension] as DistanceUnitItem;
			if (distanceIn != null && distanceOut != null) {
				scale = distanceIn.TotalMicrometers / distanceOut.TotalMicrometers;
			}

			return scale;
		}

		/// <summary>
		/// Descendants override this method to execute the function.
		/// </summary>
		protected override void ExecuteCore()
		{
		}

		/// <summary>
		/// Hard copy the annotation layer of one image document to another.
		/// </summary>
		/// <param name="imageDocIn">The source image document.</param>
		/// <param name="imageDocOut">The target image document.</param>
		static void CopyAllAnnotations(
				ImageDocument imageDocIn
				, ImageDocument imageDocOut)
		{
			if (imageDocIn == null) {
				throw new ArgumentNullException("imageDocIn");
			}
			if (imageDocOut == null) {
				throw new ArgumentNullException("imageDocOut");
			}
			// EnsureLayer on both documents means a source without annotations still gives each
			// side an annotation layer. The copy therefore has a layer to read from, and the later
			// FindFirstLayer lookup has one to find. Elements are taken from a clone of the input
			// layer rather than from the layer itself.
			GraphicLayer layerOut = imageDocOut.Metadata.Layers.EnsureLayer(GraphicLayerUsage.Annotation);
			GraphicLayer layerIn = imageDocIn.Metadata.Layers.EnsureLayer(GraphicLayerUsage.Annotation);
			layerIn.Clone().Elements.CopyTo(layerOut.Elements);
		}

		private void VerifyAccess()
		{
			// Every setter calls this check. Changing Input, Output or PreservesScaledSize while
			// IsRunning throws InvalidOperationException, so an execution in progress keeps the
			// parameters it started with.
			if (this.IsRunning) {
				throw new InvalidOperationException("You may not modify the properties of a running image processing function.");
			}
		}
	}
}
