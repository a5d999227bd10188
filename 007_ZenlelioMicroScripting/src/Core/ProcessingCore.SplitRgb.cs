/*
 * Splits one colour image into three separate component images and returns them as an array. Each
 * of the three output documents is created in its own nested try, so only the outputs that exist
 * when something fails are disposed. After Execute, a null LastError returns the array in red,
 * green, blue order. Otherwise every output is disposed and the error is rethrown.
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
		/// SplitRgb
		/// </summary>
		/// <param name="input">&lt;font size=3&gt;&lt;b&gt;Input&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Select the &lt;br/&gt;image(s) to be processed&lt;br /&gt;</param>
		/// <param name="outputPixelType">&lt;font size=3&gt;&lt;b&gt;Output pixel type&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Output pixel type for component splitting (only RGB, BGR, YUV and HSV are supported)</param>
		/// <returns>Returns the results of the SplitRgb function as an ImageDocument list with 3 items.&lt;br /&gt;&lt;br /&gt;&lt;b&gt;Function description&lt;/b&gt;&lt;br /&gt;This function splits an image into three components.</returns>
		/// <exception cref="global::System.OperationCanceledException">If the calculation has been cancelled</exception>
		/// <exception cref="global::Zenlelio.Micro.Processing.ImageProcessingException">If an unexpected error occurs</exception>
		public ImageDocument[] SplitRgb(ImageDocument input, PixelType outputPixelType = PixelType.Gray8) {
			// The processor outlives all three nested try blocks and is disposed last.
			using (SplitRgb ip = new SplitRgb()) {
				ip.Input = input;
				// Blue is created first and is guarded by the outermost try.
				ImageDocument outputBlue = new ImageDocument();
				try {
					ip.OutputBlue = outputBlue;
					// Green is created inside blue's try, so if creating green throws, only blue
					// is disposed.
					ImageDocument outputGreen = new ImageDocument();
					try {
						ip.OutputGreen = outputGreen;
						// Red is created innermost; any failure from here onwards disposes red,
						// green and blue in that order as the exception passes out through each
						// catch.
						ImageDocument outputRed = new ImageDocument();
						try {
							ip.OutputRed = outputRed;
							// Defaults to Gray8; this single setting applies to the whole split.
							ip.OutputPixelType = outputPixelType;
							Execute(ip);
							if (ip.LastError == null) {
								// The array order is red, green, blue, the reverse of creation
								// order; index 0 is always outputRed and result[2] is the blue
								// component.
								return new ImageDocument[]{outputRed, outputGreen, outputBlue};
							}
							if (ip.LastError is System.OperationCanceledException) {
								// Cancellation leaves as OperationCanceledException wrapping the
								// original.
								throw new System.OperationCanceledException(ip.LastError.Message, ip.LastError);
							} else {
								// Other errors are wrapped together with the processor name.
								throw new ImageProcessingException(ip.Name, ip.LastError.Message, ip.LastError);
							}
						} catch (Exception){
							// Each catch disposes only the document its own try created and then
							// rethrows, so the outer catches still run.
							outputRed.Dispose();
							throw;
						} // catch
					} catch (Exception){
						outputGreen.Dispose();
						throw;
					} // catch
				} catch (Exception){
					outputBlue.Dispose();
					throw;
				} // catch
			} // using
		}
	}
}
