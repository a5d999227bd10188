/*
 * Builds one colour image from three separate hue, lightness and saturation images. The three
 * caller-owned inputs and a fresh output document go to a CombineHls processor together with the
 * output pixel type, and Execute then runs the processor. A null LastError afterwards returns the
 * output. Otherwise the output is disposed and the error is rethrown, either as a cancellation or
 * as an ImageProcessingException.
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
		/// CombineHls
		/// </summary>
		/// <param name="inputHue">&lt;font size=3&gt;&lt;b&gt;Hue&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Select the &lt;br/&gt;image(s) to be processed&lt;br /&gt;</param>
		/// <param name="inputLightness">&lt;font size=3&gt;&lt;b&gt;Lightness&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Select the &lt;br/&gt;image(s) to be processed&lt;br /&gt;</param>
		/// <param name="inputSaturation">&lt;font size=3&gt;&lt;b&gt;Saturation&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Select the &lt;br/&gt;image(s) to be processed&lt;br /&gt;</param>
		/// <param name="outputPixelType">&lt;font size=3&gt;&lt;b&gt;Output pixel type&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Output pixel type for HLS combination (only YUV, HLS and HSV are supported)</param>
		/// <returns>Returns the results of the CombineHls function as an ImageDocument object.&lt;br /&gt;&lt;br /&gt;&lt;b&gt;Function description&lt;/b&gt;&lt;br /&gt;This function combines three images to one image using HLS color model.</returns>
		/// <exception cref="global::System.OperationCanceledException">If the calculation has been cancelled</exception>
		/// <exception cref="global::Zenlelio.Micro.Processing.ImageProcessingException">If an unexpected error occurs</exception>
		public ImageDocument CombineHls(ImageDocument inputHue, ImageDocument inputLightness, ImageDocument inputSaturation, PixelType outputPixelType = PixelType.Bgr24) {
			// Disposed on every exit path, after the catch has disposed the output where needed.
			using (CombineHls ip = new CombineHls()) {
				// The inputs are assigned in hue, saturation, lightness order rather than
				// parameter order; each goes to its own named property, so the assignment order
				// does not change which image plays which role.
				ip.InputHue = inputHue;
				ip.InputSaturation = inputSaturation;
				ip.InputLightness = inputLightness;
				// Owned by this method until it is returned.
				ImageDocument output = new ImageDocument();
				try {
					ip.Output = output;
					// Defaults to Rgb; the pixel type is passed through without any check here.
					ip.OutputPixelType = outputPixelType;
					// The outcome is read from LastError, not from a return value.
					Execute(ip);
					if (ip.LastError == null) {
						return output;
					}
					if (ip.LastError is System.OperationCanceledException) {
						// Raised again as OperationCanceledException, with the original as the
						// inner exception.
						throw new System.OperationCanceledException(ip.LastError.Message, ip.LastError);
					} else {
						// Tagged with ip.Name so the failing operation can be identified.
						throw new ImageProcessingException(ip.Name, ip.LastError.Message, ip.LastError);
					}
				} catch (Exception){
					// Also runs for the throws above, so a failed combine never leaks its output.
					output.Dispose();
					throw;
				} // catch
			} // using
		}
	}
}
