using Zenlelio.Micro.Processing;
namespace CyriTix.Primitives
{
	using System;
	using CyriTix;
	/// <summary>
	/// Image/Processing primitive class for most common task: having one input image and one output image.
	/// </summary>
	public abstract class ImageProcessingPrimitive2d1In1Out : ImageProcessingPrimitive
	{
		#region construction

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="input">Input image</param>
		/// <param name="output">Output image</param>
		protected ImageProcessingPrimitive2d1In1Out(Image2d input, Image2d output)
		{
			// Either image may be null here. Nothing is checked until a Verify method runs.
			Input = input;
			Output = output;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		protected ImageProcessingPrimitive2d1In1Out() 
		{
		}

		#endregion

		#region properties

		/// <summary>
		/// Gets or sets the input image.
		/// </summary>
		/// <value>The input.</value>
		public Image2d Input { get; set; }

		/// <summary>
		/// Gets or sets the output.
		/// </summary>
		/// <value>The output.</value>
		public Image2d Output { get; set; }

		#endregion

		#region methods

		/// <summary>
		/// Executes the primitive with the given input image and output image.
		/// </summary>
		/// <param name="input">Input image</param>
		/// <param name="output">Output image</param>
		/// <exception cref="ProcessingException">Input or output is null</exception>
		/// <exception cref="ProcessingException">Input or output has an unsupported/wrong pixel type.</exception>
		public void Execute(Image2d input, Image2d output)
		{
			// These are overwritten on every call, so an instance can be reused with other images.
			// The parameterless Execute() sees the images only through these properties.
			Input = input;
			Output = output;

			// Both images stay locked for the whole run, and the using block releases the lock
			// even when Execute() throws.
			using (new ImageDataLock(input, output))
			{
				Execute();
			}

			// Keeps both arguments reachable until the lock has been released, even if Execute()
			// reassigns Input or Output meanwhile.
			GC.KeepAlive(input);
			GC.KeepAlive(output);
		}

		/// <summary>
		/// Verfies the input and throws a <see cref="ProcessingException"/> on error.
		/// </summary>
		/// <param name="input">The input image</param>
		/// <exception cref="ProcessingException">Input is null</exception>
		/// <exception cref="ProcessingException">Input has unsupported pixel type.</exception>
		protected void VerifyInput(Image2d input)
		{
			// Checks the reference passed in rather than the Input property, so the value checked
			// is the value the caller goes on to use.
			if (input == null)
			{
				throw ProcessingExceptionHelper.MissingInput(GetType().Name);
			}
			if (!SupportsInputPixelType(input.PixelType))
			{
				throw ProcessingExceptionHelper.UnsupportedInputPixelType(GetType().Name, input.PixelType);
			}
		}

		/// <summary>
		/// Verfies the input and throws a <see cref="ProcessingException"/> on error.
		/// </summary>
		/// <exception cref="ProcessingException">Input is null</exception>
		/// <exception cref="ProcessingException">Input has unsupported pixel type.</exception>
		[Obsolete("This method cannot guarantee non-null output in a multi-threaded scenario, use VerifyInput(Image2d) instead.")]
		protected void VerifyInput()
		{
			VerifyInput(Input);
		}

		/// <summary>
		/// Verfies the output and throws a <see cref="ProcessingException"/> on error.
		/// </summary>
		/// <param name="input">The input image</param>
		/// <param name="output">The output image</param>
		/// <param name="samePixelType">Is the same pixel type on input/output required?</param>
		/// <param name="sameWidth">Is the same width on input/output required?</param>
		/// <param name="sameHeight">Is the same height on input/output required</param>
		/// <exception cref="ProcessingException">Output is null</exception>
		/// <exception cref="ProcessingException">Output has wrong pixel type</exception>
		/// <exception cref="ProcessingException">Output has wrong X size</exception>
		/// <exception cref="ProcessingException">Output has wrong Y size</exception>
		protected void VerifyOutput(Image2d input, Image2d output, bool samePixelType = false, bool sameWidth = false, bool sameHeight = false)
		{
			// With all flags false, only the null check applies. Checks run in the order pixel
			// type, width, height, and only the first mismatch is reported.
			if (output == null)
			{
				throw ProcessingExceptionHelper.MissingOutput(GetType().Name);
			}
			// Input is read only when one of these flags is set, and it is not null-checked here,
			// so verify it first with VerifyInput.
			if (samePixelType)
			{
				if (output.PixelType != input.PixelType)
				{
					throw ProcessingExceptionHelper.WrongOutputPixelType(GetType().Name, output.PixelType, input.PixelType);
				}
			}
			if (sameWidth)
			{
				if (output.Width != input.Width)
				{
					throw ProcessingExceptionHelper.WrongOutputSize(GetType().Name, ImageDimension.X, output.Width, input.Width);
				}
			}
			if (sameHeight)
			{
				if (output.Height != input.Height)
				{
					throw ProcessingExceptionHelper.WrongOutputSize(GetType().Name, ImageDimension.Y, output.Height, input.Height);
				}
			}
		}

		/// <summary>
		/// Verfies the output and throws a <see cref="ProcessingException"/> on error.
		/// </summary>
		/// <param name="samePixelType">Is the same pixel type on input/output required?</param>
		/// <param name="sameWidth">Is the same width on input/output required?</param>
		/// <param name="sameHeight">Is the same height on input/output required</param>
		/// <exception cref="ProcessingException">Output is null</exception>
		/// <exception cref="ProcessingException">Output has wrong pixel type</exception>
		/// <exception cref="ProcessingException">Output has wrong X size</exception>
		/// <exception cref="ProcessingException">Output has wrong Y size</exception>
		[Obsolete("This method cannot guarantee non-null input, use VerifyOutput(Image2d, Image2d, ...) instead.")]
		protected void VerifyOutput(bool samePixelType = false, bool sameWidth = false, bool sameHeight = false)
		{
			VerifyOutput(Input, Output, samePixelType, sameWidth, sameHeight);
		}
		#endregion
	}
}
