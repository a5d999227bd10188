/*
 * Measures regions of acquired images. ApoTomeBrightnessCalculator has two methods. One averages
 * the 16-bit gray values of the first image inside its ROI, after clipping the ROI to the image.
 * The other takes the same line profile through two images and averages the absolute differences
 * of their samples. ApoTomeSharpnessCalculator takes one profile across its evaluation rectangle,
 * oriented by the grating orientation, and passes it with the grating period to
 * ApoTomeUtilities.ApoTomeSharpnessMeaseure. On missing input or an empty region the methods
 * return false with the out value left at -1.0.
 */
using System;
using System.Linq;
using System.Windows;

using CyriTix;
using Zenlelio.Micro.Analyzing.InteractiveMeasurement;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.Acquisition.Wizards
{
	/// <summary>
	/// Calculate specified apotome brightness value in image area.
	/// </summary>
	public class ApoTomeBrightnessCalculator
	{
		private ImageDocument imageDocument1 = null;
		private ImageDocument imageDocument2 = null;
		private Int32Rect imageRoi;

		/// <summary>
		/// Nothing is checked here. Null documents and empty ROIs are rejected when a measurement
		/// is requested.
		/// </summary>
		public ApoTomeBrightnessCalculator(ImageDocument doc1, ImageDocument doc2, Int32Rect roi)
		{
			this.imageDocument1 = doc1;
			this.imageDocument2 = doc2;
			this.imageRoi = roi;
		}

		public bool GetBrightnessValueDifference(out double brightnessValue)
		{
			// -1.0 is the out value on every failure path below.
			brightnessValue = -1.0;

			if (null == this.imageDocument1)
			{
				return false;
			}
			if (imageRoi.Width < 1 || imageRoi.Height < 1)
			{
				return false;
			}

			ImageAccessor imageAcc = this.imageDocument1.CreateAccessor();
			// centerLength holds the image width (SizeX) and centerLine its height (SizeY).
			// Together they form the image rectangle at origin 0,0.
			int centerLength = imageAcc.Bounds.SizeX;
			int centerLine = imageAcc.Bounds.SizeY;

			Int32Rect rectImage = new Int32Rect(0, 0, centerLength, centerLine);
			// An ROI reaching outside the image is clipped, and the result is stored back into
			// imageRoi, so later calls use the clipped ROI. An ROI entirely outside, or one
			// clipped below 2 pixels on a side, becomes empty and the method returns false.
			if (false == this.InInsideRect(rectImage, this.imageRoi))
			{
				// current selected rect do not fit to current image file
				this.imageRoi = this.AdjustRect(rectImage, this.imageRoi);

				if (this.imageRoi.IsEmpty)
				{
					return false;
				}
			}

			// compute simply avarage from all values
			PixelType pixelType = PixelType.Gray16;
			int xOrg = this.imageRoi.X;
			int yOrg = this.imageRoi.Y;
			int XNum = this.imageRoi.Width;
			int YNum = this.imageRoi.Height;
			int bytesPerPixel = PixelHelper.GetBytesPerPixel(pixelType);
			// Rows are packed without padding. If GetBytesPerPixel returns 2 for Gray16, a 100 x
			// 50 ROI gives a pitch of 200 and a 10000-byte buffer.
			int pitch = bytesPerPixel * XNum;
			int arrLength = pitch * YNum;
			byte[] pixelArray = new byte[arrLength];

			// get the pixel values from the area
			bool success = imageAcc.CopyPixelsToArray(new SubsetBounds(xOrg, yOrg, XNum, YNum), Int32Rect.Empty, pixelArray, pitch,
														0, PixelType.Gray16, new Int32Rect(0, 0, XNum, YNum), Int32Rect.Empty, null, BoundsOrigin.Absolute);
			if (false == success)
			{
				return false;
			}
			
			int byteDiff = PixelHelper.GetBytesPerPixel(pixelType);
			int totalPix = XNum * YNum;
			double doubSum = 0.0;
			int ptr = 0;
			// Each pixel is read as an unsigned 16-bit value and summed in a double. For example,
			// pixels 100, 200, 300 and 400 give 1000 / 4 = 250.
			for (int i = 0; i < totalPix; i++)
			{
				doubSum += BitConverter.ToUInt16(pixelArray, ptr);
				ptr += byteDiff;
			}
			// totalPix is at least 1 because of the size checks above, so the division is defined.
			brightnessValue = doubSum / totalPix;
			
			return true;
		}

		public bool GetBrightnessValueProfile(out double brightnessValue)
		{
			brightnessValue = -1.0;

			if (null == this.imageDocument1 || null == this.imageDocument2)
			{
				return false;
			}
			if (imageRoi.Width < 1 || imageRoi.Height < 1)
			{
				return false;
			}

			LineGraphics profileGraphics1 = new LineGraphics();
			// The profile runs along the longer side of the ROI, through its middle, with a stroke
			// as thick as the shorter side. For example, ROI (10, 20, 100, 40) gives a horizontal
			// line from x 10 to 110 at y 40, with thickness 40. For a square ROI the else branch
			// draws a vertical line.
			if (imageRoi.Width > imageRoi.Height)
			{
				profileGraphics1.X1 = imageRoi.X;
				profileGraphics1.X2 = imageRoi.X + imageRoi.Width;
				profileGraphics1.Y1 = (imageRoi.Y + imageRoi.Height / 2);
				profileGraphics1.Y2 = profileGraphics1.Y1;
				profileGraphics1.StrokeThickness = imageRoi.Height;
			}
			else
			{
				profileGraphics1.Y1 = imageRoi.Y;
				profileGraphics1.Y2 = imageRoi.Y + imageRoi.Height;
				profileGraphics1.X1 = (imageRoi.X + imageRoi.Width / 2);
				profileGraphics1.X2 = profileGraphics1.X1;
				profileGraphics1.StrokeThickness = imageRoi.Width;
			}

			// first graph
			ImageAnalyzer analyzer1 = new ImageAnalyzer();
			// Samples one pixel apart, within the document's bounds. Only the first returned
			// profile is used.
			analyzer1.ImageDocument = this.imageDocument1;
			analyzer1.ProfileGraphicElement = profileGraphics1;
			analyzer1.PixelDistance = 1;

			analyzer1.ImageAccessorBounds = this.imageDocument1.Bounds;
			analyzer1.AnalyzeProfile();

			double[][] profiles = analyzer1.Profiles;
			if (null == profiles || profiles.Length < 1)
			{
				return false;
			}
			double[] gr1 = profiles[0];

			// second graph
			ImageAnalyzer analyzer2 = new ImageAnalyzer();
			analyzer2.ImageDocument = this.imageDocument2;
			// The same line graphic is used for the second image, so the samples of both profiles
			// match index by index.
			analyzer2.ProfileGraphicElement = profileGraphics1;
			analyzer2.PixelDistance = 1;

			analyzer2.ImageAccessorBounds = this.imageDocument2.Bounds;
			analyzer2.AnalyzeProfile();

			double[][] profiles2 = analyzer2.Profiles;
			if (null == profiles2 || profiles2.Length < 1)
			{
				return false;
			}
			double[] gr2 = profiles2[0];

			// find difference between the two graphs
			int imin = gr1.Length;
			// Only the overlapping length of the two profiles is compared.
			if (gr2.Length < imin)
				imin = gr2.Length;

			double sum = 0.0;

			// Mean absolute difference. For example, profiles {10, 20, 30} and {12, 18, 30, 5}
			// compare 3 samples, sum 2 + 2 + 0 = 4, and give about 1.33.
			for (int i = 0; i < imin; i++)
			{
				double diff = (gr1[i] - gr2[i]);
				if (diff >= 0)
				{
					sum += diff;
				}
				else
				{
					sum -= diff;
				}
			}

			brightnessValue = sum / imin;

			return true;
		}

		private Int32Rect AdjustRect(Int32Rect rectImage, Int32Rect rectRoi)
		{
			// Returns Empty when either rectangle is empty or the ROI lies entirely beyond an
			// image edge. An ROI that only touches an edge passes this test, but it ends up with
			// width or height 0 and is rejected below.
			if (rectImage.IsEmpty || rectRoi.IsEmpty ||
				rectRoi.X > rectImage.X + rectImage.Width || rectRoi.X + rectRoi.Width < rectImage.X ||
				rectRoi.Y > rectImage.Y + rectImage.Height || rectRoi.Y + rectRoi.Height < rectImage.Y)
			{
				return Int32Rect.Empty;
			}

			// Fit the ROI into the image. The ROI might be bigger, therefore it will be cut.
			int xLeft = Math.Max(rectRoi.X, rectImage.X);
			int yTop = Math.Max(rectRoi.Y, rectImage.Y);
			int xRight = Math.Min(rectRoi.X + rectRoi.Width, rectImage.X + rectImage.Width);
			int yBottom = Math.Min(rectRoi.Y + rectRoi.Height, rectImage.Y + rectImage.Height);
			// For example, a 100 x 80 image and ROI (90, 70, 20, 20) clip to (90, 70, 10, 10).
			int width = xRight - xLeft;
			int height = yBottom - yTop;

			// A clipped region narrower than 2 pixels on either side is not used.
			if (width < 2 || height < 2)
			{
				return Int32Rect.Empty;
			}

			return new Int32Rect(xLeft, yTop, width, height);
		}
		
		private bool InInsideRect(Int32Rect rectImage, Int32Rect rectRoi)
		{
			if (rectImage.IsEmpty || rectRoi.IsEmpty)
			{
				return false;
			}

			// Edges are inclusive, so an ROI ending exactly at the image edge counts as inside.
			bool inside = ((rectRoi.X >= rectImage.X) &&
							(rectRoi.X + rectRoi.Width <= rectImage.X + rectImage.Width) &&
							(rectRoi.Y >= rectImage.Y) &&
							(rectRoi.Y + rectRoi.Height <= rectImage.Y + rectImage.Height));
			
			return inside;
		}

	}

	/// <summary>
	/// Calculates apotome sharness in a image area.
	/// </summary>
	public class ApoTomeSharpnessCalculator
	{
		private ImageDocument imageDoc = null;
		private Int32Rect evalRect;
		// Observed apotome device.
		private Zenlelio.Micro.Devices.ApoTome.ApoTomeHardware apotomeDevice = null;
		// Used camera.
		private Zenlelio.Micro.Devices.Cameras.Camera cameraDevice = null;
		// Real grating period on the frame on the camera.
		private double gratingPeriod = -1.0;
		private Zenlelio.Micro.ApoTomeGridOrientation effectiveImageGratingOrientation = Zenlelio.Micro.ApoTomeGridOrientation.Horizontal;

		/// <summary>
		/// Stores the inputs unchanged. Validation happens in GetSharpnessValue.
		/// </summary>
		public ApoTomeSharpnessCalculator(ImageDocument imageDoc, Int32Rect evalRect
											, Zenlelio.Micro.Devices.ApoTome.ApoTomeHardware apotomeDevice
											, Zenlelio.Micro.Devices.Cameras.Camera cameraDevice
											, double gratingPeriod
											, Zenlelio.Micro.ApoTomeGridOrientation effectiveImageGratingOrientation)
		{
			this.imageDoc = imageDoc;
			this.evalRect = evalRect;
			this.apotomeDevice = apotomeDevice;
			this.cameraDevice = cameraDevice;
			this.gratingPeriod = gratingPeriod;
			this.effectiveImageGratingOrientation = effectiveImageGratingOrientation;
		}

		public bool GetSharpnessValue(out double sharpnessValue, out double[] profile)
		{
			sharpnessValue = -1.0;
			profile = null;

			// All four inputs must be set, and the grating period must be positive, before a
			// profile is taken.
			if (null == this.imageDoc || null == this.apotomeDevice || null == this.cameraDevice || this.gratingPeriod <= 0.0)
			{
				return false;
			}
			if (this.evalRect.Width < 1 || this.evalRect.Height < 1)
			{
				return false;
			}

			// Profile traverses the evaluation area according to current apotome orientation
			LineGraphics profileGraphics1 = new LineGraphics();
			// With Normal orientation the profile runs vertically through the middle of the
			// rectangle, with the rectangle's width as thickness. Any other orientation gives a
			// horizontal profile with the height as thickness.
			if (this.effectiveImageGratingOrientation == Zenlelio.Micro.ApoTomeGridOrientation.Horizontal)
			{
				profileGraphics1.Y1 = this.evalRect.Y;
				profileGraphics1.Y2 = this.evalRect.Y + this.evalRect.Height;
				profileGraphics1.X1 = (this.evalRect.X + this.evalRect.Width / 2);
				profileGraphics1.X2 = profileGraphics1.X1;
				profileGraphics1.StrokeThickness = this.evalRect.Width;
			}
			else
			{
				profileGraphics1.X1 = this.evalRect.X;
				profileGraphics1.X2 = this.evalRect.X + this.evalRect.Width;
				profileGraphics1.Y1 = (this.evalRect.Y + this.evalRect.Height / 2);
				profileGraphics1.Y2 = profileGraphics1.Y1;
				profileGraphics1.StrokeThickness = this.evalRect.Height;
			}

			// prepare profile analyzer
			ImageAnalyzer analyzer1 = new ImageAnalyzer();
			analyzer1.ImageDocument = this.imageDoc;
			analyzer1.ProfileGraphicElement = profileGraphics1;
			analyzer1.PixelDistance = 1;

			analyzer1.ImageAccessorBounds = this.imageDoc.Bounds;
			analyzer1.AnalyzeProfile();

			double[][] profiles = analyzer1.Profiles;
			if (null == profiles || profiles.Length < 1 || gratingPeriod <= 0.0)
			{
				return false;
			}

			// The raw profile is handed back through profile, so the caller receives it together
			// with the score.
			profile = profiles[0];
			sharpnessValue = Zenlelio.Micro.Devices.ApoTome.ApoTomeUtilities.ApoTomeSharpnessMeaseure(profile, gratingPeriod);

			// A negative score from ApoTomeSharpnessMeaseure is reported as failure. That negative
			// value is still left in sharpnessValue.
			return sharpnessValue >= 0;
		}
	}
}
