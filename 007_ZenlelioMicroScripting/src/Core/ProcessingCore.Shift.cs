/*
 * Shifts one image along X, Y and a chosen third axis and returns the result as a new document. A
 * Shift processor is given the input, a freshly created output and four settings, and is then run
 * by Execute. A null LastError returns the output. Otherwise the output is disposed and the error
 * is rethrown, and the processor is disposed in every case.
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
		/// Shift
		/// </summary>
		/// <param name="input">&lt;font size=3&gt;&lt;b&gt;Input&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Select the &lt;br/&gt;image(s) to be processed</param>
		/// <param name="shiftX">&lt;font size=3&gt;&lt;b&gt;X shifting&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Offset value for X axis&lt;br /&gt;To enter the value in calibrated units, the image must be calibrated first</param>
		/// <param name="shiftY">&lt;font size=3&gt;&lt;b&gt;Y shifting&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Offset value for Y axis&lt;br /&gt;To enter the value in calibrated units, the image must be calibrated first</param>
		/// <param name="shift3rd">&lt;font size=3&gt;&lt;b&gt;Depth shifting&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Offset value for the the selected dimension&lt;br /&gt;To enter the value in calibrated units, the image must be calibrated first</param>
		/// <param name="dimension3rd">&lt;font size=3&gt;&lt;b&gt;Depth dimension&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Shift direction for depth shifting</param>
		/// <returns>Returns the results of the Shift function as an ImageDocument object.&lt;br /&gt;&lt;br /&gt;&lt;b&gt;Function description&lt;/b&gt;&lt;br /&gt;This function shifts whole images.</returns>
		/// <exception cref="global::System.OperationCanceledException">If the calculation has been cancelled</exception>
		/// <exception cref="global::Zenlelio.Micro.Processing.ImageProcessingException">If an unexpected error occurs</exception>
		public ImageDocument Shift(ImageDocument input, Double shiftX = 0, Double shiftY = 0, Double shift3rd = 0, ThirdProcessingDimension dimension3rd = ThirdProcessingDimension.Z) {
			// Disposed when the block is left.
			using (Shift ip = new Shift()) {
				// The caller's image is set outside the try because this method never disposes it.
				ip.Input = input;
				// Created here and owned until it is returned.
				ImageDocument output = new ImageDocument();
				try {
					ip.Output = output;
					// Offsets are Double and are passed unchanged; Shift(img, shiftX: 5.5) runs
					// with X 5.5, Y 0, depth 0 and Z as the third dimension.
					ip.ShiftX = shiftX;
					ip.ShiftY = shiftY;
					// The depth offset is paired with the axis held in dimension3rd.
					ip.Shift3rd = shift3rd;
					ip.Dimension3rd = dimension3rd;
					// Failure is reported through LastError rather than through a return value.
					Execute(ip);
					// Only here does the output leave the method.
					if (ip.LastError == null) {
						return output;
					}
					if (ip.LastError is System.OperationCanceledException) {
						// Cancellation is rethrown with the original kept as the inner exception.
						throw new System.OperationCanceledException(ip.LastError.Message, ip.LastError);
					} else {
						// Other errors are wrapped and tagged with ip.Name.
						throw new ImageProcessingException(ip.Name, ip.LastError.Message, ip.LastError);
					}
				} catch (Exception){
					// Covers every exception after the output was created, including the two
					// throws above.
					output.Dispose();
					throw;
				} // catch
			} // using
		}
	}
}
