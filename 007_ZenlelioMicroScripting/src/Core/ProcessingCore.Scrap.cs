/*
 * Runs scrap removal on one image, controlled by an area range and a flag, and returns the result
 * as a new document. Unlike most wrappers here, all three settings are required arguments with no
 * defaults. The Scrap processor is given the input, a fresh output and the settings, and is run by
 * Execute. Its LastError then decides whether the output is returned, or disposed before the error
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
		/// Scrap
		/// </summary>
		/// <param name="input">&lt;font size=3&gt;&lt;b&gt;Input&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Select the &lt;br/&gt;image(s) to be processed</param>
		/// <param name="minArea">&lt;font size=3&gt;&lt;b&gt;Minimum area&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Specifies the minimum area of a scrap, which shouldn't remove</param>
		/// <param name="maxArea">&lt;font size=3&gt;&lt;b&gt;Maximum area&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Specifies the maximum area of a scrap, which shouldn't remove</param>
		/// <param name="selectInRange">&lt;font size=3&gt;&lt;b&gt;Select in range&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Specifies, if the scraps in areas between 'Minimum area' and 'Maximum area' should remove.</param>
		/// <returns>Returns the results of the Scrap function as an ImageDocument object.&lt;br /&gt;&lt;br /&gt;&lt;b&gt;Function description&lt;/b&gt;&lt;br /&gt;This function removes scraps from the source image and fills them by the surrounding pixels. Scraps are small areas, which are not connected to other ones or the background.</returns>
		/// <exception cref="global::System.OperationCanceledException">If the calculation has been cancelled</exception>
		/// <exception cref="global::Zenlelio.Micro.Processing.ImageProcessingException">If an unexpected error occurs</exception>
		public ImageDocument Scrap(ImageDocument input, Int64 minArea, Int64 maxArea, Boolean selectInRange) {
			// Disposed when the block exits.
			using (Scrap ip = new Scrap()) {
				// The input is never disposed by this method.
				ip.Input = input;
				// Owned by this method until the return below.
				ImageDocument output = new ImageDocument();
				try {
					ip.Output = output;
					// The areas are Int64 and are passed through without checking that minArea is
					// at most maxArea; for example, Scrap(img, 10, 500, true) sets exactly 10, 500
					// and true.
					ip.MinArea = minArea;
					ip.MaxArea = maxArea;
					ip.SelectInRange = selectInRange;
					// LastError, not a return value, carries the outcome.
					Execute(ip);
					if (ip.LastError == null) {
						return output;
					}
					if (ip.LastError is System.OperationCanceledException) {
						// Rethrown as OperationCanceledException wrapping the original.
						throw new System.OperationCanceledException(ip.LastError.Message, ip.LastError);
					} else {
						// Wrapped together with ip.Name for identification.
						throw new ImageProcessingException(ip.Name, ip.LastError.Message, ip.LastError);
					}
				} catch (Exception){
					// Runs on every exception in the try, so a failed scrap removal leaves no
					// output behind.
					output.Dispose();
					throw;
				} // catch
			} // using
		}
	}
}
