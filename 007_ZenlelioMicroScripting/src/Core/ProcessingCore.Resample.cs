/*
 * Resamples one image using scale factors and shifts on X, Y and a chosen third axis, and returns
 * a new document. The Resample processor receives the caller's input, an output document created
 * here and nine settings, and is then run by Execute. Its LastError decides the outcome: null
 * returns the output, while cancellation or any other error is rethrown after the output is
 * disposed. The processor is disposed in every case.
 */
namespace Zenlelio.Micro.Scripting.Core {
	using System;
	using System.Linq;
	using System.Runtime.InteropServices;	
	using global::CyriTix;
	using global::Zenlelio.Micro.Acquisition;
	using global::Zenlelio.Micro;
	using global::Zenlelio.Micro.Processing;
	using global::Zenlelio.Micro.Processing.Numerics;
	using global::Zenlelio.Micro.Analyzing;
	using global::Zenlelio.Micro.Processing.Primitives;
	
	/// <summary>
    /// This class is the processing core used in Scripting. It contains methods 
	/// generated using the 'Create Script Code' dialog box from 
	/// AxioVision. All of these methods return an ImageDocument object 
	/// and have the input image as a parameter. All other parameters 
	/// must have default values. 
    /// </summary>
	
	public partial class ProcessingCore {
		/// <summary>
		/// Resample
		/// </summary>
		/// <param name="input">&lt;font size=3&gt;&lt;b&gt;Input&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Select the &lt;br/&gt;image(s) to be processed</param>
		/// <param name="forceSizes">&lt;font size=3&gt;&lt;b&gt;Force new image sizes&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;&lt;br /&gt;This option is different from the similar option of the rotate function, because the rotation is done in the same plane only and no information will be lost here.</param>
		/// <param name="interpolation">&lt;font size=3&gt;&lt;b&gt;Interpolation mode to use for resampling&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Nearest: Select the color of the surrounding pixel nearest to the anchor point.  &lt;br /&gt;Bilinear: Select an average color from the four surrounding pixels. &lt;br /&gt;Sinc: Select an average color of surrounding pixels, calculated with the Sinc-method.</param>
		/// <param name="scaleX">&lt;font size=3&gt;&lt;b&gt;X scaling&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Scale factor for X axis</param>
		/// <param name="scaleY">&lt;font size=3&gt;&lt;b&gt;Y scaling&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Scale factor for Y axis</param>
		/// <param name="scale3rd">&lt;font size=3&gt;&lt;b&gt;Depth scaling&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Scale factor for multi-dim axis</param>
		/// <param name="shiftX">&lt;font size=3&gt;&lt;b&gt;X shifting&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Offset value for X axis&lt;br /&gt;To enter the value in calibrated units, the image must be calibrated first</param>
		/// <param name="shiftY">&lt;font size=3&gt;&lt;b&gt;Y shifting&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Offset value for Y axis&lt;br /&gt;To enter the value in calibrated units, the image must be calibrated first</param>
		/// <param name="shift3rd">&lt;font size=3&gt;&lt;b&gt;Depth shifting&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Offset value for the the selected dimension&lt;br /&gt;To enter the value in calibrated units, the image must be calibrated first</param>
		/// <param name="dimension3rd">&lt;font size=3&gt;&lt;b&gt;Depth dimension&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Shift direction for depth shifting</param>
		/// <returns>Returns the results of the Resample function as an ImageDocument object.&lt;br /&gt;&lt;br /&gt;&lt;b&gt;Function description&lt;/b&gt;&lt;br /&gt;This function resamples images.</returns>
		/// <exception cref="global::System.OperationCanceledException">If the calculation has been cancelled</exception>
		/// <exception cref="global::Zenlelio.Micro.Processing.ImageProcessingException">If an unexpected error occurs</exception>
		public ImageDocument Resample(ImageDocument input, Boolean forceSizes = true, Interpolation interpolation = Interpolation.Linear, Double scaleX = 1, Double scaleY = 1, Double scale3rd = 1, Double shiftX = 0, Double shiftY = 0, Double shift3rd = 0, ThirdProcessingDimension dimension3rd = ThirdProcessingDimension.Z) {
			// Disposed when the block exits, whether the method returns or throws.
			using (Resample ip = new Resample()) {
				// Caller-owned, and set outside the try so the catch never touches it.
				ip.Input = input;
				// Created before the try, so a failure while constructing it leaves nothing to
				// dispose and only the processor is cleaned up.
				ImageDocument output = new ImageDocument();
				try {
					ip.Output = output;
					// Settings pass through unchanged; Resample(img, scaleX: 2) runs with scaleX
					// 2, scaleY and scale3rd 1, all shifts 0, bilinear interpolation, forced sizes
					// and Z as the third dimension.
					ip.ForceSizes = forceSizes;
					ip.Interpolation = interpolation;
					ip.ScaleX = scaleX;
					ip.ScaleY = scaleY;
					ip.Scale3rd = scale3rd;
					ip.ShiftX = shiftX;
					ip.ShiftY = shiftY;
					ip.Shift3rd = shift3rd;
					ip.Dimension3rd = dimension3rd;
					// Execute returns no result here; success or failure is read back from
					// ip.LastError.
					Execute(ip);
					// Only a null LastError hands the output to the caller, who then owns it and
					// must dispose it.
					if (ip.LastError == null) {
						return output;
					}
					// The is test also matches subclasses of OperationCanceledException, and all
					// of them leave as a plain OperationCanceledException with the original kept
					// as the inner exception.
					if (ip.LastError is System.OperationCanceledException) {
						throw new System.OperationCanceledException(ip.LastError.Message, ip.LastError);
					} else {
						// Non-cancellation errors are wrapped in an ImageProcessingException that
						// carries ip.Name.
						throw new ImageProcessingException(ip.Name, ip.LastError.Message, ip.LastError);
					}
				} catch (Exception){
					// The output is disposed before the exception leaves, so no partial result
					// survives a failed resample.
					output.Dispose();
					throw;
				} // catch
			} // using
		}
	}
}
