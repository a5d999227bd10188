/*
 * Produces a scatter-plot image from one input and returns it as a new document. The ScatterPlot
 * processor is given the input, a freshly created output, two indices, two output sizes, the
 * output pixel type, a normalization flag and the third-dimension setting, and is then run by
 * Execute. Its LastError decides whether the output is returned, or disposed before the error is
 * rethrown.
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
		/// ScatterPlot
		/// </summary>
		/// <param name="input">&lt;font size=3&gt;&lt;b&gt;Input&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Select the &lt;br/&gt;image(s) to be processed</param>
		/// <param name="indexHorizontal">&lt;font size=3&gt;&lt;b&gt;Index on horizontal axis&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Index on horizontal axis</param>
		/// <param name="indexVertical">&lt;font size=3&gt;&lt;b&gt;Index on vertical axis&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Index on vertical axis</param>
		/// <param name="scaleHorizontal">&lt;font size=3&gt;&lt;b&gt;Horizontal dimension&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;New horizontal image size (-1 = as source)</param>
		/// <param name="scaleVertical">&lt;font size=3&gt;&lt;b&gt;Vertical dimension&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;New vertical image size (-1 = as source)</param>
		/// <param name="outputResolution">&lt;font size=3&gt;&lt;b&gt;Output resolution&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;The output resolution of the output image</param>
		/// <param name="normalization">&lt;font size=3&gt;&lt;b&gt;Normalize image&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Normalize image independently of the resolution</param>
		/// <param name="dimension3rd">&lt;font size=3&gt;&lt;b&gt;Dimension&lt;/b&gt;&lt;/font&gt;&lt;br/&gt;Rotation around dimension</param>
		/// <returns>Returns the results of the ScatterPlot function as an ImageDocument object.&lt;br /&gt;&lt;br /&gt;&lt;b&gt;Function description&lt;/b&gt;&lt;br /&gt;This function shows the coincidence of various features (3-D Scatterplot)</returns>
		/// <exception cref="global::System.OperationCanceledException">If the calculation has been cancelled</exception>
		/// <exception cref="global::Zenlelio.Micro.Processing.ImageProcessingException">If an unexpected error occurs</exception>
		public ImageDocument ScatterPlot(ImageDocument input, Int32 indexHorizontal = 0, Int32 indexVertical = 0, Int32 scaleHorizontal = -1, Int32 scaleVertical = -1, PixelType outputResolution = PixelType.Gray8, Boolean normalization = true, ThirdProcessingDimension dimension3rd = ThirdProcessingDimension.C) {
			// Disposed at the end of the using block on every path.
			using (ScatterPlot ip = new ScatterPlot()) {
				// Belongs to the caller and is never disposed here.
				ip.Input = input;
				// Created here and disposed by the catch unless it is returned.
				ImageDocument output = new ImageDocument();
				try {
					ip.Output = output;
					// Both indices default to 0, so ScatterPlot(img) passes the same index for
					// both axes.
					ip.IndexHorizontal = indexHorizontal;
					ip.IndexVertical = indexVertical;
					// The sizes default to -1 and are passed unchanged; this method does no range
					// check, so any negative or zero value reaches the processor as it is.
					ip.ScaleHorizontal = scaleHorizontal;
					ip.ScaleVertical = scaleVertical;
					// Defaults to Gray8.
					ip.OutputResolution = outputResolution;
					ip.Normalization = normalization;
					// Unlike most wrappers here, the third dimension defaults to C rather than Z.
					ip.Dimension3rd = dimension3rd;
					// The outcome is read back from ip.LastError.
					Execute(ip);
					// On success the caller owns the returned document.
					if (ip.LastError == null) {
						return output;
					}
					// A cancelled run surfaces as OperationCanceledException, with the original as
					// the inner exception.
					if (ip.LastError is System.OperationCanceledException) {
						throw new System.OperationCanceledException(ip.LastError.Message, ip.LastError);
					} else {
						// Other failures are wrapped together with the processor's Name.
						throw new ImageProcessingException(ip.Name, ip.LastError.Message, ip.LastError);
					}
				} catch (Exception){
					// Also triggered by the two throws above, so a failed plot never leaks its
					// output.
					output.Dispose();
					throw;
				} // catch
			} // using
		}
	}
}
