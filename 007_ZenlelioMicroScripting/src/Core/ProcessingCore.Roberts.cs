/*
 * Applies Roberts edge detection to one image and returns the result as a new document. A Roberts
 * processor gets the input, a fresh output, the normalization mode and the third dimension, and is
 * run through Execute. A null LastError returns the output. Any error or cancellation disposes the
 * output and is rethrown, and the processor is disposed on every path.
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
		/// Roberts
		/// </summary>
		/// <param name="input">&lt;font size=3&gt;&lt;b&gt;Input&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Select the &lt;br/&gt;image(s) to be processed</param>
		/// <param name="normalization">&lt;font size=3&gt;&lt;b&gt;Normalization&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Automatically normalize the results or set parameter manually.&lt;br /&gt;&lt;i&gt;None&lt;/i&gt;: Under exposed&lt;br /&gt;&lt;i&gt;Automatic&lt;/i&gt;: Normal setting&lt;br /&gt;&lt;i&gt;Manual&lt;/i&gt;: Over exposed</param>
		/// <param name="dimension3rd">&lt;font size=3&gt;&lt;b&gt;Dimension&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;If you have multi-dim images and change this value to a non-standard value, 2D Roberts processing will be performed for each image at the correspondend position on the selected axis</param>
		/// <returns>Returns the results of the Roberts function as an ImageDocument object.&lt;br /&gt;&lt;br /&gt;&lt;b&gt;Function description&lt;/b&gt;&lt;br /&gt;The Roberts function is a special case of the Roberts Cross function, and finds edges in images using discrete gradient calculation.</returns>
		/// <exception cref="global::System.OperationCanceledException">If the calculation has been cancelled</exception>
		/// <exception cref="global::Zenlelio.Micro.Processing.ImageProcessingException">If an unexpected error occurs</exception>
		public ImageDocument Roberts(ImageDocument input, NormalizeMode normalization = NormalizeMode.Clip, ThirdProcessingDimension dimension3rd = ThirdProcessingDimension.Z) {
			// Scoped to this call and disposed last on every exit.
			using (Roberts ip = new Roberts()) {
				// The input stays owned by the caller and is never disposed here.
				ip.Input = input;
				// Allocated before the try, so a failure while constructing it leaves nothing else
				// to clean up.
				ImageDocument output = new ImageDocument();
				try {
					ip.Output = output;
					// Defaults pass through unchanged: Roberts(img) runs with NormalizeMode.Clip
					// and Z as the third dimension.
					ip.Normalization = normalization;
					ip.Dimension3rd = dimension3rd;
					// The outcome of Execute is taken only from LastError below.
					Execute(ip);
					// Success hands the output to the caller, who must dispose it.
					if (ip.LastError == null) {
						return output;
					}
					// Any OperationCanceledException, including derived types, becomes a plain one
					// with the original as the inner exception.
					if (ip.LastError is System.OperationCanceledException) {
						throw new System.OperationCanceledException(ip.LastError.Message, ip.LastError);
					} else {
						// The processor's Name goes into the wrapping exception.
						throw new ImageProcessingException(ip.Name, ip.LastError.Message, ip.LastError);
					}
				} catch (Exception){
					// Also reached by the throws above, so a failed run leaves no undisposed
					// output.
					output.Dispose();
					throw;
				} // catch
			} // using
		}
	}
}
