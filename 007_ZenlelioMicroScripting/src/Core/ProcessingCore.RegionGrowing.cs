/*
 * Runs the region-growing processor on one image and hands back a newly created result document. A
 * RegionGrowing instance is created in a using block and given the input, a fresh output document
 * and every parameter, then run through Execute, which this class provides elsewhere. Success is
 * judged only by the processor's LastError afterwards: null returns the output, a cancellation
 * becomes OperationCanceledException and anything else becomes ImageProcessingException. Any
 * exception inside the try disposes the output before it propagates, so the caller owns the
 * returned document only on success. The processor itself is disposed whenever the using block is
 * left.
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
		/// RegionGrowing
		/// </summary>
		/// <param name="input">&lt;font size=3&gt;&lt;b&gt;Input&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Select the &lt;br/&gt;image(s) to be processed</param>
		/// <param name="criterion">&lt;font size=3&gt;&lt;b&gt;Criterion&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Select the criterion that should be used for region growing.&lt;br /&gt;&lt;i&gt;Intensity&lt;/i&gt;: Only intensity values (regarded as scalar value) are used. The color tolerance value is ignored.&lt;br /&gt;&lt;i&gt;Vector&lt;/i&gt;: The three color components are used as one vector. The Intensity Tolerance is ignored (works for RGB, BGR and YUV pixel formats).&lt;br /&gt;&lt;i&gt;Color&lt;/i&gt;: The three color components are used as separated scalar values. The intensity tolerance is threshold for the first channel, while the color tolerance is devided in half and used for the second and third channel (for RGB, BGR and YUV pixel formats only).</param>
		/// <param name="connectivity">&lt;font size=3&gt;&lt;b&gt;Connectivity&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Select the kind of connectivity to be used in region growing.&lt;br /&gt;&lt;i&gt;4-Connectivity&lt;/i&gt;&lt;br /&gt;&lt;i&gt;8-Connectivity&lt;/i&gt;</param>
		/// <param name="intensityTolerance">&lt;font size=3&gt;&lt;b&gt;Intensity tolerance&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Select the minimum range of grey values that will be parsed with region growing.&lt;br /&gt;&lt;i&gt;Range: any positive integer&lt;/i&gt;</param>
		/// <param name="colorTolerance">&lt;font size=3&gt;&lt;b&gt;Color tolerance&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Select the color tolerance that will be parsed with region growing (RGB, BGR and YUV pixel formats only).&lt;br /&gt;&lt;i&gt;Range: any positive integer&lt;/i&gt;</param>
		/// <param name="createBinary">&lt;font size=3&gt;&lt;b&gt;Create binary image&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Check this option, if the output image should be a binary image. The background of the output image will be white (value = 255) or 0, depends on the output pixel type and this option, and the grown region will be set to black(if white background is chosen) or white(if black background is chosen).&lt;br /&gt;If this option is unchecked, output image will contain the input image data for grown region.</param>
		/// <param name="seedX">&lt;font size=3&gt;&lt;b&gt;Seed point X position&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;When designing this function, you have picked up a seed point in the image view, the X position will be set according to the point you have specified. If no region will be found now, try to increase the tolerance(s) or choose a seed point in an area with similar values.&lt;br /&gt;Change this value, if you want to run this function from a new seed point. You can use the cursor to pick a new seed point now.</param>
		/// <param name="seedY">&lt;font size=3&gt;&lt;b&gt;Seed point Y position&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;When designing this function, you have picked up a seed point in the image view, the Y position will be set according to the point you have specified. If no region will be found now, try to increase the tolerance(s) or choose a seed point in an area with similar values.&lt;br /&gt;Change this value, if you want to run this function from a new seed point. You can use the cursor to pick a new seed point now.</param>
		/// <returns>Returns the results of the RegionGrowing function as an ImageDocument object.&lt;br /&gt;&lt;br /&gt;&lt;b&gt;Function description&lt;/b&gt;&lt;br /&gt;RegionGrowing function parses all pixles with same intensity or color as the seed point and all same-intensity/color neighbours of these. This will be repeated until no more pixels will be found.</returns>
		/// <exception cref="global::System.OperationCanceledException">If the calculation has been cancelled</exception>
		/// <exception cref="global::Zenlelio.Micro.Processing.ImageProcessingException">If an unexpected error occurs</exception>
		public ImageDocument RegionGrowing(ImageDocument input, GrowCriterion criterion = GrowCriterion.Range, GrowConnectivity connectivity = GrowConnectivity.Connectivity4, Double intensityTolerance = 10, Double colorTolerance = 10, Boolean createBinary = true, Int32 seedX = 0, Int32 seedY = 0) {
			// The processor lives only for this call; the using block disposes it on return and on
			// every throw, after the catch below has already disposed the output.
			using (RegionGrowing ip = new RegionGrowing()) {
				// The input is attached before the output is created and outside the try, because
				// it belongs to the caller and is never disposed here.
				ip.Input = input;
				// This method creates the output document, so it is responsible for disposing it
				// unless it is returned.
				ImageDocument output = new ImageDocument();
				// Everything from attaching the output onwards is guarded, so a failure in any
				// setter, in Execute or in the checks below disposes the output.
				try {
					ip.Output = output;
					// Parameters are copied straight through without range checks; for example
					// RegionGrowing(img, seedX: 40) runs with seed (40, 0), tolerances 10 and 10,
					// four-connectivity, the Intensity criterion and a binary result.
					ip.Criterion = criterion;
					ip.Connectivity = connectivity;
					// Both tolerances are always set, whatever criterion was chosen.
					ip.IntensityTolerance = intensityTolerance;
					ip.ColorTolerance = colorTolerance;
					ip.CreateBinary = createBinary;
					ip.SeedX = seedX;
					ip.SeedY = seedY;
					// The outcome of Execute is read back from ip.LastError below; an exception
					// thrown by Execute itself goes straight to the catch.
					Execute(ip);
					// A null LastError is the only success path, and only here does the output
					// leave the method undisposed.
					if (ip.LastError == null) {
						return output;
					}
					// Cancellation is rethrown as a plain OperationCanceledException carrying the
					// original as its inner exception, so callers can catch cancellation by that
					// type alone.
					if (ip.LastError is System.OperationCanceledException) {
						throw new System.OperationCanceledException(ip.LastError.Message, ip.LastError);
					} else {
						// Every other error is wrapped together with the processor's Name, so the
						// exception identifies which operation failed.
						throw new ImageProcessingException(ip.Name, ip.LastError.Message, ip.LastError);
					}
				} catch (Exception){
					// Disposing here keeps a partial result from leaking, since no caller ever
					// receives a reference to it.
					output.Dispose();
					// The bare throw keeps the original exception and its stack trace.
					throw;
				} // catch
			} // using
		}
	}
}
