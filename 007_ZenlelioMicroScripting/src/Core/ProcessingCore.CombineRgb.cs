/*
 * Builds one colour image from separate red, green and blue images. The three caller-owned images
 * and a newly created output document are attached to a CombineRgb processor along with the
 * requested output pixel type, and Execute runs it. The processor's LastError then decides whether
 * the output is returned, or disposed before the error is rethrown.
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
		/// CombineRgb
		/// </summary>
		/// <param name="inputRed">&lt;font size=3&gt;&lt;b&gt;Red&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Select the &lt;br/&gt;image(s) to be processed&lt;br /&gt;</param>
		/// <param name="inputGreen">&lt;font size=3&gt;&lt;b&gt;Green&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Select the &lt;br/&gt;image(s) to be processed&lt;br /&gt;</param>
		/// <param name="inputBlue">&lt;font size=3&gt;&lt;b&gt;Blue&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Select the &lt;br/&gt;image(s) to be processed&lt;br /&gt;</param>
		/// <param name="outputPixelType">&lt;font size=3&gt;&lt;b&gt;Output pixel type&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Output pixel type for RGB combination (only RGB, BGR, YUV and HSV are supported)</param>
		/// <returns>Returns the results of the CombineRgb function as an ImageDocument object.&lt;br /&gt;&lt;br /&gt;&lt;b&gt;Function description&lt;/b&gt;&lt;br /&gt;This function combines three images to one image using RGB color modell.</returns>
		/// <exception cref="global::System.OperationCanceledException">If the calculation has been cancelled</exception>
		/// <exception cref="global::Zenlelio.Micro.Processing.ImageProcessingException">If an unexpected error occurs</exception>
		public ImageDocument CombineRgb(ImageDocument inputRed, ImageDocument inputGreen, ImageDocument inputBlue, PixelType outputPixelType = PixelType.Bgr24) {
			// Disposed on leaving the block, on success and on failure alike.
			using (CombineRgb ip = new CombineRgb()) {
				// Each input goes to its own property, so only which argument is passed as
				// inputRed, inputGreen or inputBlue decides its channel, not the order of these
				// assignments.
				ip.InputBlue = inputBlue;
				ip.InputGreen = inputGreen;
				ip.InputRed = inputRed;
				// The only document this method owns; the inputs stay with the caller.
				ImageDocument output = new ImageDocument();
				try {
					ip.Output = output;
					// For example, CombineRgb(r, g, b) with no fourth argument requests
					// PixelType.Bgr24.
					ip.OutputPixelType = outputPixelType;
					// Failure is reported back through ip.LastError, which is checked next; an
					// exception from Execute goes straight to the catch.
					Execute(ip);
					// The single success path; the caller takes ownership of the returned
					// document.
					if (ip.LastError == null) {
						return output;
					}
					if (ip.LastError is System.OperationCanceledException) {
						// A cancelled run keeps its original exception as the inner exception of
						// the new one.
						throw new System.OperationCanceledException(ip.LastError.Message, ip.LastError);
					} else {
						// Any other error becomes an ImageProcessingException that names the
						// processor.
						throw new ImageProcessingException(ip.Name, ip.LastError.Message, ip.LastError);
					}
				} catch (Exception){
					// Disposes the output for every exception in the try, including the two just
					// thrown.
					output.Dispose();
					throw;
				} // catch
			} // using
		}
	}
}
