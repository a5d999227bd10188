using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing.Primitives
{
	/// <summary>
	/// Provides methods for checking, stripping and calculating borders.
	/// </summary>	
	public partial class FillBorders
	{
		#region fill image data
		/// <summary>
		/// Generates border data in the image buffers after processing.
		/// </summary>
		public static void Execute(Image3dData image, Int32Box copiedBox, Int32Box validBox, bool onlyZ)
		{
			// With onlyZ, the x/y borders of each slice are left untouched and only the front and
			// back slices are generated.
			if (!onlyZ)
			{
				for (int i = 0; i < image.Depth; i++)
				{
					FillBorders.Execute(image.GetImage2dDataSlice(i), copiedBox.BoxSlice, validBox.BoxSlice);
				}
			}

			// Fill up z-borders
			// x,y and z-borders are independent of each other
			// Fill first x,y and y,z back to front: xy(0),yz(0),xy(1)...
			// Than fill 0,z and z,0 back to front. So x-values will be overwritten by y-values.
			// For compatibility with old code, we use the x-value, when copiedBox.X and validBox.Y starts at 0.
			// so x-bavkground should be overwritten by y-background
			int deltaFront = Math.Min(image.TotalDepth - 1, validBox.Z - copiedBox.Z);
			// The distance from the end of the valid region to the end of the copied box, capped
			// at TotalDepth - 1. For example, copied Z 0..9 and valid Z 0..7 give 2.
			int deltaBack = Math.Min(image.TotalDepth - 1, (copiedBox.Z + copiedBox.Depth) - (validBox.Z + validBox.Depth));
			int relativOffsetFront = 0;
			int relativOffsetBack = 0;
			if (deltaFront > 0)
			{
				// Shifts the slice index so that the generated slices line up with the valid data
				// instead of the copied box. With front border 3 and deltaFront 1 this gives 2.
				relativOffsetFront = image.border.front - deltaFront;
			}
			if (deltaBack > 0)
			{
				relativOffsetBack = image.border.back - deltaBack;
				if (GetRequireInsideData(image.border))
				{
					// For modes that need inside data, the back range is capped so that source
					// slices stay inside the allocated stack.
					deltaBack = Math.Min(deltaBack, image.border.front + relativOffsetBack + image.Depth - 1);
				}
			}

			// limit effect of borders to the specified size in front/back
			deltaFront = Math.Min(Math.Max(0, deltaFront), image.border.front);
			// After clamping, both deltas lie in [0, border size]; negative deltas mean nothing is
			// missing on that side.
			deltaBack = Math.Min(Math.Max(0, deltaBack), image.border.back);

			// get the actually used fill values
			float[] fillValues = GetFillValues(image.PixelType, image.border.Mode, image.border.relatedData);

			switch (image.border.Mode)
			{
				case BorderMode.GrayMean:
				case BorderMode.Zero:
				case BorderMode.GrayMax:
					{
						for (int reflectSlice = 1; reflectSlice <= deltaFront; reflectSlice++)
						{
							// Slices with negative indices lie in the front border, counting
							// outward from slice -1.
							Image2dData dstData = image.GetImage2dDataSlice(-reflectSlice - relativOffsetFront);
							FillMem(dstData.GetDataBuffer(), fillValues, dstData.BufferSize, dstData.PixelType);
						}
						// Back border slices start at index Depth, the first one past the data.
						for (int sizeStep = 0, reverseOffset = image.Depth; sizeStep < deltaBack; sizeStep++, reverseOffset++)
						{
							Image2dData dstData = image.GetImage2dDataSlice(reverseOffset + relativOffsetBack);
							FillMem(dstData.GetDataBuffer(), fillValues, dstData.BufferSize, dstData.PixelType);
						}
					}
					break;
				case BorderMode.Reflect:
					{
						for (int reflectSlice = 1; reflectSlice <= deltaFront; reflectSlice++)
						{
							// Mirrors around slice 0 without repeating it: -1 takes 1, -2 takes 2.
							Image2dData srcData = image.GetImage2dDataSlice(reflectSlice - relativOffsetFront);
							Image2dData dstData = image.GetImage2dDataSlice(-reflectSlice - relativOffsetFront);
							CopyPrimitives.Copy(srcData.GetDataBuffer(), dstData.GetDataBuffer(), dstData.BufferSize);
						}
						// Mirrors around slice Depth-1 without repeating it: Depth takes Depth-2,
						// Depth+1 takes Depth-3.
						for (int sizeStep = 0, forwardOffset = image.Depth - 2, reverseOffset = image.Depth; sizeStep < deltaBack; sizeStep++, forwardOffset--, reverseOffset++)
						{
							Image2dData dstData = image.GetImage2dDataSlice(reverseOffset + relativOffsetBack);
							Image2dData srcData = image.GetImage2dDataSlice(forwardOffset + relativOffsetBack);
							CopyPrimitives.Copy(srcData.GetDataBuffer(), dstData.GetDataBuffer(), dstData.BufferSize);
						}
					}
					break;
				case BorderMode.Repeat:
					{
						// The first and last valid slice repeated outward, as the 2D fill does with lines.
						Image2dData firstData = image.GetImage2dDataSlice(0 - relativOffsetFront);
						for (int reflectSlice = 1; reflectSlice <= deltaFront; reflectSlice++)
						{
							Image2dData dstData = image.GetImage2dDataSlice(-reflectSlice - relativOffsetFront);
							CopyPrimitives.Copy(firstData.GetDataBuffer(), dstData.GetDataBuffer(), dstData.BufferSize);
						}
						Image2dData lastData = image.GetImage2dDataSlice((image.Depth - 1) + relativOffsetBack);
						for (int sizeStep = 0, reverseOffset = image.Depth; sizeStep < deltaBack; sizeStep++, reverseOffset++)
						{
							Image2dData dstData = image.GetImage2dDataSlice(reverseOffset + relativOffsetBack);
							CopyPrimitives.Copy(lastData.GetDataBuffer(), dstData.GetDataBuffer(), dstData.BufferSize);
						}
					}
					break;
				case BorderMode.CosineMean:
				case BorderMode.CosineZero:
					{
						// Frame and Data
						Image2dData maskImg = image.GetImage2dDataSlice(0 - relativOffsetFront);

						// Cos-Weight
						float[] cosineWeight = GetCosineBuffer(deltaFront);

						// do it
						for (int reflectSlice = 1; reflectSlice <= deltaFront; reflectSlice++)
						{
							Image2dData dstData = image.GetImage2dDataSlice(-reflectSlice - relativOffsetFront);
							FillBorders.MeanRollMem(
								maskImg.GetDataBuffer(), // src 1
								dstData.GetDataBuffer(), // src 2 and dda
								cosineWeight[(deltaFront - reflectSlice)], // weight factor
								dstData.BufferSize, // size
								image.PixelType, // pFormat
								fillValues); // mean values src 2
						}

						// Frame and Data
						maskImg = image.GetImage2dDataSlice((image.Depth - 1) + relativOffsetBack);

						// Cos-Weight
						float[] cosineWeightBack = GetCosineBuffer(deltaBack);

						// do it
						for (int sizeStep = 1, insideOffset = image.Depth; sizeStep <= deltaBack; sizeStep++, insideOffset++)
						{
							Image2dData dstData = image.GetImage2dDataSlice(insideOffset + relativOffsetBack);
							FillBorders.MeanRollMem(
								maskImg.GetDataBuffer(), // src 1
								dstData.GetDataBuffer(), // src 2 and dda
								cosineWeightBack[(deltaBack - sizeStep)], // weight factor
								dstData.BufferSize, // size
								image.PixelType, // pFormat
								fillValues); // mean values src 2
						}
					}
					break;

				case BorderMode.None:
					// nothing to do
					break;
				default:
					// Continue, ValidData and Periodic also end up here.
					throw new System.ArgumentException("This border mode is not yet implemented");
			}
		}

		/// <summary>
		/// Generates border data in the buffer of a 2d image after copying or processing.
		/// copiedRectangle is the region that the whole buffer (border included) covers, and
		/// validRectangle the region where real data lies, both in the same coordinates; the
		/// columns and rows of the buffer outside the valid region are generated.
		/// </summary>
		public static unsafe void Execute(Image2dData image, Int32Rect copiedRectangle, Int32Rect validRectangle)
		{
			if (image.dataLines == IntPtr.Zero || image.border.Mode == BorderMode.None)
			{
				return;
			}

			int totalWidth = image.TotalWidth;
			int totalHeight = image.TotalHeight;
			int bytesPerPixel = image.GetBytesPerPixel();

			// Valid columns and rows, in buffer positions (0 is the first border column / line).
			int validLeft = Math.Min(Math.Max(0, validRectangle.X - copiedRectangle.X), totalWidth);
			int validRight = Math.Min(Math.Max(0, validRectangle.X + validRectangle.Width - copiedRectangle.X), totalWidth);
			int validTop = Math.Min(Math.Max(0, validRectangle.Y - copiedRectangle.Y), totalHeight);
			int validBottom = Math.Min(Math.Max(0, validRectangle.Y + validRectangle.Height - copiedRectangle.Y), totalHeight);
			if (validRight <= validLeft || validBottom <= validTop)
			{
				return;
			}

			int deltaLeft = validLeft;
			int deltaRight = totalWidth - validRight;
			int deltaTop = validTop;
			int deltaBottom = totalHeight - validBottom;
			if (deltaLeft == 0 && deltaRight == 0 && deltaTop == 0 && deltaBottom == 0)
			{
				return;
			}

			byte** lines = (byte**)image.dataLines;
			int lineOffset = -image.border.top;
			int pixelOffset = -image.border.left * bytesPerPixel;
			float[] fillValues = GetFillValues(image.PixelType, image.border.Mode, image.border.relatedData);

			switch (image.border.Mode)
			{
				case BorderMode.GrayMean:
				case BorderMode.Zero:
				case BorderMode.GrayMax:
					{
						// x-borders of the valid lines, then the whole lines above and below.
						for (int y = validTop; y < validBottom; y++)
						{
							byte* line = lines[y + lineOffset] + pixelOffset;
							FillMem(line, fillValues, deltaLeft, image.PixelType);
							FillMem(line + validRight * bytesPerPixel, fillValues, deltaRight, image.PixelType);
						}
						for (int y = 0; y < validTop; y++)
						{
							FillMem(lines[y + lineOffset] + pixelOffset, fillValues, totalWidth, image.PixelType);
						}
						for (int y = validBottom; y < totalHeight; y++)
						{
							FillMem(lines[y + lineOffset] + pixelOffset, fillValues, totalWidth, image.PixelType);
						}
					}
					break;
				case BorderMode.Reflect:
					{
						// Mirrors around the first and last valid column / line without repeating it.
						for (int y = validTop; y < validBottom; y++)
						{
							byte* line = lines[y + lineOffset] + pixelOffset;
							for (int x = 0; x < validLeft; x++)
							{
								int source = Math.Min(validLeft + (validLeft - x), validRight - 1);
								CopyPrimitives.Copy(line + source * bytesPerPixel, line + x * bytesPerPixel, bytesPerPixel);
							}
							for (int x = validRight; x < totalWidth; x++)
							{
								int source = Math.Max(validRight - 2 - (x - validRight), validLeft);
								CopyPrimitives.Copy(line + source * bytesPerPixel, line + x * bytesPerPixel, bytesPerPixel);
							}
						}
						int lineBytes = totalWidth * bytesPerPixel;
						for (int y = 0; y < validTop; y++)
						{
							int source = Math.Min(validTop + (validTop - y), validBottom - 1);
							CopyPrimitives.Copy(lines[source + lineOffset] + pixelOffset, lines[y + lineOffset] + pixelOffset, lineBytes);
						}
						for (int y = validBottom; y < totalHeight; y++)
						{
							int source = Math.Max(validBottom - 2 - (y - validBottom), validTop);
							CopyPrimitives.Copy(lines[source + lineOffset] + pixelOffset, lines[y + lineOffset] + pixelOffset, lineBytes);
						}
					}
					break;
				case BorderMode.Repeat:
					{
						// Follows the standard definition (edge replication): the first and last valid column / line repeated outward.
						for (int y = validTop; y < validBottom; y++)
						{
							byte* line = lines[y + lineOffset] + pixelOffset;
							for (int x = 0; x < validLeft; x++)
							{
								CopyPrimitives.Copy(line + validLeft * bytesPerPixel, line + x * bytesPerPixel, bytesPerPixel);
							}
							for (int x = validRight; x < totalWidth; x++)
							{
								CopyPrimitives.Copy(line + (validRight - 1) * bytesPerPixel, line + x * bytesPerPixel, bytesPerPixel);
							}
						}
						int lineBytes = totalWidth * bytesPerPixel;
						for (int y = 0; y < validTop; y++)
						{
							CopyPrimitives.Copy(lines[validTop + lineOffset] + pixelOffset, lines[y + lineOffset] + pixelOffset, lineBytes);
						}
						for (int y = validBottom; y < totalHeight; y++)
						{
							CopyPrimitives.Copy(lines[validBottom - 1 + lineOffset] + pixelOffset, lines[y + lineOffset] + pixelOffset, lineBytes);
						}
					}
					break;
				case BorderMode.CosineMean:
				case BorderMode.CosineZero:
					{
						// Rolls from the edge pixel (weight 1 next to the data) to the fill value.
						float[] weightLeft = GetCosineBuffer(deltaLeft);
						float[] weightRight = GetCosineBuffer(deltaRight);
						for (int y = validTop; y < validBottom; y++)
						{
							byte* line = lines[y + lineOffset] + pixelOffset;
							for (int step = 1; step <= deltaLeft; step++)
							{
								MeanRollMem(line + validLeft * bytesPerPixel, line + (validLeft - step) * bytesPerPixel,
									weightLeft[deltaLeft - step], 1, image.PixelType, fillValues);
							}
							for (int step = 1; step <= deltaRight; step++)
							{
								MeanRollMem(line + (validRight - 1) * bytesPerPixel, line + (validRight - 1 + step) * bytesPerPixel,
									weightRight[deltaRight - step], 1, image.PixelType, fillValues);
							}
						}
						float[] weightTop = GetCosineBuffer(deltaTop);
						float[] weightBottom = GetCosineBuffer(deltaBottom);
						for (int step = 1; step <= deltaTop; step++)
						{
							MeanRollMem(lines[validTop + lineOffset] + pixelOffset, lines[validTop - step + lineOffset] + pixelOffset,
								weightTop[deltaTop - step], totalWidth, image.PixelType, fillValues);
						}
						for (int step = 1; step <= deltaBottom; step++)
						{
							MeanRollMem(lines[validBottom - 1 + lineOffset] + pixelOffset, lines[validBottom - 1 + step + lineOffset] + pixelOffset,
								weightBottom[deltaBottom - step], totalWidth, image.PixelType, fillValues);
						}
					}
					break;
				default:
					// Continue, ValidData and Periodic also end up here.
					throw new System.ArgumentException("This border mode is not yet implemented");
			}
		}
		#endregion
		#region check and strip borders
		/// <summary>
		/// Checks the border specification against the related image region and throws when they conflict.
		/// </summary>
		public static void CheckBorder(Image3dBorder border, Int32Box copiedBox, Int32Box validBox)
		{
			// If border is empty, there is nothing to check
			if (border.IsEmpty)
			{
				return;
			}
			// Reflect checks the z extent too. Every other mode only checks its 2D slice settings,
			// with empty rectangles, because only Reflect uses them.
			if (border.Mode == BorderMode.Reflect)
			{
				RequireEnoughDataForReflectiveBorder(border, copiedBox, validBox);
			}
			else
			{
				CheckBorder(border.BorderSlice, Int32Rect.Empty, Int32Rect.Empty);
			}
		}

		/// <summary>
		/// Checks the border specification against the related image region and throws when they conflict.
		/// </summary>
		public static void CheckBorder(Image2dBorder border, Int32Rect copiedRectangle, Int32Rect validRectangle)
		{
			// If border is empty, there is nothing to check
			if (border.IsEmpty)
			{
				return;
			}

			switch (border.Mode)
			{
				case BorderMode.Reflect:
					RequireEnoughDataForReflectiveBorder(border, copiedRectangle, validRectangle);
					break;
				case BorderMode.GrayMean:
				case BorderMode.CosineMean:
					// The mean modes need statistics in RelatedData to get their fill values.
					RequireStatisticsData(border.RelatedData);
					break;
				case BorderMode.Continue:
				case BorderMode.ValidData:
				case BorderMode.Periodic:
					{
						string message = string.Format("Border mode {0} has not been implemented, yet.", border.Mode);
						throw new NotImplementedException(message);
					}
				default:
					{
						string message = string.Format("Unknown border mode: {0}", border.Mode);
						throw new ArgumentOutOfRangeException("border", message);
					}
				// This case is listed after default, but a switch matches by value, not by order,
				// so these modes still reach this case.
				case BorderMode.None:
				case BorderMode.Zero:
				case BorderMode.GrayMax:
				case BorderMode.CosineZero:
				case BorderMode.Repeat:
					// Nothing to check
					break;
			}
		}

		/// <summary>
		/// Creates a modified copy of the passed border specification.
		/// </summary>
		/// <returns>the modified border specification</returns>
		public static Image2dBorder GetModifiedBorder(Image2dBorder border, Int32Rect copiedRectangle, Int32Rect validRectangle)
		{
			// When not a mode like reflect is used, leave it as it is.
			if (!GetRequireInsideData(border))
			{
				return border;
			}

			// Clone the passed border object
			Image2dBorder modifiedBorder = border;

			// construct a rectangle describing the full image 
			Int32Rect imageRectangle = new Int32Rect(
			copiedRectangle.X - border.Left,
			copiedRectangle.Y - border.Top,
			copiedRectangle.Width + border.TotalWidth,
			copiedRectangle.Height + border.TotalHeight);

			// Calculate distances between the image border and the edge of the valid data region
			// when the distance is 0, no elements are missing. 
			int deltaLeft = Math.Min(imageRectangle.Width - 1, validRectangle.X - imageRectangle.X);
			int deltaTop = Math.Min(imageRectangle.Height - 1, validRectangle.Y - imageRectangle.Y);
			// Unlike the left side, validRectangle.Width is used here as an absolute end
			// coordinate, not as an extent from X.
			int deltaRight = (imageRectangle.X + imageRectangle.Width) - validRectangle.Width;
			int deltaBottom = (imageRectangle.Y + imageRectangle.Height) - validRectangle.Height;

			// Only a missing range at least as wide as the copied data counts; it is then reduced
			// by Width - 1.
			if (deltaLeft < copiedRectangle.Width)
			{
				deltaLeft = 0;
			}
			else
			{
				deltaLeft = deltaLeft - (copiedRectangle.Width - 1);
			}
			if (deltaRight <= copiedRectangle.Width + border.TotalWidth - deltaRight)
			{
				deltaRight = 0;
			}
			else
			{
				deltaRight = deltaRight - (copiedRectangle.Width - 1);
			}

			if (deltaTop < copiedRectangle.Height)
			{
				deltaTop = 0;
			}
			else
			{
				deltaTop = deltaTop - (copiedRectangle.Height - 1);
			}
			if (deltaBottom <= copiedRectangle.Height + border.TotalHeight - deltaBottom)
			{
				deltaBottom = 0;
			}
			else
			{
				deltaBottom = deltaBottom - (copiedRectangle.Height - 1);
			}
			// Missing data on one side is added to the opposite border. Right and bottom deltas go
			// to left and top, and the reverse.
			modifiedBorder.left += deltaRight;
			modifiedBorder.top += deltaBottom;
			modifiedBorder.right += deltaLeft;
			modifiedBorder.bottom += deltaTop;

			return modifiedBorder;
		}

		public static Image3dBorder GetModifiedBorder(Image3dBorder border, Int32Box copiedBox, Int32Box validBox, bool onlyZ)
		{
			// When not a mode like reflect is used, leave it as it is
			// (Note: this is a copy by value)
			if (!GetRequireInsideData(border))
			{
				return border;
			}

			// Clone the passed border object
			Image3dBorder modifiedBorder = border;

			if (!onlyZ)
			{
				// Construct a new Image2dBorder structure an let it be cropped by
				// its specialized sibling
				Image2dBorder modifiedBorderSlice = FillBorders.GetModifiedBorder(border.BorderSlice, copiedBox.BoxSlice, validBox.BoxSlice);
				// The z borders keep the original border values here; the z deltas are added
				// below.
				modifiedBorder = new Image3dBorder(modifiedBorderSlice.left, modifiedBorderSlice.top, border.front, modifiedBorderSlice.right, modifiedBorderSlice.bottom, border.back);
			}

			// z-values
			int backImageBorder = copiedBox.Z - border.front;
			int backImageHeight = copiedBox.Depth + border.TotalDepth;
			int deltaFront = Math.Min(backImageHeight - 1, validBox.Z - backImageBorder);
			int deltaBack = (backImageBorder + backImageHeight) - validBox.Depth;

			if (deltaFront < copiedBox.Depth)
			{
				deltaFront = 0;
			}
			else
			{
				deltaFront = deltaFront - (copiedBox.Depth - 1);
			}
			if (deltaBack <= copiedBox.Depth + border.TotalDepth - deltaBack)
			{
				deltaBack = 0;
			}
			else
			{
				deltaBack = deltaBack - (copiedBox.Depth - 1);
			}
			// As in 2D, the front and back deltas are swapped onto the opposite borders.
			modifiedBorder.front += deltaBack;
			modifiedBorder.back += deltaFront;

			return modifiedBorder;
		}

		/// <summary>
		/// Determines whether the specified border mode requires inside data (pixels that are already there in the image border).
		/// </summary>
		public static bool GetRequireInsideData(object border)
		{
			BorderMode mode = BorderMode.None;
			// Any object that is neither border type gets mode None, so the result is false.
			if (border is Image2dBorder)
			{
				mode = ((Image2dBorder)border).Mode;
			}
			else if (border is Image3dBorder)
			{
				mode = ((Image3dBorder)border).Mode;
			}

			switch (mode)
			{
				case BorderMode.Reflect:
				case BorderMode.Repeat:
				case BorderMode.Continue:
				case BorderMode.Periodic:
					return true;
				default:
					return false;
			}
		}

		public static Image2dBorder StripBorder(Image2dBorder border, Int32Rect copiedRect, Int32Rect validRect)
		{
			// With UseAsMargin, a side is zeroed wherever the copied region does not touch the
			// edge of the valid region, since real data lies there.
			if (border.UseAsMargin)
			{
				if (copiedRect.X > 0)
				{
					border.Left = 0;
				}
				if (copiedRect.Y > 0)
				{
					border.Top = 0;
				}
				if (copiedRect.X + copiedRect.Width < validRect.Width)
				{
					border.Right = 0;
				}
				if (copiedRect.Y + copiedRect.Height < validRect.Height)
				{
					border.Bottom = 0;
				}
			}
			return border;
		}

		public static Image3dBorder StripBorder(Image3dBorder border, Int32Box copiedBox, Int32Box validBox)
		{
			if (border.UseAsMargin)
			{
				if (copiedBox.X > 0)
				{
					border.Left = 0;
				}
				if (copiedBox.Y > 0)
				{
					border.Top = 0;
				}
				if (copiedBox.Z > 0)
				{
					border.Front = 0;
				}

				if (copiedBox.X + copiedBox.Width < validBox.Width)
				{
					border.Right = 0;
				}
				if (copiedBox.Y + copiedBox.Height < validBox.Height)
				{
					border.Bottom = 0;
				}
				if (copiedBox.Z + copiedBox.Depth < validBox.Depth)
				{
					border.Back = 0;
				}
			}

			return border;
		}
		#endregion
		#region handle data

		private unsafe static void MeanRollMem(IntPtr pSrc, IntPtr pDst, float Val, int size, PixelType pixelType, float[] mean)
		{
			// size is in bytes and is turned into a pixel count. The pointer overloads are part of
			// this partial class.
			MeanRollMem((byte*)pSrc, (byte*)pDst, Val, size / PixelHelper.GetBytesPerPixel(pixelType), pixelType, mean);
		}

		private unsafe static void FillMem(IntPtr pDst, float[] val, int size, PixelType pixelType)
		{
			FillMem((byte*)pDst, val, size / PixelHelper.GetBytesPerPixel(pixelType), pixelType);
		}


		/// <summary>
		/// Writes the fill values to count pixels: component c of each pixel gets val[c].
		/// </summary>
		private unsafe static void FillMem(byte* pDst, float[] val, int count, PixelType pixelType)
		{
			int elements = count * GetElementCount(pixelType);
			int elementsPerPixel = GetElementCount(pixelType);
			for (int i = 0; i < elements; i++)
			{
				SetElement(pDst, i, pixelType, GetComponentValue(val, i % elementsPerPixel));
			}
		}

		/// <summary>
		/// Mixes count pixels: pDst = Val * pSrc + (1 - Val) * mean, component by component.
		/// </summary>
		private unsafe static void MeanRollMem(byte* pSrc, byte* pDst, float Val, int count, PixelType pixelType, float[] mean)
		{
			int elementsPerPixel = GetElementCount(pixelType);
			int elements = count * elementsPerPixel;
			for (int i = 0; i < elements; i++)
			{
				float value = Val * GetElement(pSrc, i, pixelType) + (1.0f - Val) * GetComponentValue(mean, i % elementsPerPixel);
				SetElement(pDst, i, pixelType, value);
			}
		}

		private static float GetComponentValue(float[] values, int component)
		{
			return component < values.Length ? values[component] : values[values.Length - 1];
		}

		private static int GetElementSize(PixelType pixelType)
		{
			switch (pixelType)
			{
				case PixelType.Gray8:
				case PixelType.Bgr24:
				case PixelType.Bgra32:
					return 1;
				case PixelType.Gray16:
				case PixelType.Bgr48:
					return 2;
				default:
					return 4;
			}
		}

		private static int GetElementCount(PixelType pixelType)
		{
			return PixelHelper.GetBytesPerPixel(pixelType) / GetElementSize(pixelType);
		}

		private unsafe static float GetElement(byte* p, int index, PixelType pixelType)
		{
			switch (GetElementSize(pixelType))
			{
				case 1:
					return p[index];
				case 2:
					return ((ushort*)p)[index];
				default:
					return ((float*)p)[index];
			}
		}

		private unsafe static void SetElement(byte* p, int index, PixelType pixelType, float value)
		{
			switch (GetElementSize(pixelType))
			{
				case 1:
					p[index] = (byte)Math.Min(byte.MaxValue, Math.Max(0, Math.Round(value)));
					break;
				case 2:
					((ushort*)p)[index] = (ushort)Math.Min(ushort.MaxValue, Math.Max(0, Math.Round(value)));
					break;
				default:
					((float*)p)[index] = value;
					break;
			}
		}

		private static float[] GetMaxValues(PixelType pixelType)
		{
			int pixelSize = PixelHelper.GetComponentCount(pixelType);
			float[] maxValues = new float[pixelSize];
			for (int i = 0; i < pixelSize; i++)
			{
				// Each component gets the same maximum value of the pixel type.
				maxValues[i] = (float)PixelHelper.GetMaxValue(pixelType);
			}
			return maxValues;
		}

		private static float[] GetCosineBuffer(int size)
		{
			float[] buffer = new float[size];

			if (size == 0)
			{
				return buffer;
			}

			double phi;
			double step = 1.0D / size;
			phi = step;

			for (int i = 0; i < size; i++)
			{
				// This is a raised cosine (1 - cos(pi*phi))/2 with phi = (i+1)/size, rising to 1
				// at the last index. With size 2 it gives 0.5 and 1.
				buffer[i] = (float)(0.5D * (1.0D + Math.Cos(Math.PI * phi + Math.PI)));
				phi = phi + step;
			}

			return buffer;
		}

		private static float[] GetFillValues(PixelType pixelType, BorderMode borderMode, object statistics)
		{
			// Six zero floats are the default fill. Zero and CosineZero use this, and so does a
			// statistics type that is not recognised.
			float[] values = new float[6];
			float[] fillValues = values;

			switch (borderMode)
			{
				case BorderMode.GrayMax:
					fillValues = GetMaxValues(pixelType);
					break;
				case BorderMode.GrayMean:
				case BorderMode.CosineMean:
					// statistics must not be null here. CheckBorder rejects a null RelatedData for
					// the mean modes.
					Type type = statistics.GetType();
					if (type == typeof(HistogramCollection))
					{
						HistogramCollection channelStatistics = statistics as HistogramCollection;
						if (channelStatistics != null && channelStatistics.Count > 0)
						{
							float[] channelMeans = new float[channelStatistics.Count];
							for (int c = 0; c < channelStatistics.Count; c++)
							{
								channelMeans[c] = (float)(channelStatistics[c].Mean);
							}
							// More than six histogram channels would overflow the six-element fill
							// array.
							Array.Copy(channelMeans, fillValues, channelMeans.Length);
						}
					}
					else if (type == typeof(double))
					{
						TypeConverter converter = TypeDescriptor.GetConverter(typeof(float));
						fillValues[0] = (float)converter.ConvertTo(statistics, typeof(float));
					}
					else if (type == typeof(double[]))
					{
						TypeConverter converter = TypeDescriptor.GetConverter(typeof(float));
						TypeConverter.StandardValuesCollection standardValue = new TypeConverter.StandardValuesCollection(statistics as ICollection);
						for (int c = 0; c < standardValue.Count; c++)
						{
							fillValues[c] = (float)converter.ConvertTo(standardValue[c], typeof(float));
						}
					}
					break;
			}
			return fillValues;
		}
		#endregion
		#region preparation test
		/// <summary>
		/// Requires enough data for reflect border.
		/// </summary>
		/// <param name="border">The border.</param>
		/// <param name="copiedBox">The copied box.</param>
		/// <param name="validBox">The valid box.</param>
		/// <exception cref="System.InvalidOperationException"></exception>
		private static void RequireEnoughDataForReflectiveBorder(Image3dBorder border,
			Int32Box copiedBox, Int32Box validBox)
		{
			// check the 2d surface of xy front and back
			RequireEnoughDataForReflectiveBorder(border.BorderSlice,
				new Int32Rect(copiedBox.X, copiedBox.Y, copiedBox.Width, copiedBox.Height),
				new Int32Rect(validBox.X, validBox.Y, validBox.Width, validBox.Height));

			// check the z-part xy front and back
			int backImageBorder = copiedBox.Z - border.front;
			int validWidth = validBox.Z + validBox.Depth;
			// The front border may reach at most validWidth - 1 before coordinate 0, so the mirror
			// source stays inside the valid data.
			if (-backImageBorder >= validWidth)
			{
				throw NotEnoughDataForReflectBorder("front");
			}

			int backImageHeight = copiedBox.Z + copiedBox.Depth + border.back;
			// The back border has to end before twice the valid end, which is the farthest point a
			// single mirror can reach.
			if (backImageHeight >= 2 * validWidth)
			{
				throw NotEnoughDataForReflectBorder("back");
			}
		}

		/// <summary>
		/// Requires enough data for reflect border.
		/// </summary>
		/// <param name="border">The border.</param>
		/// <param name="copiedRectangle">The copied rectangle.</param>
		/// <param name="validRectangle">The valid rectangle.</param>
		/// <exception cref="System.InvalidOperationException"></exception>
		private static void RequireEnoughDataForReflectiveBorder(Image2dBorder border,
			Int32Rect copiedRectangle, Int32Rect validRectangle)
		{
			int backImageBorder = copiedRectangle.X - border.left;
			int validWidth = validRectangle.X + validRectangle.Width;
			if (-backImageBorder >= validWidth)
			{
				throw NotEnoughDataForReflectBorder("left");
			}

			// The names are reused from the z check; here they hold the right end of the padded
			// extent.
			int backImageHeight = copiedRectangle.X + copiedRectangle.Width + border.right;
			if (backImageHeight >= 2 * validWidth)
			{
				throw NotEnoughDataForReflectBorder("right");
			}

			backImageBorder = copiedRectangle.Y - border.top;
			validWidth = validRectangle.Y + validRectangle.Height;
			if (-backImageBorder >= validWidth)
			{
				throw NotEnoughDataForReflectBorder("top");
			}

			backImageHeight = copiedRectangle.Y + copiedRectangle.Height + border.bottom;
			if (backImageHeight >= 2 * validWidth)
			{
				throw NotEnoughDataForReflectBorder("bottom");
			}
		}

		private static InvalidOperationException NotEnoughDataForReflectBorder(string side)
		{
			return new InvalidOperationException(string.Format(
				"Not enough data for the {0} border. " +
				"Reflect borders must be smaller than the valid region.", side));
		}

		private static void RequireStatisticsData(object relatedData)
		{
			bool required = false;
			if (relatedData != null)
			{
				Type type = relatedData.GetType();
				// Only the exact types HistogramCollection, double and double[] pass; derived
				// types fail this check.
				if (type == typeof(HistogramCollection)
					|| type == typeof(double)
					|| type == typeof(double[]))
				{
					required = true;
				}
			}
			if (!required)
			{
				throw new InvalidOperationException("You must set relatedData to the histogram of the "
					+ "source image (e. g. ImageAccessor.GetHistogram()).");
			}
		}
		#endregion
	}
}
