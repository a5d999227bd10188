/*
 * Runs the single-file export processor on one image and returns nothing. No output document is
 * created, so there is nothing to dispose on failure and no try block; only the processor is
 * disposed, by the using block. After Execute, a null LastError ends the call normally.
 * Cancellation is rethrown as OperationCanceledException and any other error as
 * ImageProcessingException.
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
		/// SingleFileExport
		/// </summary>
		/// <param name="input">&lt;font size=3&gt;&lt;b&gt;Input&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Select the &lt;br/&gt;image(s) to be processed</param>
		/// <exception cref="global::System.OperationCanceledException">If the calculation has been cancelled</exception>
		/// <exception cref="global::Zenlelio.Micro.Processing.ImageProcessingException">If an unexpected error occurs</exception>
		public void SingleFileExport(ImageDocument input) {
			// Disposed on return and on every throw.
			using (SingleFileExport ip = new SingleFileExport()) {
				// Only the input is set; no output property is assigned here.
				ip.Input = input;
				Execute(ip);
				// A null LastError means success, and the method simply returns.
				if (ip.LastError == null) {
					return;
				}
				if (ip.LastError is System.OperationCanceledException) {
					// The original cancellation is kept as the inner exception.
					throw new System.OperationCanceledException(ip.LastError.Message, ip.LastError);
				} else {
					// Other failures are wrapped together with ip.Name.
					throw new ImageProcessingException(ip.Name, ip.LastError.Message, ip.LastError);
				}
			} // using
		}
	}
}
