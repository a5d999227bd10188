/*
 * Runs sigma smoothing on one image through either of two overloads that differ only in how the
 * kernel size is given. The first sets one KernelSize. The second sets separate X, Y and depth
 * kernel sizes together with the third dimension. Both attach the input and a fresh output to a
 * new Sigma processor and run Execute. Each returns the output only when LastError is null, and
 * otherwise disposes it and rethrows.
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
		/// Sigma
		/// </summary>
		/// <param name="input">&lt;font size=3&gt;&lt;b&gt;Input&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Select the &lt;br/&gt;image(s) to be processed</param>
		/// <param name="sigmaValue">&lt;font size=3&gt;&lt;b&gt;Sigma value&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Sigma value, which specifies the maximum intensity difference between center pixel and neighbourhood</param>
		/// <param name="kernelSize">&lt;font size=3&gt;&lt;b&gt;Kernel size&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Odd integer value of the edge dimension</param>
		/// <returns>Returns the results of the Sigma function as an ImageDocument object.&lt;br /&gt;&lt;br /&gt;&lt;b&gt;Function description&lt;/b&gt;&lt;br /&gt;This function averages neighbours of points which have a lower intensity difference compared with 'sigma value'.</returns>
		/// <exception cref="global::System.OperationCanceledException">If the calculation has been cancelled</exception>
		/// <exception cref="global::Zenlelio.Micro.Processing.ImageProcessingException">If an unexpected error occurs</exception>
		public ImageDocument Sigma(ImageDocument input, Double sigmaValue = 2.5, Int32 kernelSize = 3) {
			// The processor is disposed on every path out of this overload.
			using (Sigma ip = new Sigma()) {
				// The input remains the caller's.
				ip.Input = input;
				// Owned here until the return.
				ImageDocument output = new ImageDocument();
				try {
					ip.Output = output;
					// The defaults are 2.5 and 3; kernelSize is passed without checking that it is
					// odd, so an even value reaches the processor unchanged.
					ip.SigmaValue = sigmaValue;
					// Only the single KernelSize is set here; KernelSizeX, KernelSizeY,
					// KernelSize3rd and Dimension3rd keep whatever values the new instance holds.
					ip.KernelSize = kernelSize;
					// The outcome comes back through LastError.
					Execute(ip);
					// Success hands the output to the caller.
					if (ip.LastError == null) {
						return output;
					}
					if (ip.LastError is System.OperationCanceledException) {
						// Cancellation is rethrown with the original inside.
						throw new System.OperationCanceledException(ip.LastError.Message, ip.LastError);
					} else {
						// Other errors carry the processor's name.
						throw new ImageProcessingException(ip.Name, ip.LastError.Message, ip.LastError);
					}
				} catch (Exception){
					// Covers the throws above as well as failures from Execute.
					output.Dispose();
					throw;
				} // catch
			} // using
		}

		/// <summary>
		/// Sigma
		/// </summary>
		/// <param name="input">&lt;font size=3&gt;&lt;b&gt;Input&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Select the &lt;br/&gt;image(s) to be processed</param>
		/// <param name="sigmaValue">&lt;font size=3&gt;&lt;b&gt;Sigma value&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Sigma value, which specifies the maximum intensity difference between center pixel and neighbourhood</param>
		/// <param name="kernelSizeX">&lt;font size=3&gt;&lt;b&gt;X kernel size&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Odd integer value of the edge dimension for X</param>
		/// <param name="kernelSizeY">&lt;font size=3&gt;&lt;b&gt;Y kernel size&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Odd integer value of the edge dimension for Y</param>
		/// <param name="kernelSize3rd">&lt;font size=3&gt;&lt;b&gt;Depth kernel size&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Odd integer value of the edge dimension for the multi-dim axis</param>
		/// <param name="dimension3rd">&lt;font size=3&gt;&lt;b&gt;Dimension&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Select the multi-dim axis to process</param>
		/// <returns>Returns the results of the Sigma function as an ImageDocument object.&lt;br /&gt;&lt;br /&gt;&lt;b&gt;Function description&lt;/b&gt;&lt;br /&gt;This function averages neighbours of points which have a lower intensity difference compared with 'sigma value'.</returns>
		/// <exception cref="global::System.OperationCanceledException">If the calculation has been cancelled</exception>
		/// <exception cref="global::Zenlelio.Micro.Processing.ImageProcessingException">If an unexpected error occurs</exception>
		public ImageDocument Sigma(ImageDocument input, Double sigmaValue = 2.5, Int32 kernelSizeX = 3, Int32 kernelSizeY = 3, Int32 kernelSize3rd = 3, ThirdProcessingDimension dimension3rd = ThirdProcessingDimension.Z) {
			// Naming kernelSizeX, kernelSizeY, kernelSize3rd or dimension3rd in a call selects
			// this overload, since the other one has no such parameters.
			using (Sigma ip = new Sigma()) {
				ip.Input = input;
				ImageDocument output = new ImageDocument();
				try {
					ip.Output = output;
					ip.SigmaValue = sigmaValue;
					// Each axis gets its own size; Sigma(img, kernelSizeX: 5) runs with sizes 5, 3
					// and 3 along Z and a sigma of 2.5.
					ip.KernelSizeX = kernelSizeX;
					ip.KernelSizeY = kernelSizeY;
					// The depth size applies along the axis set next in Dimension3rd.
					ip.KernelSize3rd = kernelSize3rd;
					// The single KernelSize property is not set in this overload.
					ip.Dimension3rd = dimension3rd;
					// As in the other overload, the result is read from LastError.
					Execute(ip);
					if (ip.LastError == null) {
						// Returned only on success.
						return output;
					}
					if (ip.LastError is System.OperationCanceledException) {
						// Cancellation stays distinguishable as OperationCanceledException.
						throw new System.OperationCanceledException(ip.LastError.Message, ip.LastError);
					} else {
						// Wrapped together with ip.Name.
						throw new ImageProcessingException(ip.Name, ip.LastError.Message, ip.LastError);
					}
				} catch (Exception){
					// Disposes the output on any failure after it was created.
					output.Dispose();
					throw;
				} // catch
			} // using
		}
	}
}
