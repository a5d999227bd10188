/*
 * Each public method wraps one image-processing function for scripts. It creates the function
 * object and binds the caller's input images. For filters, it also binds a freshly created
 * ImageDocument as the output, copies the script arguments onto the function's settings and passes
 * the function to Execute. Failure is detected afterwards by reading LastError, and is rethrown as
 * OperationCanceledException when the recorded error is a cancellation and as
 * ImageProcessingException otherwise. The function object is disposed in a finally block on every
 * path, while the output document is disposed only when an exception leaves the inner try, so on
 * success the caller owns it.
 */
using System;
using System.Runtime.InteropServices;
using CyriTix;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Scripting.Core
{
	/// <summary>
	/// Wrapping class containing a well defined interface for common tasks. 
	/// The interface ensures compatibility over different versions. but is not
	/// considered as a stable API.
	/// </summary>
	public partial class ProcessingCore
	{
		#region Image processing

		/// <summary>
		/// Performs a rank filtering. Depending on the oprtation the result is 
		/// median, maximum, minimum value of the input
		/// </summary>
		/// <param name="input">stack</param>		
		/// <param name="kernelSize">kernel size for all dimensions</param>		
		/// <returns>new image document</returns>
		public ImageDocument Median(ImageDocument input,
			int kernelSize = 3)
		{
			// The function is held through its base type so that Input, Output, Execute, LastError
			// and Dispose are used the same way as in every other wrapper here; the kernel size is
			// reached through a cast to the Rank type further down.
			var tmpMedian = new Median() as MultiDimensionalIPFunction1In1Out;
			// This outer try exists so the finally can dispose the function on every path:
			// success, a rethrown error, or an exception raised while binding input or creating
			// the document.
			try
			{
				// The caller's document is only bound as input; no method in this class disposes
				// an input, so its lifetime stays with the script.
				tmpMedian.Input = input;

				// Created before the inner try so that its catch can reach it; from here on, any
				// exception that escapes the method first disposes this document, so a failed call
				// never hands a document back.
				var doc = new ImageDocument();
				try
				{
					// The result is delivered through this object: the method returns this same
					// document, so it has to be bound as output before Execute runs.
					tmpMedian.Output = doc;

					((Zenlelio.Micro.Processing.Rank)tmpMedian).KernelSize = kernelSize;

					// Execute is the shared runner for every wrapper in this class; the outcome is
					// judged afterwards by inspecting LastError on the function.
					Execute(tmpMedian);
					// A null LastError is the only success condition; any recorded error, even one
					// with an empty message, takes the failure branch.
					if (tmpMedian.LastError == null)
					{
						// Return result to macro
						return doc;
					}
					else
					{
						// IsInstanceOfType also matches subclasses, so a recorded
						// TaskCanceledException, for example, is rethrown as a plain
						// OperationCanceledException with the original kept as InnerException.
						if (typeof(OperationCanceledException).IsInstanceOfType(tmpMedian.LastError))
						{
							// Cancellation keeps its own exception type, so a script can catch an
							// aborted run separately from a failed one; the message is copied from
							// the recorded error.
							throw new OperationCanceledException(
								tmpMedian.LastError.Message, tmpMedian.LastError);
						}
						else
						{
							// Every other recorded error is rethrown with the function's Name, the
							// error's message and the original error as the third argument, so the
							// report says which operation failed.
							throw new ImageProcessingException(tmpMedian.Name, tmpMedian.LastError.Message, tmpMedian.LastError);
						}
					}
				}
				catch (Exception)
				{
					// This catch also receives the two exceptions thrown just above, because they
					// are raised inside this try; worked through: a cancelled run throws
					// OperationCanceledException, this line disposes doc, and the throw below
					// passes the exception on.
					doc.Dispose();
					// A bare throw rethrows the same exception object with its stack trace intact;
					// the outer finally then disposes the function, so on failure both objects are
					// released and the caller receives only the exception.
					throw;
				}
			}
			finally
			{
				// On success this runs after the return value has been captured, so the function
				// object never outlives the call; only the output document leaves the method.
				tmpMedian.Dispose();
			}
		}
		/// <summary>
		/// Performs a rank filtering. Depending on the operation the result is 
		/// median, maximum, minimum value of the input
		/// </summary>
		/// <param name="input">stack</param>		
		/// <param name="dimension3rd">optional third dimension to process: image stack, z-stack, time series, tile image</param>		
		/// <param name="kernelSizeX">kernel size in xy for xyz and xyt stacks</param>
		/// <param name="kernelSizeY">kernel size in Z or T for xyz, and xyt stacks</param>
		/// <param name="kernelSize3rd">kernel size in z for xyzt stacks</param>
		/// <returns>new image document</returns>
		public ImageDocument Median(ImageDocument input,
			int kernelSizeX = 3, int kernelSizeY = 3, int kernelSize3rd = 3,
			ThirdProcessingDimension dimension3rd = ThirdProcessingDimension.Z)
		{
			// Same flow as the single-size overload, but each kernel axis gets its own size and
			// the third processing dimension can be chosen; with every default the sizes are 3, 3
			// and 3 and the dimension is Z.
			var tmpMedian = new Median() as MultiDimensionalIPFunction1In1Out;
			try
			{
				// Binding order matches the other wrappers: input first, then the new output, then
				// settings, then Execute.
				tmpMedian.Input = input;

				var doc = new ImageDocument();
				try
				{
					// The four settings below are copied from the arguments without any range
					// check here, so an invalid size is left to the function to deal with.
					tmpMedian.Output = doc;

					((Zenlelio.Micro.Processing.Rank)tmpMedian).KernelSizeX = kernelSizeX;
					((Zenlelio.Micro.Processing.Rank)tmpMedian).KernelSizeY = kernelSizeY;
					((Zenlelio.Micro.Processing.Rank)tmpMedian).KernelSize3rd = kernelSize3rd;
					tmpMedian.Dimension3rd = dimension3rd;

					// Runs with the per-axis sizes and Dimension3rd set above; the outcome check
					// that follows is identical to the single-size overload.
					Execute(tmpMedian);
					if (tmpMedian.LastError == null)
					{
						// Return result to macro
						return doc;
					}
					else
					{
						// The test inspects the runtime type of the recorded error; only a
						// recorded cancellation or a subclass of it reaches the first branch.
						if (typeof(OperationCanceledException).IsInstanceOfType(tmpMedian.LastError))
						{
							throw new OperationCanceledException(
								tmpMedian.LastError.Message, tmpMedian.LastError);
						}
						else
						{
							// Non-cancellation errors keep their original exception as the third
							// argument, so the underlying cause stays attached to what the script
							// receives.
							throw new ImageProcessingException(tmpMedian.Name, tmpMedian.LastError.Message, tmpMedian.LastError);
						}
					}
				}
				catch (Exception)
				{
					// Disposes the unreturned output when anything in the inner try throws,
					// including the rethrows from the failure branch.
					doc.Dispose();
					throw;
				}
			}
			finally
			{
				// Disposed last, after the output document on the failure path, and after the
				// return value is captured on the success path.
				tmpMedian.Dispose();
			}
		}

		/// <summary>
		/// Outputs the minimum of the gray values of two images. 
		/// </summary>
		/// <param name="input">input image</param>
		/// <param name="input2">second input image</param>
		/// <returns>new image document</returns>
		public ImageDocument Minimum(ImageDocument input,
			ImageDocument input2)
		{
			// Two-input functions are held as ImageProcessingFunction2In1Out, which adds Input2;
			// this operation has no settings, so it runs with its two inputs and the fresh output
			// only.
			var tmpMinimum = new Minimum() as ImageProcessingFunction2In1Out;
			try
			{
				tmpMinimum.Input = input;
				// Both inputs are bound exactly as the caller passed them; no null or size check
				// is made here, so such cases are left to the function.
				tmpMinimum.Input2 = input2;

				var doc = new ImageDocument();
				try
				{
					// No settings follow the output binding, so Execute runs right after it.
					tmpMinimum.Output = doc;


					Execute(tmpMinimum);
					// As in the other wrappers, success returns the new document and any recorded
					// error leads to one of the two throws below.
					if (tmpMinimum.LastError == null)
					{
						// Return result to macro
						return doc;
					}
					else
					{
						if (typeof(OperationCanceledException).IsInstanceOfType(tmpMinimum.LastError))
						{
							throw new OperationCanceledException(
								tmpMinimum.LastError.Message, tmpMinimum.LastError);
						}
						else
						{
							throw new ImageProcessingException(tmpMinimum.Name, tmpMinimum.LastError.Message, tmpMinimum.LastError);
						}
					}
				}
				catch (Exception)
				{
					// Releases the result document that will not be returned, before the error
					// leaves the method.
					doc.Dispose();
					throw;
				}
			}
			finally
			{
				// The function is disposed whether Minimum returned a document or threw.
				tmpMinimum.Dispose();
			}
		}
		/// <summary>
		/// reverses the order of data along the specified axes.    
		/// </summary>
		/// <param name="input">input image</param>		
		/// <param name="mode">defines the axis that should be mirrored</param>
		/// <param name="dimension3rd">optional third dimension to process: image stack, z-stack, time series, tile image</param>		
		/// <returns>new image document</returns>
		public ImageDocument Mirror(ImageDocument input,
			MirrorMode mode = MirrorMode.FlipHorizontal,
			ThirdProcessingDimension dimension3rd = ThirdProcessingDimension.Z)
		{
			// Mirror is held as a multi-dimensional function so Dimension3rd can be set on it; its
			// Mode is reached through a cast to the Mirror type.
			var tmpMirror = new Mirror() as MultiDimensionalIPFunction1In1Out;
			try
			{
				tmpMirror.Input = input;

				var doc = new ImageDocument();
				try
				{
					// With only an input given, Mode is Both and Dimension3rd is Z; both
					// values are passed through unchanged.
					tmpMirror.Output = doc;

					((Zenlelio.Micro.Processing.Mirror)tmpMirror).Mode = mode;
					tmpMirror.Dimension3rd = dimension3rd;

					// Mode and Dimension3rd must already be set at this point, as this is the only
					// run of the function.
					Execute(tmpMirror);
					if (tmpMirror.LastError == null)
					{
						// Return result to macro
						return doc;
					}
					else
					{
						// Cancellation handling is the same as in every other wrapper, so scripts
						// can treat all operations alike.
						if (typeof(OperationCanceledException).IsInstanceOfType(tmpMirror.LastError))
						{
							throw new OperationCanceledException(
								tmpMirror.LastError.Message, tmpMirror.LastError);
						}
						else
						{
							throw new ImageProcessingException(tmpMirror.Name, tmpMirror.LastError.Message, tmpMirror.LastError);
						}
					}
				}
				catch (Exception)
				{
					// A failed mirror run leaves no document behind; the caller receives only the
					// exception.
					doc.Dispose();
					throw;
				}
			}
			finally
			{
				// Disposes the Mirror function on every path out of the method.
				tmpMirror.Dispose();
			}
		}


		/// <summary>
		/// Creates a movie export of the associated time series grey value or multichannel image.
		/// </summary>
		/// <param name="input">image which should be exported</param>		
		public void MovieExport(ImageDocument input)
		{
			// Exports have no output document; the function only receives Input, so the only
			// object to dispose is the function itself and no inner try is needed.
			var tmpMovieExport = new MovieExport();
			try
			{
				// The exported document is only read through Input; it is not disposed here, so
				// the script can keep using it afterwards.
				tmpMovieExport.Input = input;

				// No settings are written before the run; Execute receives the function with its
				// input only.
				Execute(tmpMovieExport);
				// The success branch is empty because there is no result to hand back; the method
				// returns normally once the finally has run.
				if (tmpMovieExport.LastError == null)
				{
				}
				else
				{
					// Errors are translated exactly as in the filter wrappers, so a script sees
					// the same two exception types whether an export or a filter fails.
					if (typeof(OperationCanceledException).IsInstanceOfType(tmpMovieExport.LastError))
					{
						throw new OperationCanceledException(
							tmpMovieExport.LastError.Message, tmpMovieExport.LastError);
					}
					else
					{
						throw new ImageProcessingException(tmpMovieExport.Name, tmpMovieExport.LastError.Message, tmpMovieExport.LastError);
					}
				}
			}
			finally
			{
				// Disposes the export function after a successful export as well as after either
				// rethrow.
				tmpMovieExport.Dispose();
			}
		}
		/// <summary>
		/// Calculates multiple resolution images from a large source image. The 
		/// multiple resolution images can be used for asynchronous loading.
		/// (and display optimized viewing) of extremely large tile-scan images
		/// </summary>
		/// <param name="input">wide-field image document (not only tile scan)</param>		
		public void MultipleResolutionRecursivePyramid(ImageDocument input)
		{
			// The constructed type is written with its full namespace; the instance is used
			// directly without a base-type cast because no settings are assigned.
			var tmpMultipleResolutionRecursivePyramid = new Zenlelio.Micro.Processing.
				MultipleResolutionRecursivePyramid();
			try
			{
				// Only the input document is bound; the method has no output document and returns
				// nothing.
				tmpMultipleResolutionRecursivePyramid.Input = input;

				Execute(tmpMultipleResolutionRecursivePyramid);
				// Success is signalled to the script only by returning without an exception.
				if (tmpMultipleResolutionRecursivePyramid.LastError == null)
				{
				}
				else
				{
					if (typeof(OperationCanceledException).IsInstanceOfType(tmpMultipleResolutionRecursivePyramid.LastError))
					{
						throw new OperationCanceledException(
							tmpMultipleResolutionRecursivePyramid.LastError.Message, tmpMultipleResolutionRecursivePyramid.LastError);
					}
					else
					{
						// The wrapped error carries this function's Name, which tells the script
						// that the multi-resolution step failed rather than an export.
						throw new ImageProcessingException(tmpMultipleResolutionRecursivePyramid.Name, tmpMultipleResolutionRecursivePyramid.LastError.Message, tmpMultipleResolutionRecursivePyramid.LastError);
					}
				}
			}
			finally
			{
				// The finally disposes the function on every path through this method.
				tmpMultipleResolutionRecursivePyramid.Dispose();
			}
		}
		/// <summary>
		/// Performs a multiplication of two images.
		/// </summary>
		/// <param name="input">the input image 1</param>
		/// <param name="input2">the input image 2</param>
		/// <param name="factor">the factor can be set for scaling the calculation result (by default it is set to 1) </param>
		/// <returns>new image document</returns>
		public ImageDocument Multiplication(ImageDocument input,
			ImageDocument input2,
			double factor = 1.0)
		{
			// The Factor setting lives on the Multiplication type and is reached by a cast from
			// the two-input base type held in this variable.
			var tmpMultiplication = new Multiplication() as ImageProcessingFunction2In1Out;
			try
			{
				tmpMultiplication.Input = input;
				// The two inputs are bound in the order the caller passes them.
				tmpMultiplication.Input2 = input2;

				var doc = new ImageDocument();
				try
				{
					// Bound before the cast and setting below, so the output is already attached
					// when the Factor setting is written.
					tmpMultiplication.Output = doc;

					((Zenlelio.Micro.Processing.Multiplication)tmpMultiplication).Factor = factor;

					// Factor is passed through unchanged; the default of 1.0 is used when the
					// script omits it.
					Execute(tmpMultiplication);
					if (tmpMultiplication.LastError == null)
					{
						// Return result to macro
						return doc;
					}
					else
					{
						if (typeof(OperationCanceledException).IsInstanceOfType(tmpMultiplication.LastError))
						{
							throw new OperationCanceledException(
								tmpMultiplication.LastError.Message, tmpMultiplication.LastError);
						}
						else
						{
							throw new ImageProcessingException(tmpMultiplication.Name, tmpMultiplication.LastError.Message, tmpMultiplication.LastError);
						}
					}
				}
				catch (Exception)
				{
					doc.Dispose();
					throw;
				}
			}
			finally
			{
				// Releases the Multiplication function whether the call returned or threw.
				tmpMultiplication.Dispose();
			}
		}

		/// <summary>
		/// Performs a multiplication of each pixel by a constant.
		/// It can be used as a simple method for grey scale level contrast correction.      
		/// </summary>
		/// <param name="input">wide-field image document (not only tile scan)</param>		
		/// <param name="operand">the constant to be added or multiplied by</param>				
		/// <returns>new image document</returns>
		public ImageDocument MultiplyConstant(ImageDocument input,
			double operand = 1)
		{
			// The constant is written to Operand on the MonadicArithmetic type, the same setting
			// that Negation uses further down; only the default value differs between the two.
			var tmpMultiplyConstant = new MultiplyConstant() as ImageProcessingFunction1In1Out;
			try
			{
				tmpMultiplyConstant.Input = input;

				var doc = new ImageDocument();
				try
				{
					// The new document is bound as output before Operand is set and before the
					// run.
					tmpMultiplyConstant.Output = doc;

					((Zenlelio.Micro.Processing.MonadicArithmetic)tmpMultiplyConstant).Operand = operand;

					// Operand defaults to 1; whatever value the script gives is passed through
					// with no check.
					Execute(tmpMultiplyConstant);
					if (tmpMultiplyConstant.LastError == null)
					{
						// Return result to macro
						return doc;
					}
					else
					{
						if (typeof(OperationCanceledException).IsInstanceOfType(tmpMultiplyConstant.LastError))
						{
							throw new OperationCanceledException(
								tmpMultiplyConstant.LastError.Message, tmpMultiplyConstant.LastError);
						}
						else
						{
							throw new ImageProcessingException(tmpMultiplyConstant.Name, tmpMultiplyConstant.LastError.Message, tmpMultiplyConstant.LastError);
						}
					}
				}
				catch (Exception)
				{
					// On failure the output is released here, so only the exception reaches the
					// script.
					doc.Dispose();
					throw;
				}
			}
			finally
			{
				// Disposes the MultiplyConstant function on every path out of the method.
				tmpMultiplyConstant.Dispose();
			}
		}
		/// <summary>
		/// Performs a negation of a boolean image. True-values are set to false
		/// and vice versa. In FalseColor mode 0 is the true value; all other
		/// values are set to 0.
		/// </summary>
		/// <param name="input">wide-field image document (not only tile scan)</param>		
		/// <param name="operand">the constant to be added or multiplied by</param>				
		/// <returns>new image document</returns>
		public ImageDocument Negation(ImageDocument input,
			double operand = 0.0)
		{
			// Negation is also configured through MonadicArithmetic.Operand, defaulting to 0.0
			// here; the value reaches the function unchanged.
			var tmpNegation = new Negation() as ImageProcessingFunction1In1Out;
			try
			{
				tmpNegation.Input = input;

				var doc = new ImageDocument();
				try
				{
					tmpNegation.Output = doc;

					((Zenlelio.Micro.Processing.MonadicArithmetic)tmpNegation).Operand = operand;

					// Runs the negation on the bound input and output, with the Operand set above.
					Execute(tmpNegation);
					if (tmpNegation.LastError == null)
					{
						// Return result to macro
						return doc;
					}
					else
					{
						if (typeof(OperationCanceledException).IsInstanceOfType(tmpNegation.LastError))
						{
							throw new OperationCanceledException(
								tmpNegation.LastError.Message, tmpNegation.LastError);
						}
						else
						{
							throw new ImageProcessingException(tmpNegation.Name, tmpNegation.LastError.Message, tmpNegation.LastError);
						}
					}
				}
				catch (Exception)
				{
					doc.Dispose();
					throw;
				}
			}
			finally
			{
				// The function is disposed even when the negation is cancelled.
				tmpNegation.Dispose();
			}
		}

		/// <summary>
		/// Performs an adding of noise for a gray scale image.	
		/// </summary>
		/// <param name="input">Input image.</param>
		/// <param name="seed">seed of random generator</param>				
		/// <returns>new image document</returns>
		public ImageDocument Noise(ImageDocument input,
			int seed = 432107)
		{
			// Seed is the only setting, and its default is a fixed value; so two calls on the same
			// input with no explicit seed pass the same seed to the function.
			var tmpNoise = new Noise() as ImageProcessingFunction1In1Out;
			try
			{
				tmpNoise.Input = input;

				var doc = new ImageDocument();
				try
				{
					// The noise result is delivered through this new document, not through the
					// input.
					tmpNoise.Output = doc;

					((Zenlelio.Micro.Processing.Noise)tmpNoise).Seed = seed;

					// Runs the Noise function with the seed that was written just above.
					Execute(tmpNoise);
					if (tmpNoise.LastError == null)
					{
						// Return result to macro
						return doc;
					}
					else
					{
						if (typeof(OperationCanceledException).IsInstanceOfType(tmpNoise.LastError))
						{
							throw new OperationCanceledException(
								tmpNoise.LastError.Message, tmpNoise.LastError);
						}
						else
						{
							throw new ImageProcessingException(tmpNoise.Name, tmpNoise.LastError.Message, tmpNoise.LastError);
						}
					}
				}
				catch (Exception)
				{
					doc.Dispose();
					throw;
				}
			}
			finally
			{
				// Disposes the Noise function after the result or the error has been handled.
				tmpNoise.Dispose();
			}
		}

		/// <summary>
		/// Performs an adding of noise for a gray scale image according to one
		/// of the available distributions.            
		/// </summary>
		/// <param name="input">Input image.</param>		
		/// <param name="signalToNoiseRatio">represents the stdd devication</param>		
		/// <param name="distribution">noise distribution</param>				
		/// <returns>new image document</returns>
		public ImageDocument NoiseVariate(ImageDocument input,
			double signalToNoiseRatio = 4.0,
			Zenlelio.Micro.Processing.Numerics.DistributionType distribution = Zenlelio.Micro.Processing.Numerics.DistributionType.Poisson)
		{
			// Two settings are set on the NoiseVariate type: the ratio, defaulting to 4.0, and the
			// distribution, defaulting to Poisson; neither is checked here.
			var tmpNoiseVariate = new NoiseVariate() as ImageProcessingFunction1In1Out;
			try
			{
				tmpNoiseVariate.Input = input;

				var doc = new ImageDocument();
				try
				{
					tmpNoiseVariate.Output = doc;

					((Zenlelio.Micro.Processing.NoiseVariate)tmpNoiseVariate).SignalToNoiseRatio = signalToNoiseRatio;
					((Zenlelio.Micro.Processing.NoiseVariate)tmpNoiseVariate).Distribution = distribution;

					// Runs after both the ratio and the distribution have been assigned.
					Execute(tmpNoiseVariate);
					if (tmpNoiseVariate.LastError == null)
					{
						// Return result to macro
						return doc;
					}
					else
					{
						if (typeof(OperationCanceledException).IsInstanceOfType(tmpNoiseVariate.LastError))
						{
							throw new OperationCanceledException(
								tmpNoiseVariate.LastError.Message, tmpNoiseVariate.LastError);
						}
						else
						{
							throw new ImageProcessingException(tmpNoiseVariate.Name, tmpNoiseVariate.LastError.Message, tmpNoiseVariate.LastError);
						}
					}
				}
				catch (Exception)
				{
					// On failure the unfinished result is released before the error propagates.
					doc.Dispose();
					throw;
				}
			}
			finally
			{
				// Disposes the NoiseVariate function on every path out of the method.
				tmpNoiseVariate.Dispose();
			}
		}
		/// <summary>
		/// Exports the image in OME-TIFF format.
		/// </summary>
		/// <param name="input">image which should be exported</param>		
		public void OmeTiffExport(ImageDocument input)
		{
			// Same shape as MovieExport: input only, no output document, and errors are rethrown
			// with the function's Name.
			var tmpOmeTiffExport = new OmeTiffExport();
			try
			{
				tmpOmeTiffExport.Input = input;

				Execute(tmpOmeTiffExport);
				// Empty on success; returning without an exception is the only signal the export
				// completed.
				if (tmpOmeTiffExport.LastError == null)
				{
				}
				else
				{
					if (typeof(OperationCanceledException).IsInstanceOfType(tmpOmeTiffExport.LastError))
					{
						throw new OperationCanceledException(
							tmpOmeTiffExport.LastError.Message, tmpOmeTiffExport.LastError);
					}
					else
					{
						throw new ImageProcessingException(tmpOmeTiffExport.Name, tmpOmeTiffExport.LastError.Message, tmpOmeTiffExport.LastError);
					}
				}
			}
			finally
			{
				// Releases the export function on every path, including cancellation.
				tmpOmeTiffExport.Dispose();
			}
		}
		/// <summary>
		/// Performs opening with a structure element.
		/// </summary>
		/// <param name="input">wide-field image document (not only tile scan)</param>		
		/// <param name="structureElement">Kind of structure element used for morphological processing.</param>
		/// <param name="count">Count of the iterated application.</param>
		/// <param name="binary">If this option is enabled the input image is converted to binary mode before further morphological processing</param>				
		/// <returns>new image document</returns>
		public ImageDocument Open(ImageDocument input,
			Zenlelio.Micro.Processing.Primitives.StructureElement structureElement = Zenlelio.Micro.Processing.Primitives.StructureElement.Square,
			int count = 1,
			bool binary = false)
		{
			// Structure element, iteration count and binary mode are set through the
			// MorphologyBasics type; with the defaults, the opening uses an eight-connected
			// neighbourhood, a count of 1 and no binary conversion.
			var tmpOpen = new Open() as ImageProcessingFunction2In1Out;
			try
			{
				tmpOpen.Input = input;

				var doc = new ImageDocument();
				try
				{
					// The result goes to this new document, which is returned only when LastError
					// stays null.
					tmpOpen.Output = doc;

					((Zenlelio.Micro.Processing.MorphologyBasics)tmpOpen).StructureElement = structureElement;
					((Zenlelio.Micro.Processing.MorphologyBasics)tmpOpen).Count = count;
					((Zenlelio.Micro.Processing.MorphologyBasics)tmpOpen).Binary = binary;

					// Runs once with all three morphology settings in place; any repetition comes
					// from Count, not from repeated calls.
					Execute(tmpOpen);
					if (tmpOpen.LastError == null)
					{
						// Return result to macro
						return doc;
					}
					else
					{
						if (typeof(OperationCanceledException).IsInstanceOfType(tmpOpen.LastError))
						{
							throw new OperationCanceledException(
								tmpOpen.LastError.Message, tmpOpen.LastError);
						}
						else
						{
							throw new ImageProcessingException(tmpOpen.Name, tmpOpen.LastError.Message, tmpOpen.LastError);
						}
					}
				}
				catch (Exception)
				{
					doc.Dispose();
					throw;
				}
			}
			finally
			{
				// Disposes the Open function whether the call returned or threw.
				tmpOpen.Dispose();
			}
		}

		/// <summary>
		/// Performs an or operation of two images. 
		/// Both input images are converted in binary images with true=1, false=0 before further processing
		/// </summary>
		/// <param name="input">input image</param>
		/// <param name="input2">second input image</param>
		/// <returns>new image document</returns>
		public ImageDocument Or(ImageDocument input,
			ImageDocument input2)
		{
			// Like Minimum, this takes two inputs and has no settings; the binary conversion
			// happens inside the function, not in this wrapper.
			var tmpOr = new Or() as ImageProcessingFunction2In1Out;
			try
			{
				tmpOr.Input = input;
				// The second input is required; both are bound as given.
				tmpOr.Input2 = input2;

				var doc = new ImageDocument();
				try
				{
					tmpOr.Output = doc;


					// Runs the Or function on both bound inputs, writing into the new document.
					Execute(tmpOr);
					if (tmpOr.LastError == null)
					{
						// Return result to macro
						return doc;
					}
					else
					{
						if (typeof(OperationCanceledException).IsInstanceOfType(tmpOr.LastError))
						{
							throw new OperationCanceledException(
								tmpOr.LastError.Message, tmpOr.LastError);
						}
						else
						{
							throw new ImageProcessingException(tmpOr.Name, tmpOr.LastError.Message, tmpOr.LastError);
						}
					}
				}
				catch (Exception)
				{
					doc.Dispose();
					throw;
				}
			}
			finally
			{
				// Disposes the Or function on every path out of the method.
				tmpOr.Dispose();
			}
		}
		/// <summary>
		/// This function allows to examine a 3D structure from different perspectives. All^ the data of the	
		/// last 3-rd Dimension is used for the calculation. The result is always a single 2D image.
		/// </summary>
		/// <param name="input">wide-field image document (not only tile scan)</param>		
		/// <param name="viewDirection">Direction along which to peek.</param>
		/// <param name="start">Start position in pixels (from front).</param>
		/// <param name="size">Data size in pixels.</param>
		/// <param name="method">Projection method to be applied.</param>		
		/// <param name="isotropic">true to make output isotropic, false to keep original.</param>
		/// <returns>new image document</returns>
		public ImageDocument OrthoView(ImageDocument input,
			Zenlelio.Micro.Processing.Primitives.ViewDirection viewDirection = Zenlelio.Micro.Processing.Primitives.ViewDirection.Frontal,
			int start = 0,
			int size = 0,
			Zenlelio.Micro.Processing.Primitives.ProjectionMethod method = Zenlelio.Micro.Processing.Primitives.ProjectionMethod.Maximum,
			bool isotropic = false)
		{
			// The five view settings are copied to the OrthoView type; start and size default to 0
			// and are passed on as they are, so what a size of 0 selects is decided by the
			// function.
			var tmpOrthoView = new OrthoView() as ImageProcessingFunction1In1Out;
			try
			{
				tmpOrthoView.Input = input;

				var doc = new ImageDocument();
				try
				{
					// A single result document is bound for the view.
					tmpOrthoView.Output = doc;

					((Zenlelio.Micro.Processing.OrthoView)tmpOrthoView).ViewDirection = viewDirection;
					((Zenlelio.Micro.Processing.OrthoView)tmpOrthoView).Start = start;
					((Zenlelio.Micro.Processing.OrthoView)tmpOrthoView).Size = size;
					((Zenlelio.Micro.Processing.OrthoView)tmpOrthoView).Method = method;
					((Zenlelio.Micro.Processing.OrthoView)tmpOrthoView).Isotropic = isotropic;

					// All view settings are assigned before this single run.
					Execute(tmpOrthoView);
					if (tmpOrthoView.LastError == null)
					{
						// Return result to macro
						return doc;
					}
					else
					{
						if (typeof(OperationCanceledException).IsInstanceOfType(tmpOrthoView.LastError))
						{
							throw new OperationCanceledException(
								tmpOrthoView.LastError.Message, tmpOrthoView.LastError);
						}
						else
						{
							throw new ImageProcessingException(tmpOrthoView.Name, tmpOrthoView.LastError.Message, tmpOrthoView.LastError);
						}
					}
				}
				catch (Exception)
				{
					// A failed or cancelled view leaves no document for the caller; it is released
					// here.
					doc.Dispose();
					throw;
				}
			}
			finally
			{
				// Disposes the OrthoView function on every path out of the method.
				tmpOrthoView.Dispose();
			}
		}

		/// <summary>
		/// Converts polar to cartesian coordinates.    
		/// </summary>
		/// <param name="input">Input image.</param>				
		/// <param name="interpolation">Interpolation method.</param>
		/// <returns>new image document</returns>
		public ImageDocument PolarToCartesian(ImageDocument input,
			Zenlelio.Micro.Processing.Numerics.Interpolation interpolation = Zenlelio.Micro.Processing.Numerics.Interpolation.Linear)
		{
			// Only the interpolation method is set, defaulting to Linear.
			var tmpPolarToCartesian = new PolarToCartesian() as ImageProcessingFunction1In1Out;
			try
			{
				tmpPolarToCartesian.Input = input;

				var doc = new ImageDocument();
				try
				{
					tmpPolarToCartesian.Output = doc;

					((Zenlelio.Micro.Processing.PolarToCartesian)tmpPolarToCartesian).Interpolation = interpolation;

					// Runs the conversion with the chosen interpolation and the bound input and
					// output.
					Execute(tmpPolarToCartesian);
					if (tmpPolarToCartesian.LastError == null)
					{
						// Return result to macro
						return doc;
					}
					else
					{
						if (typeof(OperationCanceledException).IsInstanceOfType(tmpPolarToCartesian.LastError))
						{
							throw new OperationCanceledException(
								tmpPolarToCartesian.LastError.Message, tmpPolarToCartesian.LastError);
						}
						else
						{
							throw new ImageProcessingException(tmpPolarToCartesian.Name, tmpPolarToCartesian.LastError.Message, tmpPolarToCartesian.LastError);
						}
					}
				}
				catch (Exception)
				{
					doc.Dispose();
					throw;
				}
			}
			finally
			{
				// Disposes the PolarToCartesian function whether the call returned or threw.
				tmpPolarToCartesian.Dispose();
			}
		}

		/// <summary>
		/// Repeatedly applies decimation and expansion to an image and its decimated
		/// relatives to create a Gaussian\LaPlacian (or other filter of your
		/// choosing) image decomposition. You select the number of levels to
		/// decimate (0 means perform no decimation, the result is a copy of the 
		/// original image, 1 means decimate once, etc.).    
		/// The goal is to provide a flexible pyramid structure wherein the user may
		/// choose the decimation (or expansion) filter, perform image processing on
		/// each level of the pyramid, and ultimately reconstruct the image by 
		/// applying decimation. If the user elects to use an expansion filter with
		/// a delta function for decimation (nearest neighbour or piecewise constant)
		/// and a delta function for expansion, the original image can be
		/// recovered exactly. Similarly a boxcar filter (0.5, 0.5) for decimation
		/// and (1.0, 1.0) for expansion reconstructs the image.
		/// </summary>
		/// <param name="dimension3rd">optional third dimension to process: image stack, z-stack, time series, tile image</param>		
		/// <returns>new image document</returns>
		public ImageDocument Pyramid(ImageDocument input,
			DecimationFilter decimationFilter,
			int levels = 1,
			bool padPower2 = false,
			double sigma = 0.7,
			ThirdProcessingDimension dimension3rd = ThirdProcessingDimension.Z)
		{
			// decimationFilter is the only parameter without a default, so every script call must
			// name a filter; the rest default to one level, no power-of-two padding, sigma 0.7 and
			// Z.
			var tmpPyramid = new Pyramid() as MultiDimensionalIPFunction1In1Out;
			try
			{
				tmpPyramid.Input = input;

				var doc = new ImageDocument();
				try
				{
					// The new document is bound before the four Pyramid settings and Dimension3rd
					// are written.
					tmpPyramid.Output = doc;

					((Zenlelio.Micro.Processing.Pyramid)tmpPyramid).DecimationFilter = decimationFilter;
					((Zenlelio.Micro.Processing.Pyramid)tmpPyramid).Levels = levels;
					((Zenlelio.Micro.Processing.Pyramid)tmpPyramid).PadPower2 = padPower2;
					((Zenlelio.Micro.Processing.Pyramid)tmpPyramid).Sigma = sigma;
					tmpPyramid.Dimension3rd = dimension3rd;

					// Runs after all five settings are in place.
					Execute(tmpPyramid);
					if (tmpPyramid.LastError == null)
					{
						// Return result to macro
						return doc;
					}
					else
					{
						if (typeof(OperationCanceledException).IsInstanceOfType(tmpPyramid.LastError))
						{
							throw new OperationCanceledException(
								tmpPyramid.LastError.Message, tmpPyramid.LastError);
						}
						else
						{
							throw new ImageProcessingException(tmpPyramid.Name, tmpPyramid.LastError.Message, tmpPyramid.LastError);
						}
					}
				}
				catch (Exception)
				{
					// On any exception the result document is released before the error is
					// rethrown.
					doc.Dispose();
					throw;
				}
			}
			finally
			{
				// Disposes the Pyramid function on every path out of the method.
				tmpPyramid.Dispose();
			}
		}

		/// <summary>
		/// Performs a rank filtering. Depending on the oprtation the result is 
		/// median, maximum, minimum value of the input
		/// </summary>
		/// <param name="input">stack</param>		
		/// <param name="dimension3rd">optional third dimension to process: image stack, z-stack, time series, tile image</param>		
		/// <param name="rankValue">position of the provided value in the ordered list of all values selected by the kernel</param>
		/// <param name="kernelSizeX">kernel size in xy for xyz and xyt stacks</param>
		/// <param name="kernelSizeY">kernel size in Z or T for xyz, and xyt stacks</param>
		/// <param name="kernelSize3rd">kernel size in z for xyzt stacks</param>
		/// <returns>new image document</returns>
		public ImageDocument Rank(ImageDocument input,
			int rankValue = 3,
			int kernelSizeX = 3, int kernelSizeY = 3, int kernelSize3rd = 3,
			ThirdProcessingDimension dimension3rd = ThirdProcessingDimension.Z)
		{
			// Created as the concrete Rank type, so its settings, Dimension3rd among them, are
			// assigned directly without casts.
			var tmpRank = new Rank();
			try
			{
				tmpRank.Input = input;

				var doc = new ImageDocument();
				try
				{
					tmpRank.Output = doc;

					// rankValue and the sizes are independent settings and nothing here checks
					// that one fits the other; for example, a rankValue of 12 with a 3 by 3 kernel
					// of 9 values is passed on as is.
					tmpRank.RankValue = rankValue;
					tmpRank.KernelSizeX = kernelSizeX;
					tmpRank.KernelSizeY = kernelSizeY;
					tmpRank.KernelSize3rd = kernelSize3rd;
					tmpRank.Dimension3rd = dimension3rd;

					// Runs with the rank, the three sizes and the third dimension all set.
					Execute(tmpRank);
					if (tmpRank.LastError == null)
					{
						// Return result to macro
						return doc;
					}
					else
					{
						if (typeof(OperationCanceledException).IsInstanceOfType(tmpRank.LastError))
						{
							throw new OperationCanceledException(
								tmpRank.LastError.Message, tmpRank.LastError);
						}
						else
						{
							throw new ImageProcessingException(tmpRank.Name, tmpRank.LastError.Message, tmpRank.LastError);
						}
					}
				}
				catch (Exception)
				{
					doc.Dispose();
					throw;
				}
			}
			finally
			{
				// Disposes the Rank function on every path out of the method.
				tmpRank.Dispose();
			}
		}

		/// <summary>
		/// Performs a rank filtering. Depending on the oprtation the result is 
		/// median, maximum, minimum value of the input
		/// </summary>
		/// <param name="input">stack</param>		
		/// <param name="rankValue">position of the provided value in the ordered list of all values selected by the kernel</param>
		/// <param name="kernelSize">kernel size for all dimensions</param>		
		/// <returns>new image document</returns>
		public ImageDocument Rank(ImageDocument input,
			int rankValue = 3,
			int kernelSize = 3)
		{
			// In this overload, a single kernelSize applies to all dimensions through KernelSize
			// instead of the three per-axis sizes, and Dimension3rd is not set.
			var tmpRank = new Rank();
			try
			{
				tmpRank.Input = input;

				var doc = new ImageDocument();
				try
				{
					tmpRank.Output = doc;

					tmpRank.RankValue = rankValue;
					// Only KernelSize is written here; the per-axis sizes used by the other
					// overload are left untouched.
					tmpRank.KernelSize = kernelSize;

					// Runs the rank filter with just the rank value and the single kernel size.
					Execute(tmpRank);
					if (tmpRank.LastError == null)
					{
						// Return result to macro
						return doc;
					}
					else
					{
						if (typeof(OperationCanceledException).IsInstanceOfType(tmpRank.LastError))
						{
							throw new OperationCanceledException(
								tmpRank.LastError.Message, tmpRank.LastError);
						}
						else
						{
							throw new ImageProcessingException(tmpRank.Name, tmpRank.LastError.Message, tmpRank.LastError);
						}
					}
				}
				catch (Exception)
				{
					// On failure the output is released here, matching every other filter wrapper.
					doc.Dispose();
					throw;
				}
			}
			finally
			{
				// Like every wrapper in this class, disposes its function on every path and leaves
				// the returned document to the caller.
				tmpRank.Dispose();
			}
		}
		#endregion
	}
}
