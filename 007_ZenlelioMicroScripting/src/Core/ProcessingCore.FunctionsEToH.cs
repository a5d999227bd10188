/*
 * Wraps image-processing operations so a script can run each one with a single call. Each method
 * builds an operation object, attaches the caller's input image and a new output ImageDocument,
 * copies the script arguments onto the operation's properties, and runs it through this class's
 * Execute method. Failure is read from the operation's LastError after Execute returns: a
 * cancellation is rethrown as OperationCanceledException, and any other error is wrapped in
 * ImageProcessingException together with the operation's Name. If an exception leaves the try
 * block, the new output is disposed, so the caller only receives an image from a run that ended
 * with LastError null, and then owns it. The using block always disposes the operation object, and
 * no method here disposes the input images.
 */
using System;
using System.Runtime.InteropServices;
using CyriTix;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Processing.Primitives;

namespace Zenlelio.Micro.Scripting.Core
{
	public partial class ProcessingCore
	{
		/// <summary>
		/// <para>Enhances the contour of structures of the input image by the factor strength using the unsharp masking algorithm. Executing this function on the input image 'in1' assigns its result to the new document and returns a reference to it.</para>
		/// </summary>
		/// <param name="input">The name of the input image to be used.</param>
		/// <param name="normalization">Chooses the method for normalizing pixel intensities.</param>
		/// <param name="strength">Defines the factor of enhancement.</param>
		/// <param name="dimension3rd">Chooses the third dimension to be processed.</param>
		/// <returns>The result image of the execution. An ImageDocument object.</returns>
		public CyriTix.ImageDocument EnhanceContour(CyriTix.ImageDocument input, Zenlelio.Micro.Processing.NormalizeMode normalization = Zenlelio.Micro.Processing.NormalizeMode.Clip, int strength = 3, Zenlelio.Micro.Processing.ThirdProcessingDimension dimension3rd = Zenlelio.Micro.Processing.ThirdProcessingDimension.Z)
		{
			// The using block disposes the operation on every exit path. This includes the normal
			// path, where the return statement below has already taken the output, so the
			// operation never outlives the call but the returned image does.
			using (Zenlelio.Micro.Processing.EnhanceContour function = new Zenlelio.Micro.Processing.EnhanceContour())
			{
				//Set the input parameters:
				function.Input = input;

				//Create and set the output:
				CyriTix.ImageDocument output = new CyriTix.ImageDocument();
				// The input is attached before the output exists, so an Input setter that throws
				// leaves nothing to clean up. From here on, every step that can fail sits inside
				// the try, so the new image is disposed instead of leaked.
				try
				{
					// Attaching the output happens inside the try, so if this setter throws, the
					// catch still disposes the image that was just created.
					function.Output = output;

					//Set other parameters:
					function.Normalization = normalization;
					// Strength is passed on without any check. A call EnhanceContour(img) runs
					// with Strength 3, normalization Off and third dimension Z. If the operation
					// records a rejected value in LastError, it surfaces below as
					// ImageProcessingException; a setter that throws goes straight to the catch.
					function.Strength = strength;
					// Z is the default for every dimension3rd parameter in this class, so scripts
					// get the same third dimension unless they name another.
					function.Dimension3rd = dimension3rd;

					//Execute:
					Execute(function);
					// Success is decided only by LastError after Execute returns. An exception
					// thrown by Execute itself skips this check and goes directly to the catch,
					// which disposes the output and rethrows the exception unchanged.
					if (function.LastError != null)
					{
                        // The is test also matches subclasses, so a TaskCanceledException, for
                        // example, is rethrown as a plain OperationCanceledException with the
                        // original kept as InnerException. Callers can catch
                        // OperationCanceledException to tell a cancelled run from a failed one.
                        if (function.LastError is OperationCanceledException)
                            throw new OperationCanceledException(function.LastError.Message, function.LastError);
					    // Every other error is wrapped with the operation's Name so the message
					    // identifies which operation failed, and the original error stays
					    // reachable as InnerException.
					    throw new Zenlelio.Micro.Processing.ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
					}
				}
				catch (Exception)
				{
					// The two exceptions thrown just above also land here, so the output is
					// disposed before any error leaves the method. A caller never receives a
					// partly written result image.
					output.Dispose();
					// A bare throw keeps the original stack trace, whether the exception came from
					// Execute, a property setter, or one of the two throws above.
					throw;
				}

				//Return the output image as 'CyriTix.ImageDocument' object
				return output;
			}
		}

		/// <summary>
        /// <para>Erodes the image with a structure element. Executing this function on the input image 'in1' assigns its result to the new document and returns a reference to it.</para>
        /// </summary>
		/// <param name="input">The name of the input image to be used.</param>
		/// <param name="structureElement">Chooses the structure element for the binary and morphologic operations.</param>
		/// <param name="count">Chooses the number of repetitions for the morphologic operation and the Noise Filter. The number of iterations corresponds to the number of repetitions for a morphologic operation.</param>
		/// <param name="binary">Chooses whether the image has to be binarized prior to processing</param>
		/// <returns>The result image of the execution. An ImageDocument object.</returns>
		public CyriTix.ImageDocument Erode(CyriTix.ImageDocument input, Zenlelio.Micro.Processing.Primitives.StructureElement structureElement = Zenlelio.Micro.Processing.Primitives.StructureElement.Square, int count = 1, bool binary = false)
		{
			// Follows the same attach, configure, execute and check sequence as EnhanceContour;
			// the settings here are a structure element, a repetition count and a binarize flag.
			using (Zenlelio.Micro.Processing.Erode function = new Zenlelio.Micro.Processing.Erode())
			{
				//Set the input parameters:
				function.Input = input;

				//Create and set the output:
				CyriTix.ImageDocument output = new CyriTix.ImageDocument();
				try
				{
					function.Output = output;

					//Set other parameters:
					function.StructureElement = structureElement;
					// Count has no lower-bound check. Erode(img) runs once with the Square
					// element and no binarization.
					function.Count = count;
					// This only sets the Binary property; no conversion of the input image happens
					// in this method.
					function.Binary = binary;

					//Execute:
					Execute(function);
					// Any failure the operation records during Execute is noticed only here;
					// nothing earlier in the method inspects LastError.
					if (function.LastError != null)
					{
                        if (function.LastError is OperationCanceledException)
                            throw new OperationCanceledException(function.LastError.Message, function.LastError);
					    throw new Zenlelio.Micro.Processing.ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
					}
				}
				catch (Exception)
				{
					// Disposing here also covers a StructureElement, Count or Binary setter that
					// throws, because those setters run inside the try.
					output.Dispose();
					throw;
				}

				//Return the output image as 'CyriTix.ImageDocument' object
				return output;
			}
		}

		/// <summary>
		/// <para>Modifies a normal array in a given range. Executing this function on the input image 'in1' assigns its result to the new document and returns a reference to it.</para>
		/// </summary>
		/// <param name="input">The name of the input image to be used.</param>
		/// <param name="width">The width of the region to be modified.</param>
		/// <param name="height">The height of the region to be modified.</param>
		/// <param name="startX">The x-coordinate of the upper left corner of the region to be modified.</param>
		/// <param name="startY">The y-coordinate of the upper left corner of the region to be modified.</param>
		/// <param name="errorLocation">Changes the output of the function.</param>
		/// <param name="is3D">Sets 3D parameter to true for 3D calculation.</param>
		/// <param name="dummyProperty">Does not do anything.</param>
		/// <returns>The result image of the execution. An ImageDocument object.</returns>
		public CyriTix.ImageDocument ErrorTester(CyriTix.ImageDocument input, int width, int height, int startX, int startY, Zenlelio.Micro.Processing.ErrorLocation errorLocation = Zenlelio.Micro.Processing.ErrorLocation.None, bool is3D = false, bool dummyProperty = false)
		{
			// Passes a rectangular region (startX, startY, width, height) and an errorLocation
			// choice to the ErrorTester operation. The four region values are required parameters
			// with no defaults.
			using (Zenlelio.Micro.Processing.ErrorTester function = new Zenlelio.Micro.Processing.ErrorTester())
			{
				//Set the input parameters:
				function.Input = input;

				//Create and set the output:
				CyriTix.ImageDocument output = new CyriTix.ImageDocument();
				try
				{
					function.Output = output;

					//Set other parameters:
					function.Width = width;
					// The region values are not checked against the input's size or against each
					// other here. For example, width 100 with startX 500 on a 512-pixel-wide image
					// is passed on unchanged, and any objection comes back through LastError or a
					// setter that throws.
					function.Height = height;
					function.StartX = startX;
					function.StartY = startY;
					// The default is the enum member written @internal; the @ prefix only lets the
					// C# keyword internal serve as a member name.
					function.ErrorLocation = errorLocation;
					// Is3D and DummyProperty are copied exactly as given; this method adds no
					// behaviour of its own for either flag.
					function.Is3D = is3D;
					function.DummyProperty = dummyProperty;

					//Execute:
					Execute(function);
					// Whatever the operation records in LastError, for any errorLocation, is
					// converted by the same cancel-or-wrap rule used by every other method here.
					if (function.LastError != null)
					{
                        if (function.LastError is OperationCanceledException)
                            throw new OperationCanceledException(function.LastError.Message, function.LastError);
					    throw new Zenlelio.Micro.Processing.ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
					}
				}
				catch (Exception)
				{
					// The output is released here even when the error was produced on purpose
					// through errorLocation, so no image escapes from a failed run.
					output.Dispose();
					throw;
				}

				//Return the output image as 'CyriTix.ImageDocument' object
				return output;
			}
		}

		/// <summary>
		/// <para>Calculates the exoskeleton of a binary image. Executing this function on the input image 'in1' assigns its result to the new document and returns a reference to it.</para>
		/// </summary>
		/// <param name="input">The name of the input image to be used.</param>
		/// <param name="converge">Chooses the direction of the operation.</param>
		/// <param name="compatAV4">Sets whether the code is related to AxioVision 4. In this case, the line width is maintained, but the result can be composed of different sub-graphs.</param>
		/// <param name="count">Chooses the number of repetitions for the morphologic operation and the Noise Filter. The number of iterations corresponds to the number of repetitions for a morphologic operation.</param>
		/// <returns>The result image of the execution. An ImageDocument object.</returns>
		public CyriTix.ImageDocument Exoskeleton(CyriTix.ImageDocument input, bool converge, bool compatAV4, int count = 1)
		{
			// Converge and compatAV4 have no defaults, so every script call must supply both; only
			// count may be left out, and it then defaults to 1.
			using (Zenlelio.Micro.Processing.Exoskeleton function = new Zenlelio.Micro.Processing.Exoskeleton())
			{
				//Set the input parameters:
				function.Input = input;

				//Create and set the output:
				CyriTix.ImageDocument output = new CyriTix.ImageDocument();
				try
				{
					function.Output = output;

					//Set other parameters:
					function.Converge = converge;
					// compatAV4 is forwarded as CompatAV4 without any further handling in this
					// method.
					function.CompatAV4 = compatAV4;
					function.Count = count;

					//Execute:
					Execute(function);
					if (function.LastError != null)
					{
                        if (function.LastError is OperationCanceledException)
                            throw new OperationCanceledException(function.LastError.Message, function.LastError);
					    // Name here is the Exoskeleton operation's own Name property, so the
					    // wrapped exception identifies the operation without this method supplying
					    // any text.
					    throw new Zenlelio.Micro.Processing.ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
					}
				}
				catch (Exception)
				{
					output.Dispose();
					throw;
				}

				//Return the output image as 'CyriTix.ImageDocument' object
				return output;
			}
		}

		/// <summary>
		/// <para>Calculates the exponential of the image. Executing this function on the input image 'in1' assigns its result to the new document and returns a reference to it.</para>
		/// </summary>
		/// <param name="input">The name of the input image to be used.</param>
		/// <returns>The result image of the execution. An ImageDocument object.</returns>
		public CyriTix.ImageDocument Exponential(CyriTix.ImageDocument input)
		{
			// Takes no settings beyond the input, so the operation runs with the values a new
			// Exponential object starts with; only input, output and the error check are involved.
			using (Zenlelio.Micro.Processing.Exponential function = new Zenlelio.Micro.Processing.Exponential())
			{
				//Set the input parameters:
				function.Input = input;

				//Create and set the output:
				CyriTix.ImageDocument output = new CyriTix.ImageDocument();
				try
				{
					function.Output = output;

					//Execute:
					Execute(function);
					// Because no parameter setters run, the only places that can fail inside the
					// try are the Output setter, Execute, and this check.
					if (function.LastError != null)
					{
                        if (function.LastError is OperationCanceledException)
                            throw new OperationCanceledException(function.LastError.Message, function.LastError);
					    throw new Zenlelio.Micro.Processing.ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
					}
				}
				catch (Exception)
				{
					output.Dispose();
					throw;
				}

				//Return the output image as 'CyriTix.ImageDocument' object
				return output;
			}
		}

		/// <summary>
		/// <para>Calculates the magnitude (absolute value) of the complex Discrete Fourier Transform (DFT). Executing this function on the input image 'in1' assigns its result to the new document and returns a reference to it.</para>
		/// </summary>
		/// <param name="input">The name of the input image to be used.</param>
		/// <param name="window">Chooses the FFT windowing mode.</param>
		/// <param name="dimension3rd">Chooses the third dimension to be processed.</param>
		/// <returns>The result image of the execution. An ImageDocument object.</returns>
		public CyriTix.ImageDocument FFT(CyriTix.ImageDocument input, Zenlelio.Micro.Processing.DftWindowMode window = Zenlelio.Micro.Processing.DftWindowMode.Rectangular, Zenlelio.Micro.Processing.ThirdProcessingDimension dimension3rd = Zenlelio.Micro.Processing.ThirdProcessingDimension.Z)
		{
			// Window and dimension3rd are the only settings. FFT(img) runs with the window mode
			// off and Z as the third dimension.
			using (Zenlelio.Micro.Processing.FFT function = new Zenlelio.Micro.Processing.FFT())
			{
				//Set the input parameters:
				function.Input = input;

				//Create and set the output:
				CyriTix.ImageDocument output = new CyriTix.ImageDocument();
				try
				{
					function.Output = output;

					//Set other parameters:
					function.Window = window;
					function.Dimension3rd = dimension3rd;

					//Execute:
					Execute(function);
					// A cancelled transform is reported as OperationCanceledException and any
					// other failure as ImageProcessingException; in both cases the output was
					// disposed first.
					if (function.LastError != null)
					{
                        if (function.LastError is OperationCanceledException)
                            throw new OperationCanceledException(function.LastError.Message, function.LastError);
					    throw new Zenlelio.Micro.Processing.ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
					}
				}
				catch (Exception)
				{
					output.Dispose();
					throw;
				}

				//Return the output image as 'CyriTix.ImageDocument' object
				return output;
			}
		}

		/// <summary>
		/// <para>Performs the forward 2D Fourier transform. The input can either be a real value or a complex value (which results from a DFT). Forward transform is the normal (real value) to complex transformation. Executing this function on the input image 'in1' assigns its result to the new document and returns a reference to it.</para>
		/// </summary>
		/// <param name="input">The name of the input image to be used.</param>
		/// <param name="dimension">Chooses whether the forward transform is a complete or partial operation.</param>
		/// <param name="blockShift">Chooses whether a block-shift operation is performed before the Fourier transform.</param>
		/// <param name="transformTiles">Chooses whether the sub-tiles have to be transformed.</param>
		/// <param name="window">Chooses the FFT windowing mode.</param>
		/// <param name="dimension3rd">Chooses the third dimension to be processed.</param>
		/// <returns>The result image of the execution. An ImageDocument object.</returns>
		public CyriTix.ImageDocument FFTForward(CyriTix.ImageDocument input, Zenlelio.Micro.Processing.ProcessingDimensions dimension = Zenlelio.Micro.Processing.ProcessingDimensions.XY, bool blockShift = false, bool transformTiles = false, Zenlelio.Micro.Processing.DftWindowMode window = Zenlelio.Micro.Processing.DftWindowMode.Rectangular, Zenlelio.Micro.Processing.ThirdProcessingDimension dimension3rd = Zenlelio.Micro.Processing.ThirdProcessingDimension.Z)
		{
			// All five settings are optional, so FFTForward(img) runs with dimension XY, no block
			// shift, no tile transform, the window mode off, and Z as the third dimension.
			using (Zenlelio.Micro.Processing.FFTForward function = new Zenlelio.Micro.Processing.FFTForward())
			{
				//Set the input parameters:
				function.Input = input;

				//Create and set the output:
				CyriTix.ImageDocument output = new CyriTix.ImageDocument();
				try
				{
					function.Output = output;

					//Set other parameters:
					function.Dimension = dimension;
					// BlockShift and TransformTiles are independent flags copied straight across;
					// this method does not combine them or make one depend on the other.
					function.BlockShift = blockShift;
					function.TransformTiles = transformTiles;
					function.Window = window;
					// Dimension3rd is set last, but every property is assigned before Execute, so
					// the order of these setters does not affect what the operation sees.
					function.Dimension3rd = dimension3rd;

					//Execute:
					Execute(function);
					if (function.LastError != null)
					{
                        if (function.LastError is OperationCanceledException)
                            throw new OperationCanceledException(function.LastError.Message, function.LastError);
					    throw new Zenlelio.Micro.Processing.ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
					}
				}
				catch (Exception)
				{
					output.Dispose();
					throw;
				}

				//Return the output image as 'CyriTix.ImageDocument' object
				return output;
			}
		}

		/// <summary>
		/// <para>Performs the inverse 2D Fourier transform. Inverse transform is the complex to (real value) transformation. Executing this function on the input image 'in1' assigns its result to the new document and returns a reference to it.</para>
		/// </summary>
		/// <param name="input">The name of the input image to be used.</param>
		/// <param name="normalization">Chooses the normalization of the forward and the inverse Fourier transform.</param>
		/// <param name="window">Chooses the FFT windowing mode.</param>
		/// <param name="dimension3rd">Chooses the third dimension to be processed.</param>
		/// <returns>The result image of the execution. An ImageDocument object.</returns>
		public CyriTix.ImageDocument FFTInverse(CyriTix.ImageDocument input, Zenlelio.Micro.Processing.Primitives.FTNormalization normalization = Zenlelio.Micro.Processing.Primitives.FTNormalization.Exact, Zenlelio.Micro.Processing.DftWindowMode window = Zenlelio.Micro.Processing.DftWindowMode.Rectangular, Zenlelio.Micro.Processing.ThirdProcessingDimension dimension3rd = Zenlelio.Micro.Processing.ThirdProcessingDimension.Z)
		{
			// The default normalization is the FTNormalization member Exact. The filter
			// methods' normalization parameters are of the different NormalizeMode type, so the
			// two cannot be interchanged.
			using (Zenlelio.Micro.Processing.FFTInverse function = new Zenlelio.Micro.Processing.FFTInverse())
			{
				//Set the input parameters:
				function.Input = input;

				//Create and set the output:
				CyriTix.ImageDocument output = new CyriTix.ImageDocument();
				try
				{
					function.Output = output;

					//Set other parameters:
					function.Normalization = normalization;
					// Window and Dimension3rd use the same types and defaults as in FFT and
					// FFTForward, so a script can pass the same values to a forward call and an
					// inverse call.
					function.Window = window;
					function.Dimension3rd = dimension3rd;

					//Execute:
					Execute(function);
					if (function.LastError != null)
					{
                        if (function.LastError is OperationCanceledException)
                            throw new OperationCanceledException(function.LastError.Message, function.LastError);
					    throw new Zenlelio.Micro.Processing.ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
					}
				}
				catch (Exception)
				{
					output.Dispose();
					throw;
				}

				//Return the output image as 'CyriTix.ImageDocument' object
				return output;
			}
		}

		/// <summary>
		/// <para>Fills holes within a binary image. Executing this function on the input image 'in1' assigns its result to the new document and returns a reference to it.</para>
		/// </summary>
		/// <param name="input">The name of the input image to be used.</param>
		/// <returns>The result image of the execution. An ImageDocument object.</returns>
		public CyriTix.ImageDocument FillHoles(CyriTix.ImageDocument input)
		{
			// Like Exponential, this sets nothing but input and output. The input's pixel type is
			// not checked here; any objection from the operation arrives through LastError or an
			// exception.
			using (Zenlelio.Micro.Processing.FillHoles function = new Zenlelio.Micro.Processing.FillHoles())
			{
				//Set the input parameters:
				function.Input = input;

				//Create and set the output:
				CyriTix.ImageDocument output = new CyriTix.ImageDocument();
				try
				{
					function.Output = output;

					//Execute:
					Execute(function);
					// This check is the only place where a failure that the operation recorded
					// rather than threw turns into an exception for the script.
					if (function.LastError != null)
					{
                        if (function.LastError is OperationCanceledException)
                            throw new OperationCanceledException(function.LastError.Message, function.LastError);
					    throw new Zenlelio.Micro.Processing.ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
					}
				}
				catch (Exception)
				{
					output.Dispose();
					throw;
				}

				//Return the output image as 'CyriTix.ImageDocument' object
				return output;
			}
		}

		/// <summary>
		/// <para>Smoothes the image. Executing this function on the input image 'in1' assigns its result to the new document and returns a reference to it.</para>
		/// </summary>
		/// <param name="input">The name of the input image to be used.</param>
		/// <param name="sigmaX">Sets the Sigma in x-direction.</param>
		/// <param name="sigmaY">Sets the Sigma in y-direction.</param>
		/// <param name="sigma3rd">Sets the Sigma in the third dimension.</param>
		/// <param name="dimension3rd">Chooses the third dimension to be processed.</param>
		/// <returns>The result image of the execution. An ImageDocument object.</returns>
		public CyriTix.ImageDocument Gauss(CyriTix.ImageDocument input, double sigmaX = 1.3, double sigmaY = 1.3, double sigma3rd = 1.3, Zenlelio.Micro.Processing.ThirdProcessingDimension dimension3rd = Zenlelio.Micro.Processing.ThirdProcessingDimension.Z)
		{
			// This overload takes a separate sigma for each axis plus the third dimension.
			// Gauss(img, 2.0) does not resolve here: the single-sigma overload matches all of its
			// parameters without needing defaults, so C# prefers it. To reach this overload with
			// one value, use a named argument such as sigmaX: 2.0; two or more positional sigmas
			// always resolve here.
			using (Zenlelio.Micro.Processing.Gauss function = new Zenlelio.Micro.Processing.Gauss())
			{
				//Set the input parameters:
				function.Input = input;

				//Create and set the output:
				CyriTix.ImageDocument output = new CyriTix.ImageDocument();
				try
				{
					function.Output = output;

					//Set other parameters:
					function.SigmaX = sigmaX;
					// Each sigma is copied independently. With the defaults all three are 1.3, and
					// Gauss(img, 2.0, 1.0) gives SigmaX 2.0, SigmaY 1.0 and Sigma3rd 1.3.
					function.SigmaY = sigmaY;
					function.Sigma3rd = sigma3rd;
					// Sigma3rd applies along the axis that dimension3rd selects, which is Z by
					// default.
					function.Dimension3rd = dimension3rd;

					//Execute:
					Execute(function);
					if (function.LastError != null)
					{
                        if (function.LastError is OperationCanceledException)
                            throw new OperationCanceledException(function.LastError.Message, function.LastError);
					    throw new Zenlelio.Micro.Processing.ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
					}
				}
				catch (Exception)
				{
					output.Dispose();
					throw;
				}

				//Return the output image as 'CyriTix.ImageDocument' object
				return output;
			}
		}

		/// <summary>
		/// <para>Smoothes the image. Executing this function on the input image 'in1' assigns its result to the new document and returns a reference to it.</para>
		/// </summary>
		/// <param name="input">The name of the input image to be used.</param>
		/// <param name="sigma">Sets the Sigma (sample image width).</param>
		/// <returns>The result image of the execution. An ImageDocument object.</returns>
		public CyriTix.ImageDocument Gauss(CyriTix.ImageDocument input, double sigma = 1.3)
		{
			// This overload sets only the single Sigma property. It never touches SigmaX, SigmaY,
			// Sigma3rd or Dimension3rd, so those keep whatever values a new Gauss object starts
			// with.
			using (Zenlelio.Micro.Processing.Gauss function = new Zenlelio.Micro.Processing.Gauss())
			{
				//Set the input parameters:
				function.Input = input;

				//Create and set the output:
				CyriTix.ImageDocument output = new CyriTix.ImageDocument();
				try
				{
					function.Output = output;

					//Set other parameters:
					function.Sigma = sigma;

					//Execute:
					Execute(function);
					// The error conversion is identical to the per-axis overload, so scripts
					// handle failures the same way whichever Gauss call they make.
					if (function.LastError != null)
					{
                        if (function.LastError is OperationCanceledException)
                            throw new OperationCanceledException(function.LastError.Message, function.LastError);
					    throw new Zenlelio.Micro.Processing.ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
					}
				}
				catch (Exception)
				{
					output.Dispose();
					throw;
				}

				//Return the output image as 'CyriTix.ImageDocument' object
				return output;
			}
		}

		/// <summary>
		/// <para>The difference between the image and its morphologically eroded version. Executing this function on the input image 'in1' assigns its result to the new document and returns a reference to it.</para>
		/// </summary>
		/// <param name="input">The name of the input image to be used.</param>
		/// <param name="structureElement">Chooses the structure element for the binary and morphologic operations.</param>
		/// <param name="count">Chooses the number of repetitions for the morphologic operation and the Noise Filter. The number of iterations corresponds to the number of repetitions for a morphologic operation.</param>
		/// <returns>The result image of the execution. An ImageDocument object.</returns>
		public CyriTix.ImageDocument Gradient(CyriTix.ImageDocument input, Zenlelio.Micro.Processing.Primitives.StructureElement structureElement = Zenlelio.Micro.Processing.Primitives.StructureElement.Square, int count = 1)
		{
			// Shares Erode's structure element and count parameters with the same defaults
			// (Square and 1), but has no binary flag.
			using (Zenlelio.Micro.Processing.Gradient function = new Zenlelio.Micro.Processing.Gradient())
			{
				//Set the input parameters:
				function.Input = input;

				//Create and set the output:
				CyriTix.ImageDocument output = new CyriTix.ImageDocument();
				try
				{
					function.Output = output;

					//Set other parameters:
					function.StructureElement = structureElement;
					// Count is copied without a check for zero or negative values, as in Erode.
					function.Count = count;

					//Execute:
					Execute(function);
					if (function.LastError != null)
					{
                        if (function.LastError is OperationCanceledException)
                            throw new OperationCanceledException(function.LastError.Message, function.LastError);
					    throw new Zenlelio.Micro.Processing.ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
					}
				}
				catch (Exception)
				{
					output.Dispose();
					throw;
				}

				//Return the output image as 'CyriTix.ImageDocument' object
				return output;
			}
		}

		/// <summary>
		/// <para>Calculates for every pixel the more significant absolut difference between it and its 8 neighbours. Executing this function on the input image 'in1' assigns its result to the new document and returns a reference to it.</para>
		/// </summary>
		/// <param name="input">The name of the input image to be used.</param>
		/// <param name="normalization">Chooses the method for normalizing pixel intensities.</param>
		/// <param name="dimension3rd">Chooses the third dimension to be processed.</param>
		/// <returns>The result image of the execution. An ImageDocument object.</returns>
		public CyriTix.ImageDocument GradientMax(CyriTix.ImageDocument input, Zenlelio.Micro.Processing.NormalizeMode normalization = Zenlelio.Micro.Processing.NormalizeMode.Clip, Zenlelio.Micro.Processing.ThirdProcessingDimension dimension3rd = Zenlelio.Micro.Processing.ThirdProcessingDimension.Z)
		{
			// Only normalization and the third dimension can be configured. Unlike Highpass, the
			// normalization default here is Off.
			using (Zenlelio.Micro.Processing.GradientMax function = new Zenlelio.Micro.Processing.GradientMax())
			{
				//Set the input parameters:
				function.Input = input;

				//Create and set the output:
				CyriTix.ImageDocument output = new CyriTix.ImageDocument();
				try
				{
					function.Output = output;

					//Set other parameters:
					function.Normalization = normalization;
					// With the defaults, GradientMax(img) runs with normalization Off and Z as the
					// third dimension.
					function.Dimension3rd = dimension3rd;

					//Execute:
					Execute(function);
					if (function.LastError != null)
					{
                        if (function.LastError is OperationCanceledException)
                            throw new OperationCanceledException(function.LastError.Message, function.LastError);
					    throw new Zenlelio.Micro.Processing.ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
					}
				}
				catch (Exception)
				{
					output.Dispose();
					throw;
				}

				//Return the output image as 'CyriTix.ImageDocument' object
				return output;
			}
		}

		/// <summary>
		/// <para>Adds the sum of the absolut difference between every pixel and its 8 neighbours with a weight factor. Executing this function on the input image 'in1' assigns its result to the new document and returns a reference to it.</para>
		/// </summary>
		/// <param name="input">The name of the input image to be used.</param>
		/// <param name="normalization">Chooses the method for normalizing pixel intensities.</param>
		/// <param name="dimension3rd">Chooses the third dimension to be processed.</param>
		/// <returns>The result image of the execution. An ImageDocument object.</returns>
		public CyriTix.ImageDocument GradientSum(CyriTix.ImageDocument input, Zenlelio.Micro.Processing.NormalizeMode normalization = Zenlelio.Micro.Processing.NormalizeMode.Clip, Zenlelio.Micro.Processing.ThirdProcessingDimension dimension3rd = Zenlelio.Micro.Processing.ThirdProcessingDimension.Z)
		{
			// Has the same parameters and defaults as GradientMax; the two methods differ only in
			// which operation type they construct.
			using (Zenlelio.Micro.Processing.GradientSum function = new Zenlelio.Micro.Processing.GradientSum())
			{
				//Set the input parameters:
				function.Input = input;

				//Create and set the output:
				CyriTix.ImageDocument output = new CyriTix.ImageDocument();
				try
				{
					function.Output = output;

					//Set other parameters:
					function.Normalization = normalization;
					// Each call uses its own new operation object, so settings from an earlier
					// GradientSum or GradientMax call never carry over.
					function.Dimension3rd = dimension3rd;

					//Execute:
					Execute(function);
					if (function.LastError != null)
					{
                        if (function.LastError is OperationCanceledException)
                            throw new OperationCanceledException(function.LastError.Message, function.LastError);
					    throw new Zenlelio.Micro.Processing.ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
					}
				}
				catch (Exception)
				{
					output.Dispose();
					throw;
				}

				//Return the output image as 'CyriTix.ImageDocument' object
				return output;
			}
		}

		/// <summary>
		/// <para>region annihilation. Executing this function on the input images 'in1' and 'in2' assigns its result to the new document and returns a reference to it.</para>
		/// </summary>
		/// <param name="input">The name of the input image to be used.</param>
		/// <param name="input2">The name of the second input image to be used.</param>
		/// <param name="structureElement">Chooses the structure element for the binary and morphologic operations.</param>
		/// <returns>The result image of the execution. An ImageDocument object.</returns>
		public CyriTix.ImageDocument GrayReconstruction(CyriTix.ImageDocument input, CyriTix.ImageDocument input2, Zenlelio.Micro.Processing.Primitives.StructureElement structureElement = Zenlelio.Micro.Processing.Primitives.StructureElement.Cross)
		{
			// The only method here that takes two input images. Both are attached before the
			// output exists, so an input setter that throws leaves nothing to dispose. The
			// structure element defaults to cross, not the Square used by Erode and Gradient.
			using (Zenlelio.Micro.Processing.GrayReconstruction function = new Zenlelio.Micro.Processing.GrayReconstruction())
			{
				//Set the input parameters:
				function.Input = input;
				// No check that input2 matches input in size or pixel type happens here; any
				// mismatch is left to the operation. Neither input is disposed by this method.
				function.Input2 = input2;

				//Create and set the output:
				CyriTix.ImageDocument output = new CyriTix.ImageDocument();
				try
				{
					// If attaching the output fails, the catch disposes it, and both inputs stay
					// with the caller.
					function.Output = output;

					//Set other parameters:
					function.StructureElement = structureElement;

					//Execute:
					Execute(function);
					if (function.LastError != null)
					{
                        if (function.LastError is OperationCanceledException)
                            throw new OperationCanceledException(function.LastError.Message, function.LastError);
					    throw new Zenlelio.Micro.Processing.ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
					}
				}
				catch (Exception)
				{
					output.Dispose();
					throw;
				}

				//Return the output image as 'CyriTix.ImageDocument' object
				return output;
			}
		}

		/// <summary>
		/// <para>Calculates the range expansion by highpass filtering the image with a non linear 3 by 3 pixel kernel. Executing this function on the input image 'in1' assigns its result to the new document and returns a reference to it.</para>
		/// </summary>
		/// <param name="input">The name of the input image to be used.</param>
		/// <param name="normalization">Chooses the method for normalizing pixel intensities.</param>
		/// <param name="count">Chooses the number of repetitions for the morphologic operation and the Noise Filter. The number of iterations corresponds to the number of repetitions for a morphologic operation.</param>
		/// <param name="kernelSize">Chooses the size of the filter matrix.</param>
		/// <param name="dimension3rd">Chooses the third dimension to be processed.</param>
		/// <returns>The result image of the execution. An ImageDocument object.</returns>
		public CyriTix.ImageDocument Highpass(CyriTix.ImageDocument input, Zenlelio.Micro.Processing.NormalizeMode normalization = Zenlelio.Micro.Processing.NormalizeMode.Auto, int count = 1, int kernelSize = 3, Zenlelio.Micro.Processing.ThirdProcessingDimension dimension3rd = Zenlelio.Micro.Processing.ThirdProcessingDimension.Z)
		{
			// The only filter here whose normalization defaults to Auto rather than Off, so
			// Highpass(img) runs with Auto while EnhanceContour(img) and GradientMax(img) run
			// with normalization Off.
			using (Zenlelio.Micro.Processing.Highpass function = new Zenlelio.Micro.Processing.Highpass())
			{
				//Set the input parameters:
				function.Input = input;

				//Create and set the output:
				CyriTix.ImageDocument output = new CyriTix.ImageDocument();
				try
				{
					function.Output = output;

					//Set other parameters:
					function.Normalization = normalization;
					// Count defaults to 1 and, as elsewhere, is not checked for zero or negative
					// values before it is set.
					function.Count = count;
					// KernelSize is copied without any check. The default is 3, and whether other
					// sizes are accepted is decided only by the operation.
					function.KernelSize = kernelSize;
					function.Dimension3rd = dimension3rd;

					//Execute:
					Execute(function);
					if (function.LastError != null)
					{
                        if (function.LastError is OperationCanceledException)
                            throw new OperationCanceledException(function.LastError.Message, function.LastError);
					    throw new Zenlelio.Micro.Processing.ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
					}
				}
				catch (Exception)
				{
					output.Dispose();
					throw;
				}

				//Return the output image as 'CyriTix.ImageDocument' object
				return output;
			}
		}

		/// <summary>
		/// <para>Modifies the hue, saturation and lightness of an RGB image. Executing this function on the input image 'in1' assigns its result to the new document and returns a reference to it.</para>
		/// </summary>
		/// <param name="input">The name of the input image to be used.</param>
		/// <param name="hue">Sets the hue of the modified image.</param>
		/// <param name="saturation">Sets the saturation of the modified image.</param>
		/// <param name="lightness">Sets the lightness of the modified image.</param>
		/// <returns>The result image of the execution. An ImageDocument object.</returns>
		public CyriTix.ImageDocument HueSaturationLightness(CyriTix.ImageDocument input, int hue = 0, int saturation = 100, int lightness = 0)
		{
			// Takes three integer adjustments with defaults hue 0, saturation 100 and lightness 0.
			// None is clamped or scaled here, so a value such as saturation 250 reaches the
			// operation exactly as given.
			using (Zenlelio.Micro.Processing.HueSaturationLightness function = new Zenlelio.Micro.Processing.HueSaturationLightness())
			{
				//Set the input parameters:
				function.Input = input;

				//Create and set the output:
				CyriTix.ImageDocument output = new CyriTix.ImageDocument();
				try
				{
					function.Output = output;

					//Set other parameters:
					function.Hue = hue;
					function.Saturation = saturation;
					// All three colour values are assigned before Execute, so the operation
					// receives them together rather than applying each one as it is set.
					function.Lightness = lightness;

					//Execute:
					Execute(function);
					if (function.LastError != null)
					{
                        if (function.LastError is OperationCanceledException)
                            throw new OperationCanceledException(function.LastError.Message, function.LastError);
					    throw new Zenlelio.Micro.Processing.ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
					}
				}
				catch (Exception)
				{
					// As in every method here, the result image is disposed before the exception
					// propagates, and the caller's input image is left untouched.
					output.Dispose();
					throw;
				}

				//Return the output image as 'CyriTix.ImageDocument' object
				return output;
			}
		}
    }
}
