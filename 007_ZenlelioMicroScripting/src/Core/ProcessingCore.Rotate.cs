/*
 * Rotates one image by the given angles around a given centre and returns a new document holding
 * the result. The Rotate processor receives the input, an output created here, the interpolation
 * mode, size forcing, three angles, a three-part centre and the third dimension, and is run by
 * Execute. Success depends solely on LastError: null returns the output. Otherwise the output is
 * disposed and the error is rethrown as a cancellation or an ImageProcessingException. The
 * processor is disposed however the method ends.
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
		/// Rotate
		/// </summary>
		/// <param name="input">&lt;font size=3&gt;&lt;b&gt;Input&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Select the &lt;br/&gt;image(s) to be processed</param>
		/// <param name="forceSizes">&lt;font size=3&gt;&lt;b&gt;Force new image sizes&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;</param>
		/// <param name="interpolation">&lt;font size=3&gt;&lt;b&gt;Interpolation mode to use for rotation&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Nearest: Select the color of the surrounding pixel nearest to the anchor point.  &lt;br /&gt;Bilinear: Select an average color from the four surrounding pixels. &lt;br /&gt;Sinc: Select an average color of surrounding pixels, calculated with the Sinc-method.</param>
		/// <param name="angleX">&lt;font size=3&gt;&lt;b&gt;Angle X&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;X axis angle</param>
		/// <param name="angleY">&lt;font size=3&gt;&lt;b&gt;Angle Y&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Y axis angle</param>
		/// <param name="angle">&lt;font size=3&gt;&lt;b&gt;Rotation angle&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Value for the selected multi-dim axis&lt;br /&gt;To enter the value in calibrated units, the image must be calibrated first</param>
		/// <param name="centerX">&lt;font size=3&gt;&lt;b&gt;Rotation center X&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;X coordinate of the center of the rotation</param>
		/// <param name="centerY">&lt;font size=3&gt;&lt;b&gt;Rotation center Y&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Y coordinate of the center of the rotation</param>
		/// <param name="center3rd">&lt;font size=3&gt;&lt;b&gt;Depth position of rotation center&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Position for the selected multi-dim axis&lt;br /&gt;To enter the value in calibrated units, the image must be calibrated first</param>
		/// <param name="dimension3rd">&lt;font size=3&gt;&lt;b&gt;Dimension&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Rotation direction (multi-dim axis)</param>
		/// <returns>Returns the results of the Rotate function as an ImageDocument object.&lt;br /&gt;&lt;br /&gt;&lt;b&gt;Function description&lt;/b&gt;&lt;br /&gt;This function rotates images.</returns>
		/// <exception cref="global::System.OperationCanceledException">If the calculation has been cancelled</exception>
		/// <exception cref="global::Zenlelio.Micro.Processing.ImageProcessingException">If an unexpected error occurs</exception>
		public ImageDocument Rotate(ImageDocument input, Boolean forceSizes = true, Interpolation interpolation = Interpolation.Linear, Double angleX = 0, Double angleY = 0, Double angle = 0, Double centerX = 0, Double centerY = 0, Double center3rd = 0, ThirdProcessingDimension dimension3rd = ThirdProcessingDimension.Z) {
			// The using block guarantees the processor is disposed, after the catch has dealt with
			// the output.
			using (Rotate ip = new Rotate()) {
				// The input is caller-owned, so it is set outside the try.
				ip.Input = input;
				// Owned here until returned; any exception after this point disposes it.
				ImageDocument output = new ImageDocument();
				try {
					ip.Output = output;
					// All values pass through unchecked; with every default, Rotate(img) runs with
					// angles 0, 0 and 0, centre (0, 0, 0), bilinear interpolation and forced
					// sizes.
					ip.ForceSizes = forceSizes;
					ip.Interpolation = interpolation;
					ip.AngleX = angleX;
					ip.AngleY = angleY;
					// angleX and angleY are set separately from angle, and all three are always
					// assigned.
					ip.Angle = angle;
					ip.CenterX = centerX;
					ip.CenterY = centerY;
					ip.Center3rd = center3rd;
					ip.Dimension3rd = dimension3rd;
					// The result is read from LastError; an exception thrown by Execute goes
					// directly to the catch.
					Execute(ip);
					// The only path on which the output leaves the method undisposed.
					if (ip.LastError == null) {
						return output;
					}
					// Cancellation, including any derived exception type, is rethrown as
					// OperationCanceledException with the original attached.
					if (ip.LastError is System.OperationCanceledException) {
						throw new System.OperationCanceledException(ip.LastError.Message, ip.LastError);
					} else {
						// ip.Name identifies the operation in the wrapped error.
						throw new ImageProcessingException(ip.Name, ip.LastError.Message, ip.LastError);
					}
				} catch (Exception){
					// Runs for the two throws above as well, so partial rotation results are
					// always released.
					output.Dispose();
					// Rethrows the same exception object.
					throw;
				} // catch
			} // using
		}
	}
}
