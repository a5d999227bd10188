/*
 * Runs the SequenceBase3d processor, which takes no settings, on one image and returns a new
 * result document. Its type is fully qualified, so resolving it does not depend on the using
 * directives above it. After Execute, a null LastError returns the output. Any other outcome
 * disposes the output and rethrows.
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
		/// SequenceBase3d
		/// </summary>
		/// <param name="input">&lt;font size=3&gt;&lt;b&gt;Input&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Select the &lt;br/&gt;image(s) to be processed</param>
		/// <returns>Returns the results of the SequenceBase3d function as an ImageDocument object.&lt;br /&gt;&lt;br /&gt;&lt;b&gt;Function description&lt;/b&gt;&lt;br /&gt;This function can be used to switch between user programmable skeletonization and parameterised logical operators.</returns>
		/// <exception cref="global::System.OperationCanceledException">If the calculation has been cancelled</exception>
		/// <exception cref="global::Zenlelio.Micro.Processing.ImageProcessingException">If an unexpected error occurs</exception>
		public ImageDocument SequenceBase3d(ImageDocument input) {
			// Fully qualified from Analyzing.Processing, and disposed when the block exits.
			using (global::Zenlelio.Micro.Analyzing.Processing.SequenceBase3d ip = new global::Zenlelio.Micro.Analyzing.Processing.SequenceBase3d()) {
				// The caller's image, never disposed here.
				ip.Input = input;
				// Allocated before the try, so a failure in its own construction needs no cleanup.
				ImageDocument output = new ImageDocument();
				try {
					ip.Output = output;
					// No parameters beyond the input and output are set; the outcome comes back
					// through LastError.
					Execute(ip);
					// The caller owns the output from here on.
					if (ip.LastError == null) {
						return output;
					}
					if (ip.LastError is System.OperationCanceledException) {
						// The original cancellation is kept as the inner exception.
						throw new System.OperationCanceledException(ip.LastError.Message, ip.LastError);
					} else {
						// ip.Name identifies the failed operation.
						throw new ImageProcessingException(ip.Name, ip.LastError.Message, ip.LastError);
					}
				} catch (Exception){
					// Disposes the output for any failure in the try, including the two throws
					// above.
					output.Dispose();
					// Rethrows without losing the original stack trace.
					throw;
				} // catch
			} // using
		}
	}
}
