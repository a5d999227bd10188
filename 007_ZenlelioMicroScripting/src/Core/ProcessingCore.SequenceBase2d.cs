/*
 * Runs a processor with no settings on one image and returns its result as a new document. The
 * processor type is written fully qualified, so which SequenceBase2d is used does not depend on
 * the using directives. The input and a fresh output are attached and Execute runs the processor.
 * LastError then decides whether the output is returned, or disposed before the error is rethrown.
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
		/// SequenceBase2d
		/// </summary>
		/// <param name="input">&lt;font size=3&gt;&lt;b&gt;Input&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Select the &lt;br/&gt;image(s) to be processed</param>
		/// <returns>Returns the results of the SequenceBase2d function as an ImageDocument object.&lt;br /&gt;&lt;br /&gt;&lt;b&gt;Function description&lt;/b&gt;&lt;br /&gt;This function can be used to switch between user programmable skeletonization and parameterised logical operators.</returns>
		/// <exception cref="global::System.OperationCanceledException">If the calculation has been cancelled</exception>
		/// <exception cref="global::Zenlelio.Micro.Processing.ImageProcessingException">If an unexpected error occurs</exception>
		public ImageDocument SequenceBase2d(ImageDocument input) {
			// The full name selects the type in the Analyzing.Processing namespace; the using
			// block disposes it on every path.
			using (global::Zenlelio.Micro.Analyzing.Processing.SequenceBase2d ip = new global::Zenlelio.Micro.Analyzing.Processing.SequenceBase2d()) {
				// The input stays owned by the caller.
				ip.Input = input;
				// Owned here and disposed by the catch unless it is returned.
				ImageDocument output = new ImageDocument();
				try {
					ip.Output = output;
					// Only the input and output are set before running, so any other setting keeps
					// whatever value the new instance holds.
					Execute(ip);
					// The only success path.
					if (ip.LastError == null) {
						return output;
					}
					if (ip.LastError is System.OperationCanceledException) {
						// Cancellation is rethrown as OperationCanceledException with the original
						// inside.
						throw new System.OperationCanceledException(ip.LastError.Message, ip.LastError);
					} else {
						// Other errors are wrapped together with the processor's Name.
						throw new ImageProcessingException(ip.Name, ip.LastError.Message, ip.LastError);
					}
				} catch (Exception){
					// Covers the throws above as well as failures from Execute.
					output.Dispose();
					throw;
				} // catch
			} // using
		}
	}
}
