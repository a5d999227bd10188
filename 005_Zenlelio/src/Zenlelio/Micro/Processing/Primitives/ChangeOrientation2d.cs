using CyriTix;
using CyriTix.Primitives;
using System.Windows.Interop;

namespace Zenlelio.Micro.Processing.Primitives
{
	using System;
	using Imaging;
	using Imaging.Primitives;
	using Diagnostics;

	/// <summary>
	/// Changes the orientation of an <see cref="Image2d"/>.
	/// </summary>
	public partial class ChangeOrientation2d : ImageProcessingPrimitive2d1In1Out
	{
		private static ILog2 log = Log4NetWrapper.GetLogger(typeof(ChangeOrientation2d));

		#region methods
		/// <summary>
		/// Gets a value whether one or more pixel types are supported by the specific <see cref="ImageProcessingPrimitive"/>/>.
		/// </summary>
		/// <param name="pixelType">Pixel type to check</param>
		/// <returns><c>true</c> if the pixel type is supported, otherwise <c>false</c></returns>
		public override bool SupportsInputPixelType(PixelType pixelType)
		{
			switch (pixelType)
			{
				case PixelType.Gray8:
				case PixelType.Gray16:
				case PixelType.Gray32Float:
				case PixelType.Bgr24:
				case PixelType.Bgr48:
				case PixelType.Bgr96Float:
				case PixelType.Bgra32:
					return true;
				default:
					return false;
			}

		}
		#endregion

		#region properties

		private bool useParallelProcessing = true;

		/// <summary>
		/// If true, turns on parallel processing for this primitive. Defaults to true.
		/// </summary>
		public bool UseParallelProcessing
		{
			get { return useParallelProcessing; }
			set { useParallelProcessing = value; }
		}

		private ImageOrientation currentOrientation;

		private ImageOrientation newOrientation;

		private bool wasInPlace;

		/// <summary>
		/// If true then the imageOrientation was already the desired orientation.
		/// </summary>
		public bool WasInPlace
		{
			get { return wasInPlace; }
			set { wasInPlace = value; } 
		}

		/// <summary>
		/// Current orientation of the image (input).
		/// </summary>
		public ImageOrientation CurrentOrientation
		{
			get { return currentOrientation; }
			set { currentOrientation = value; } 
		}

		/// <summary>
		/// Desired orientation of the image (output).
		/// </summary>
		public ImageOrientation NewOrientation
		{
			get { return newOrientation; }
			set { newOrientation = value; } 
		}
		#endregion

		#region process

		/// <summary>
		/// Implements the <see cref = "OperationProcess.Execute" /> method. Changes the orientation of the input image.
		/// </summary>
		public override void Execute()
		{
			// if the orientations are the same the image is already in the desired orientation, we can quit.
			if (newOrientation == currentOrientation)
			{
				// This exit comes before the validity and null checks. Equal orientations
				// therefore succeed even with no Input, and Output is left untouched.
				wasInPlace = true;
				return;
			}

			if (!ImageOrientationHelper.IsImageOrientationValid(newOrientation))
			{
				throw (new Exception("Invalid orientation"));
			}

			if (Input == null)
			{
				throw (new Exception("No input image"));
			}

			// combine transfornations to a single one
			ImageOrientation transformation = ImageOrientationHelper.Combine(newOrientation, ImageOrientationHelper.Inverse(currentOrientation));

			// determine if we need to create a new image or if we have an inplace edit situation
			switch (transformation)
			{
				// These four transformations exchange the axes, so Output is re-initialized with
				// width and height swapped. For example, a 640x480 input gives a 480x640 output.
				case ImageOrientation.Rotate:
				case ImageOrientation.FlipRotate:
				case ImageOrientation.ReverseRotate:
				case ImageOrientation.FlipReverseRotate:
					// in this case we were producing an image of different width/height, we have to create a new image dynamically
					{
						if (Output == null)
						{
							throw (new Exception("No output image"));
						}

						wasInPlace = false;
						Output.Initialize(Input.Height, Input.Width, Input.PixelType);

						// Output is initialized before access begins. Access ends in reverse order
						// even if RealizeOrientation throws.
						Input.BeginAccess();
						Output.BeginAccess();
						try
						{
							RealizeOrientation(transformation);
						}
						finally
						{
							Output.EndAccess();
							Input.EndAccess();
						}
					}
					break;

				// All other transformations keep the size and are written back into Input. Output
				// is neither checked nor changed, and the result is found in Input.
				default:
					// in this case it is possible to write back to the origin image, thus performing an inplace operation
					{
						wasInPlace = true;
						Input.BeginAccess();
						try
						{
							RealizeOrientation(transformation);
						}
						finally
						{
							Input.EndAccess();
						}
					}
					break;
			}
		}

		/// <summary>
		/// Performs the image orientation.
		/// </summary>
		/// <param name="transformation">Determined transformation.</param>
		private void RealizeOrientation(ImageOrientation transformation)
		{
			StopwatchTracer tracer = new StopwatchTracer();
			switch (transformation)
			{
				case ImageOrientation.Flip:
					FlipImage();
					break;

				case ImageOrientation.Reverse:
					ReverseImage();
					break;

				case ImageOrientation.Rotate:
					RotateImageCW();
					break;

				// Compound cases apply their steps in the order written. A mirror and a quarter
				// turn do not commute, so swapping the steps gives a different orientation.
				case ImageOrientation.FlipReverse:
					FlipImage();
					ReverseImage();
					break;

				case ImageOrientation.ReverseRotate:
					ReverseImage();
					RotateImageCW();
					break;

				case ImageOrientation.FlipRotate:
					FlipImage();
					RotateImageCW();
					break;

				case ImageOrientation.FlipReverseRotate:
					// This combination is handled by a single counter-clockwise rotation instead
					// of a flip, a reverse and a rotation in turn.
					RotateImageCCW();
					break;
			}

			// Checked first, so the message is only formatted when debug logging is on.
			if (log.IsDebugEnabled)
				log.Debug(tracer.StopMessage(1, String.Format("{0}.RealizeOrientation", this)));
		}

		#endregion
	}
}
