/*
 * Corrects one specimen image against a second reference image and returns the corrected result as
 * a new document. Both inputs belong to the caller and are attached before the output is created;
 * the output, mode, offset and auto flag are set afterwards inside the try. Execute runs the
 * processor. LastError then decides whether the output is returned, or disposed before the error
 * is rethrown.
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
		/// ShadingCorrection
		/// </summary>
		/// <param name="input">&lt;font size=3&gt;&lt;b&gt;Specimen input&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Select the &lt;br/&gt;image(s) to be processed&lt;br /&gt;</param>
		/// <param name="input2">&lt;font size=3&gt;&lt;b&gt;Empty field input&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Select the &lt;br/&gt;image(s) to be processed&lt;br /&gt;</param>
		/// <param name="mode">&lt;font size=3&gt;&lt;b&gt;Mode&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Select the mode for shading correction.&lt;br /&gt;Divide: 'input' pixel values of 'ImageSpecimen' are divided through 'input2' pixel values of 'ImageEmptyField' and multiplied with 'Offset'.&lt;br /&gt;Subtract: 'input2' pixels of 'ImageEmptyField' are subtracted from 'input' pixels of 'ImageSpecimen' and added to 'Offset'.</param>
		/// <param name="offset">&lt;font size=3&gt;&lt;b&gt;Offset value&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Specifies the offset which is added to the pixel values after the calculation</param>
		/// <param name="auto">&lt;font size=3&gt;&lt;b&gt;Automatic offset&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Enables the automatical calculation of the offset from the average floating point value.&lt;br /&gt;The common values will be from 0.5 for dark images to about 100 for images with full dynamic</param>
		/// <returns>Returns the results of the ShadingCorrection function as an ImageDocument object.&lt;br /&gt;&lt;br /&gt;&lt;b&gt;Function description&lt;/b&gt;&lt;br /&gt;This function eliminates shading in one image with subtracting another image showing only shading without image detail (i.e. photos of empty microscope field) from the specimen image.</returns>
		/// <exception cref="global::System.OperationCanceledException">If the calculation has been cancelled</exception>
		/// <exception cref="global::Zenlelio.Micro.Processing.ImageProcessingException">If an unexpected error occurs</exception>
		public ImageDocument ShadingCorrection(ImageDocument input, ImageDocument input2, ShadingCorrectionMode mode = ShadingCorrectionMode.Additive, Double offset = 0, Boolean auto = false) {
			// Disposed on every exit, after the catch has dealt with the output.
			using (ShadingCorrection ip = new ShadingCorrection()) {
				// input maps to Input and input2 to Input2, so swapping the arguments swaps their
				// roles.
				ip.Input = input;
				// Neither input is disposed by this method.
				ip.Input2 = input2;
				// The only document this method creates and owns.
				ImageDocument output = new ImageDocument();
				try {
					ip.Output = output;
					// The defaults are Subtract, offset 0 and auto off, so ShadingCorrection(a, b)
					// runs Subtract with offset 0.
					ip.Mode = mode;
					ip.Offset = offset;
					// offset is set even when auto is true, so both values reach the processor.
					ip.Auto = auto;
					// The outcome is checked through LastError below.
					Execute(ip);
					// On success, ownership of the output passes to the caller.
					if (ip.LastError == null) {
						return output;
					}
					if (ip.LastError is System.OperationCanceledException) {
						// Cancellation leaves as OperationCanceledException carrying the original.
						throw new System.OperationCanceledException(ip.LastError.Message, ip.LastError);
					} else {
						// Other failures are wrapped together with the processor's name.
						throw new ImageProcessingException(ip.Name, ip.LastError.Message, ip.LastError);
					}
				} catch (Exception){
					// Runs for the throws above too, so no partial corrected image leaks.
					output.Dispose();
					throw;
				} // catch
			} // using
		}
	}
}
