/*
 * Runs the separation processor on one image and returns its result as a new document. The
 * processor receives the input, an output created here, the separation mode and a channel count,
 * and is run by Execute. A null LastError returns the output. Cancellation and other errors
 * dispose the output and are rethrown.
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
		/// Separation
		/// </summary>
		/// <param name="input">&lt;font size=3&gt;&lt;b&gt;Input&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Select the &lt;br/&gt;image(s) to be processed</param>
		/// <param name="separationMode">&lt;font size=3&gt;&lt;b&gt;Separation mode&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;&lt;br /&gt;Separation modes:&lt;br /&gt;</param>
		/// <param name="count">&lt;font size=3&gt;&lt;b&gt;Number of channels&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Number of splits in channel C</param>
		/// <returns>Returns the results of the Separation function as an ImageDocument object.&lt;br /&gt;&lt;br /&gt;&lt;b&gt;Function description&lt;/b&gt;&lt;br /&gt;This function produces from every pixel a unique value from channel C, according to the pixels intensity in the channels R and G. The result is a pseudo color image, which can also used in the analysis modules. In this way, for example, two modified sample preparations can be analyzed as one image.</returns>
		/// <exception cref="global::System.OperationCanceledException">If the calculation has been cancelled</exception>
		/// <exception cref="global::Zenlelio.Micro.Processing.ImageProcessingException">If an unexpected error occurs</exception>
		public ImageDocument Separation(ImageDocument input, SeparationModes separationMode = SeparationModes.Morphology, Int32 count = 1) {
			// Disposed on every exit from the block.
			using (Separation ip = new Separation()) {
				// The caller-owned input is set outside the try.
				ip.Input = input;
				// The only resource this method owns.
				ImageDocument output = new ImageDocument();
				try {
					ip.Output = output;
					// Defaults to Morphology.
					ip.SeparationMode = separationMode;
					// count defaults to 1 and is passed through unchecked; Separation(img, count:
					// 4) runs Morphology with a count of 4.
					ip.Count = count;
					// Success or failure is read from LastError afterwards.
					Execute(ip);
					// The caller takes ownership of the output only here.
					if (ip.LastError == null) {
						return output;
					}
					if (ip.LastError is System.OperationCanceledException) {
						// Cancellation keeps its original exception as the inner exception.
						throw new System.OperationCanceledException(ip.LastError.Message, ip.LastError);
					} else {
						// Other failures name the processor via ip.Name.
						throw new ImageProcessingException(ip.Name, ip.LastError.Message, ip.LastError);
					}
				} catch (Exception){
					// Reached by the throws above too, so the output is always disposed on
					// failure.
					output.Dispose();
					throw;
				} // catch
			} // using
		}
	}
}
