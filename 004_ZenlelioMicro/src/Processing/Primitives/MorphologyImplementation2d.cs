/*
 * Runs binary and gray morphology on tiled images. The two entry points pick a binary or gray
 * manager by operator name, hand it every setting and the shared MorphologyState, run
 * ApplyOperator and always dispose it. For packed binary lines, Binary2dKernel walks rows y0..y1
 * with a rolling three-line window and computes whole 32-bit words with a 3x3 basic or hit-or-miss
 * structure. When a tile edge is fixed, it then rewrites only the first or last pixel bit, using a
 * structure with the outside row or column removed. StructureHitMiss keeps an element as point
 * indices 0..8 (row = index / 3, column = index % 3, centre 4) and builds the rotated sequences
 * for thinning, pruning and Skiz. StructureBasic maps a small code to a fixed index set.
 */
using System;
using System.Collections.Generic;
using Zenlelio.Micro.Processing;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
	/// <summary>
	/// Class that implements the base behaviour of the image morphology processing operators.
	/// </summary>
	internal
	partial class MorphologyImplementation2d
	{

		private const int WSIZE =  32;	// word size in bits
		private const int WCHUNKS16 = 2;// max. number of 32-bit words per 16-pixel chunk

		/// <summary>
		/// Forwards the trigger only when a callback exists, so callers may pass null when no
		/// per-line callback is wanted.
		/// </summary>
		private static void SetTrigger(LineCallBack callBack, LineCallBack.Trigger trigger)
		{
			if (callBack == null) return;
			callBack.SetTrigger(trigger);
		}
		/// <summary>
		/// Same null-tolerant forwarding as SetTrigger, for the end of an iteration.
		/// </summary>
		private static void FinishIteration(LineCallBack callBack)
		{
			if (callBack == null) return;
			callBack.FinishIteration();
		}

		// Handle errors in illegal arguments or invalid images
		public static void MorphologyError(string reason)
		{
			// Used as a guard by the kernels, so the code after a call, such as loading neighbour
			// lines, never runs with bad input.
			throw new ImageProcessingException("Morphology error: " + reason);
		}

		// *****************************************************************************************
		// Basic Morphological Operators - gray and binary
		// *****************************************************************************************

		// MorphologyError() never returns

		public static void BasicMorphology2d(string morphBasicOperator,
			Image2dData input, Image2dData output, Image2dData auxInput,
			TileContext tileContext,
			bool binary,
			StructureElement structureElement,
			int count,
			bool isLastLeap,
			bool converge,
			ref MorphologyState state,
			int testMode)
		{
			// Declared outside the try so that the finally block can dispose whatever manager was
			// created, even if ApplyOperator throws; it stays null if no manager was built.
			Morph2dManager manager = null;
			try
			{
				// A null tile context or a grid of one tile by one counts as a single image; two
				// tiles in either direction does not.
				bool isSingleImage = (tileContext == null) || (tileContext.CountX <= 1 && tileContext.CountY <= 1);

				// Names are matched exactly and are case-sensitive; an unknown name is not
				// rejected but falls to the default branch, which chooses by the binary flag just
				// like Erode.
				switch (morphBasicOperator)
				{
					case "Erode":
					case "Dilate":
					case "Open":
					case "Close":
						if (binary)
						{
							manager = new Binary2dManager();
						}
						else
						{
							manager = new Gray2dManager();
						}
						break;
					// These always get a gray manager, whatever the binary flag says.
					case "TopHatWhite":
					case "TopHatBlack":
					case "Gradient":
						manager = new Gray2dManager();
						break;
					case "GrayReconstruction":
						manager = new Gray2dManager();
						// Written into the caller's state before State is assigned below, so the
						// manager receives the updated flag; for reconstruction it mirrors
						// converge.
						state.HasActiveTileData = converge;
						break;
					case "UltimateErode":
						manager = new Binary2dManager();
						// Ultimate erosion always starts with the active-tile flag raised,
						// regardless of converge.
						state.HasActiveTileData = true;
						break;
					// The two test variants use a binary manager but leave HasActiveTileData as
					// the caller passed it.
					case "UltimateErodeTest":
						manager = new Binary2dManager();
						break;
					case "UltimateErodeTestOctagon":
						manager = new Binary2dManager();
						break;
					default:
						if (binary)
						{
							manager = new Binary2dManager();
						}
						else
						{
							manager = new Gray2dManager();
						}
						break;
				}
				// Every setting, including the shared state and all three image buffers, is
				// assigned before ApplyOperator runs.
				manager.IsSingleImage = isSingleImage;
				manager.UseBasicStructureElements = true;
				manager.TestMode = testMode;
				manager.Operation = morphBasicOperator;
				manager.StructureElement = structureElement;
				manager.Count = count;
				manager.IsLastLeap = isLastLeap;
				manager.Converge = converge;
				manager.State = state;
				manager.TileContext = tileContext;
				manager.Input = input;
				manager.Output = output;
				manager.AuxiliaryInput = auxInput;

				manager.ApplyOperator();
			}
			catch (Exception x)
			{
				throw x;
			}
			finally
			{
				if (manager != null)
				{
					// Runs on success and on failure, so a manager that was created is always
					// disposed exactly once here.
					manager.Dispose();
				}
			}
		}

		/// <summary>
		/// Binary-only entry point for the special operators; unlike BasicMorphology2d it turns off
		/// the basic structure elements and does not set the test mode, last-leap flag, structure
		/// element or auxiliary input.
		/// </summary>
		public static void SpecialMorphology2d(string morphSpecialOperator,
			Image2dData input, Image2dData output, TileContext tileContext,
			int count, bool converge,
			ref MorphologyState state)
		{
			Binary2dManager manager = null;
			try
			{
				manager = new Binary2dManager();
				manager.IsSingleImage = (tileContext == null) || (tileContext.CountX <= 1 && tileContext.CountY <= 1);
				manager.Operation = morphSpecialOperator;
				manager.UseBasicStructureElements = false;
				manager.Count = count;
				manager.Converge = converge;
				// The flag follows converge and is stored in the caller's state before the manager
				// takes that state.
				state.HasActiveTileData = converge;
				manager.State = state;
				manager.TileContext = tileContext;
				manager.Input = input;
				manager.Output = output;
				manager.ApplyOperator();
			}
			catch (Exception x)
			{
				throw x;
			}
			finally
			{
				if (manager != null)
				{
					manager.Dispose();
				}
			}
		}

		// *****************************************************************************************
		// Auxiliary Operators
		// *****************************************************************************************

		public static void AuxiliaryOperator(string auxOperator, Image2dData input, Image2dData auxInput, Image2dData output)
		{
			// Only Copy and Subtract are handled; Copy ignores auxInput, and any other name does
			// nothing, leaving output untouched.
			switch (auxOperator)
			{
				case "Copy":
					CopyImage(input, output);
					break;
				case "Subtract":
					SubtractImages(input, auxInput, output);
					break;
			}
		}

		public static void UltimateErodeEnterMaxima(Image2dData input, Image2dData output,
			TileContext tileContext, ref MorphologyState state, bool converge)
		{
			// Reads the maxima stored in the shared state for this tile's grid position, so
			// tileContext is dereferenced here and must not be null, unlike in the entry points
			// above.
			List<ushort[]> localMaxima = state.GetMaximumPoints(tileContext.IndexX, tileContext.IndexY);
			// When converging, the maxima go straight into the current output; otherwise the input
			// is copied first and the maxima are entered on top of it.
			if (converge)
			{
				//erosion
				Binary2dManager.UltimateErodeMaximaToOutput(localMaxima, output, true);
			}
			else
			{
				//dilation (condition)
				CopyImage(input, output);
				Binary2dManager.UltimateErodeMaximaToOutput(localMaxima, output, false);
			}
		}

		// *****************************************************************************************
		// Utility functions
		// *****************************************************************************************

		private static PixelType PixelTypeFromPixelTypeInt(PixelTypeInt pixelTypeInt)
		{
			// Gray32Int, Float32Int and PackedBinInt all map to Float32, and any value not listed
			// falls through to Gray8.
			switch (pixelTypeInt)
			{
				case PixelTypeInt.Gray8Int:
					return PixelType.Gray8;
				case PixelTypeInt.Gray16Int:
					return PixelType.Gray16;
				case PixelTypeInt.Gray32Int:
					return PixelType.Gray32Float;
				case PixelTypeInt.Float32Int:
					return PixelType.Gray32Float;
				case PixelTypeInt.PackedBinInt:
					return PixelType.Gray32Float;
			}
			return PixelType.Gray8;
		}

		/// <summary>
		/// Kernel operation for binary operations
		/// </summary>
		private static class Binary2dKernel
		{
			/// <summary>
			/// Apply a basic structure element to an image.
			/// </summary>
			/// <param name="structure">the structure to apply</param>
			/// <param name="dilate">true if to dilate, false if to erode</param>
			/// <param name="descriptor">the image descriptor</param>
			/// <param name="inplines">the neighbouring input lines which included boundary data</param>
			/// <param name="outlines">the output lines that are to be</param>
			/// <param name="y0">the first line</param>
			/// <param name="y1">the last (inclusive) line</param>
			/// <param name="fixedEdges">which edges are fixed</param>
			/// <param name="callBack">call back controller instance if necessary (null if not needed)</param>
			/// <remarks>
			/// It is assumed that the outlines are preset with the copy-line when the edges are active.
			/// Only 16-pixel chunks are used. Gray portion not used.
			/// </remarks>
			public static unsafe void KernelOperatorBinary2d(
				StructureBasic structure, bool dilate,
				PackedLineDescriptor descriptor,
				uint*[] inplines, uint*[] outlines, uint*[] auxlines,
				int y0, int y1,
				bool[] fixedEdges,
				BinaryLineCallBack callBack)
			{

				// At least two lines are needed because the first iteration always loads line y0 +
				// 1 into the window.
				if (y1 == y0)
				{
					MorphologyError("Image height must be greater than 1");
				}
				int fw, fb, lw, lb;
				// fw..lw is the word range processed for every line, and fb and lb select the bit
				// of the first and last pixel inside words fw and lw for the edge corrections.
				descriptor.FirstAndLastWordAndBit(out fw, out fb, out lw, out lb);
				if (callBack != null)
				{
					callBack.SetLineMargins(descriptor);
				}
				// build neighbour line reference array
				NeighbouredInput input = new NeighbouredInput(auxlines);

				// Built once for the inner lines; the first and last lines derive their edge
				// structures from the kernel structure that already lost its top or bottom row.
				StructureBasic firstLeftStructure = structure.RemoveLeft();
				StructureBasic firstRightStructure = structure.RemoveRight();
				StructureBasic kernelStructure = null;

				// The window slots 0, 1 and 2 hold the line above, the current line and the line
				// below; each later step rotates them up and loads only the new lower line.
				for (int iy = y0; iy <= y1; iy++)
				{
					if (iy == y0)
					{
						input.SetLine(1, inplines[y0], descriptor);
						input.SetLine(2, inplines[y0 + 1], descriptor);
						// With a fixed top edge, slot 0 is never loaded, and the top row is
						// dropped from the structure so no point of the row above takes part.
						if (fixedEdges[1] == true)
						{
							kernelStructure = structure.RemoveTop();
						}
						else
						{
							// An open top edge means inplines must hold a valid line at y0 - 1.
							input.SetLine(0, inplines[y0 - 1], descriptor);
							kernelStructure = structure;
						}
					}
					else if (iy == y1)
					{
						// On the last line the window shifts up; the line below is loaded only
						// when the bottom edge is open, which needs a valid line at y1 + 1;
						// otherwise the bottom row is dropped from the structure.
						input.RotateLinesUp();
						if (fixedEdges[3] == true)
						{
							kernelStructure = structure.RemoveBottom();
						}
						else
						{
							input.SetLine(2, inplines[y1 + 1], descriptor);
							kernelStructure = structure;
						}
					}
					else
					{
						input.RotateLinesUp();
						input.SetLine(2, inplines[iy + 1], descriptor);
						kernelStructure = structure;
					}

					// All words fw..lw are computed first, and the edge corrections below then
					// overwrite single bits in the first or last word of this same line.
					uint* outLine = outlines[iy];

					// do inner section
					ApplyKernel(kernelStructure, dilate, fw, lw, input.NeighbourData, outLine);

					// do edges only if it's not possible for noise data to leak into final image - say
					// if the neighbour images are permanent.

					// Left edge
					if (fixedEdges[2] == true)
					{
						// don't try to fix the structure unless it is a top or bottom line - say
						StructureBasic structLeft = (iy > y0 && iy < y1) ? firstLeftStructure : kernelStructure.RemoveLeft();
						// Only bit fb of word fw is replaced, using the structure without its left
						// column and, on the first or last line, also without its top or bottom
						// row. Example: an inner-line erosion with the full square is redone at
						// the first pixel from columns 1 and 2 only.
						CorrectKernel(structLeft, dilate, fw, fb, input.NeighbourData, outLine);
					}

					// Right edge
					if (fixedEdges[0] == true)
					{
						// don't try to fix the structure unless it is a top or bottom line - say
						StructureBasic structRight = (iy > y0 && iy < y1) ? firstRightStructure : kernelStructure.RemoveRight();
						// Same for the last pixel: only bit lb of word lw changes, evaluated
						// without the right column.
						CorrectKernel(structRight, dilate, lw, lb, input.NeighbourData, outLine);
					}

					if (callBack != null)
					{
						uint* inLine = inplines[iy];
						// The callback is called for a line only after its output word range and
						// edge bits are written.
						callBack.DoInOutPair(iy, inLine, outLine);
					}

				}
			}

			/// <summary>
			/// Same line walk as the basic overload, but words are evaluated with a hit-or-miss
			/// structure, and the edge steps also honour the miss flags that row or column removal
			/// may set.
			/// </summary>
			public static unsafe void KernelOperatorBinary2d(
				StructureHitMiss structure,
				PackedLineDescriptor descriptor,
				uint*[] inplines, uint*[] outlines, uint*[] auxlines,
				int y0, int y1,
				bool[] fixedEdges,
				BinaryLineCallBack callBack)
			{

				if (y1 == y0)
				{
					MorphologyError("Image height must be greater than 1");
				}
				int fw, fb, lw, lb;
				descriptor.FirstAndLastWordAndBit(out fw, out fb, out lw, out lb);
				if (callBack != null)
				{
					callBack.SetLineMargins(descriptor);
				}
				// build neighbour line reference array
				NeighbouredInput input = new NeighbouredInput(auxlines);

				StructureHitMiss firstLeftStructure = structure.RemoveLeft();
				StructureHitMiss firstRightStructure = structure.RemoveRight();
				StructureHitMiss kernelStructure = null;

				for (int iy = y0; iy <= y1; iy++)
				{
					if (iy == y0)
					{
						input.SetLine(1, inplines[y0], descriptor);
						input.SetLine(2, inplines[y0 + 1], descriptor);
						if (fixedEdges[1] == true)
						{
							kernelStructure = structure.RemoveTop();
						}
						else
						{
							input.SetLine(0, inplines[y0 - 1], descriptor);
							kernelStructure = structure;
						}
					}
					else if (iy == y1)
					{
						input.RotateLinesUp();
						if (fixedEdges[3] == true)
						{
							kernelStructure = structure.RemoveBottom();
						}
						else
						{
							input.SetLine(2, inplines[y1 + 1], descriptor);
							kernelStructure = structure;
						}
					}
					else
					{
						input.RotateLinesUp();
						input.SetLine(2, inplines[iy + 1], descriptor);
						kernelStructure = structure;
					}

					uint* outLine = outlines[iy];

					// do inner section
					ApplyKernel(kernelStructure, fw, lw, input.NeighbourData, outLine);

					// do edges only if it's not possible for noise data to leak into final image - say
					// if the neighbour images are permanent.

					// Left edge
					if (fixedEdges[2] == true)
					{
						// don't try to fix the structure unless it is a top or bottom line - say
						StructureHitMiss structLeft = (iy > y0 && iy < y1) ? firstLeftStructure : kernelStructure.RemoveLeft();
						// CorrectKernelLeft and CorrectKernelRight may keep the centre bit instead
						// of evaluating the reduced structure.
						CorrectKernelLeft(structLeft, fw, fb, input.NeighbourData, outLine);
					}

					// Right edge
					if (fixedEdges[0] == true)
					{
						// don't try to fix the structure unless it is a top or bottom line - say
						StructureHitMiss structRight = (iy > y0 && iy < y1) ? firstRightStructure : kernelStructure.RemoveRight();
						CorrectKernelRight(structRight, lw, lb, input.NeighbourData, outLine);
					}

					if (callBack != null)
					{
						uint* inLine = inplines[iy];
						callBack.DoInOutPair(iy, inLine, outLine);
					}
				}
			}

			private static unsafe void ApplyKernel(StructureBasic structure, bool dilate,
				int fw, int lw,
				uint*[] neighbourData, uint* resultLine)
			{

				// Dilation ORs and erosion ANDs the words of the active neighbour entries, 32
				// pixels per word; e.g. with indices {3, 4, 5} dilation sets a pixel if any of the
				// three entries has it set, erosion only if all three do.
				int[] active = structure.PointIndices();
				uint result;
				if (dilate)
				{
					for (int i = fw; i <= lw; i++)
					{
						result = 0;
						foreach (int ia in active)
						{
							result = result | neighbourData[ia][i];
						}
						resultLine[i] = result;
					}
				}
				else
				{
					// erode
					for (int i = fw; i <= lw; i++)
					{
						// Erosion starts from all ones, so a structure with no points leaves every
						// bit set, while dilation with no points clears every bit.
						result = ~(0u);
						foreach (int ia in active)
						{
							result = result & neighbourData[ia][i];
						}
						resultLine[i] = result;
					}
				}
			}

			private static unsafe void CorrectKernel(StructureBasic reducedStructure, bool dilate,
				int wordIndex, int bitIndex, uint*[] neighbourData, uint* result)
			{

				// Single-word form of ApplyKernel: the same OR or AND is computed for one word,
				// but only the bit at bitIndex is written, so the other 31 bits keep the values
				// ApplyKernel produced.
				int[] active = reducedStructure.PointIndices();
				uint res;
				if (dilate)
				{
					res = 0;
					foreach (int ia in active)
					{
						res = res | neighbourData[ia][wordIndex];
					}
				}
				else
				{
					// erode
					res = ~(0u);
					foreach (int ia in active)
					{
						res = res & neighbourData[ia][wordIndex];
					}
				}
				CopyBit(bitIndex, res, &result[wordIndex]);
			}

			private static unsafe void ApplyKernel(StructureHitMiss structure,
				int fw, int lw,
				uint*[] neighbourData, uint* resultLine)
			{
				// If dropping the top or bottom row flagged a miss, the structure is not applied
				// to this line at all and every word is copied from the centre entry, index 4.
				if (structure.MissAtEdge[1] || structure.MissAtEdge[3])
				{
					// structures with two rows - e.g. thickening - should not remove image rows "missing" neighbours
					for (int i = fw; i <= lw; i++)
					{
						resultLine[i] = neighbourData[4][i];
					}
					return;
				}
				int[] zeros, ones;
				bool setOnHit;
				structure.ZerosAndOnesAndHit(out zeros, out ones, out setOnHit);
				for (int i = fw; i <= lw; i++)
				{
					// A hit needs every zero-point clear and every one-point set: the OR of the
					// zero-points is inverted, then ANDed with each one-point. Example for
					// Levialdi1, with ones {0, 3, 6} and zeros {2, 5, 8}: a pixel hits when its
					// left column is all set and its right column all clear.
					uint resultZero = 0;
					foreach (int z in zeros)
					{
						resultZero = resultZero | neighbourData[z][i];
					}
					resultZero = ~(resultZero);
					foreach (int o in ones)
					{
						resultZero = resultZero & neighbourData[o][i];
					}
					// the central part of the structure return a result
					if (setOnHit)
					{
						// With setOnHit, a hit sets the pixel and other pixels keep the centre
						// value; without it, a hit clears the pixel. So the first mode can only
						// add pixels and the second can only remove them.
						resultLine[i] = resultZero | neighbourData[4][i];
					}
					else
					{
						resultLine[i] = ~(resultZero) & neighbourData[4][i];
					}
				}
			}

			private static unsafe void CorrectKernelLeft(StructureHitMiss reducedStructure,
				int fw, int fb, uint*[] neighbourData, uint* result)
			{
				// The centre bit is kept unchanged when removing the left column, or an earlier
				// top or bottom removal, flagged a miss.
				if (reducedStructure.MissAtEdge[2]
					|| reducedStructure.MissAtEdge[1]
					|| reducedStructure.MissAtEdge[3])
				{
					// structures with two rows - e.g. thickening - should not
					// remove image rows "missing" neighbours
					CopyBit(fb, neighbourData[4][fw], &result[fw]);
				}
				else
				{
					CorrectKernel(reducedStructure, fw, fb, neighbourData, result);
				}
			}

			private static unsafe void CorrectKernelRight(StructureHitMiss reducedStructure,
				int lw, int lb, uint*[] neighbourData, uint* result)
			{
				// Mirror of CorrectKernelLeft for the last pixel; edge index 0 is the right side.
				if (reducedStructure.MissAtEdge[0]
					|| reducedStructure.MissAtEdge[1]
					|| reducedStructure.MissAtEdge[3])
				{
					// structures with two rows - e.g. thickening - should not remove image rows "missing" neighbours
					CopyBit(lb, neighbourData[4][lw], &result[lw]);
				}
				else
				{
					CorrectKernel(reducedStructure, lw, lb, neighbourData, result);
				}
			}

			private static unsafe void CorrectKernel(StructureHitMiss reducedStructure,
				int wordIndex, int bitIndex, uint*[] neighbourData, uint* result)
			{

				int[] zeros, ones;
				bool setOnHit;
				// Same hit logic as the hit-or-miss ApplyKernel, but for one word, writing back
				// only the bit at bitIndex.
				reducedStructure.ZerosAndOnesAndHit(out zeros, out ones, out setOnHit);
				uint resultZero = 0;
				foreach (int z in zeros)
				{
					resultZero = resultZero | neighbourData[z][wordIndex];
				}
				resultZero = ~(resultZero);
				foreach (int o in ones)
				{
					resultZero = resultZero & neighbourData[o][wordIndex];
				}
				uint res;
				if (setOnHit)
				{
					res = resultZero | neighbourData[4][wordIndex];
				}
				else
				{
					res = ~(resultZero) & neighbourData[4][wordIndex];
				}
				CopyBit(bitIndex, res, &result[wordIndex]);
			}

			private static unsafe void CopyBit(int bitIndex, uint source, uint* destination)
			{
				// Bit index 0 is the most significant bit: bitIndex 0 gives mask 0x80000000 and
				// bitIndex 31 gives 1. The target bit is cleared and then filled from source, so
				// the other bits keep their value.
				uint mask = (uint)(1 << (31 - bitIndex));
				uint inverseMask = ~mask;
				*destination &= inverseMask;
				*destination |= (source & mask);
			}
		}

		/// <summary>
		/// Hit-miss structures
		/// </summary>
		private class StructureHitMiss
		{
			/// <summary>
			/// Each value selects one pair of index and polarity tables in the constructor.
			/// </summary>
			public enum Element
			{
				Levialdi1, Levialdi2, Arcelli1, Arcelli2, Pruning1, Pruning2,
				SkizElS, SkizElD1, SkizElD2, SkizPrune, SkizIsol
			};

			/// <summary>
			/// Levialdi and Arcelli produce thinning sequences (with optional pruning); Skiz
			/// produces a preamble and a first list.
			/// </summary>
			public enum HitMissOperation
			{
				Levialdi, Arcelli, Skiz
			};

			/// <summary>
			/// Point indices in the 3x3 layout that must be clear (pointsZero) or set (pointsOne)
			/// for a hit.
			/// </summary>
			private int[] pointsZero;
			private int[] pointsOne;
			/// <summary>
			/// Decides whether a hit sets the pixel or clears it in the kernels.
			/// </summary>
			private bool setOnHit;

			// some structures require 1 or 3x3 access - i.e. access if an image line is absent.
			// in this case, some structures could apply wrongly - they are corrected.
			private int fixedEdgeMode = -1;
			/// <summary>
			/// Indexed 0 right, 1 top, 2 left, 3 bottom, matching fixedEdges in the kernels;
			/// fixedEdgeMode decides when a removal sets an entry: 1 when zero-points were removed,
			/// 0 when one-points were removed, -1 never.
			/// </summary>
			private bool[] missAtEdge = new bool[4];

			/// <summary>
			/// A polarity of 0 makes the point a zero-point and any other value makes it a
			/// one-point.
			/// </summary>
			public StructureHitMiss(
				Element element,
				bool setOnHit,
				int fixedEdgeMode)
			{
				this.setOnHit = setOnHit;
				this.fixedEdgeMode = fixedEdgeMode;
				switch (element)
				{
					case Element.Levialdi1:
						MakeZerosAndOnes(levialdi1Act, levialdi1Pol);
						break;
					case Element.Levialdi2:
						MakeZerosAndOnes(levialdi2Act, levialdi2Pol);
						break;
					case Element.Arcelli1:
						MakeZerosAndOnes(arcelli1Act, arcelli1Pol);
						break;
					case Element.Arcelli2:
						MakeZerosAndOnes(arcelli2Act, arcelli2Pol);
						break;
					case Element.Pruning1:
						MakeZerosAndOnes(pruning1Act, pruning1Pol);
						break;
					case Element.Pruning2:
						MakeZerosAndOnes(pruning2Act, pruning2Pol);
						break;
					case Element.SkizElS:
						MakeZerosAndOnes(skizElSAct, skizElSPol);
						break;
					case Element.SkizElD1:
						MakeZerosAndOnes(skizElD1Act, skizElD1Pol);
						break;
					case Element.SkizElD2:
						MakeZerosAndOnes(skizElD2Act, skizElD2Pol);
						break;
					case Element.SkizPrune:
						MakeZerosAndOnes(skizPruneAct, skizPrunePol);
						break;
					case Element.SkizIsol:
						MakeZerosAndOnes(skizIsolAct, skizIsolPol);
						break;
				}
			}

			/// <summary>
			/// Leaves both point arrays null; CopyParameters users must fill them.
			/// </summary>
			private StructureHitMiss() { }            // uninitialized for rotation, remove

			/// <summary>
			/// Returns the live array, so writes through it change this structure.
			/// </summary>
			public bool[] MissAtEdge { get { return missAtEdge; } }

			// construct the various sequences necessary for the homotopic thinning / thickening
			public static void MakeSequences(
				HitMissOperation operation, bool pruning, bool axioVisionMode,
				out StructureHitMiss[] preamble, out StructureHitMiss[] first, out StructureHitMiss[] second)
			{
				List<StructureHitMiss> preambleList = new List<StructureHitMiss>();
				List<StructureHitMiss> firstList = new List<StructureHitMiss>();
				List<StructureHitMiss> secondList = new List<StructureHitMiss>();
				// Thinning fills first with eight structures and fills second with eight pruning
				// structures only when pruning is set. Skiz fills preamble with four and first
				// with thirteen and leaves second empty. Any other value returns three empty
				// arrays.
				switch (operation)
				{
					case HitMissOperation.Levialdi:
						MakeThinningSequences(Element.Levialdi1, Element.Levialdi2, pruning, axioVisionMode, ref firstList, ref secondList);
						break;
					case HitMissOperation.Arcelli:
						MakeThinningSequences(Element.Arcelli1, Element.Arcelli2, pruning, axioVisionMode, ref firstList, ref secondList);
						break;
					case HitMissOperation.Skiz:
						MakeSkizSequences(Element.SkizElS, Element.SkizIsol, Element.SkizElD1, Element.SkizElD2, Element.SkizPrune,
							axioVisionMode, ref preambleList, ref firstList);
						break;
				}
				preamble = preambleList.ToArray();
				first = firstList.ToArray();
				second = secondList.ToArray();
			}

			/// <summary>
			/// Each point index p becomes rotationTable[p], e.g. 0 to 6, 1 to 3, 2 to 0, with the
			/// centre 4 unchanged; four calls bring every index back (0, 6, 8, 2, 0), which is why
			/// the builders loop four times. Edge flags and setOnHit are copied unchanged.
			/// </summary>
			public StructureHitMiss Rotate()
			{
				// 1 2 3     7 4 1
				// 4 5 6  =>  8 5 2
				// 7 8 9     9 6 3
				int numZeros = pointsZero.Length;
				int numOnes = pointsOne.Length;
				StructureHitMiss rotated = CopyParameters();
				rotated.pointsZero = new int[numZeros];
				rotated.pointsOne = new int[numOnes];
				for (int i = 0; i < numZeros; i++)
				{
					rotated.pointsZero[i] = rotationTable[pointsZero[i]];
				}
				for (int i = 0; i < numOnes; i++)
				{
					rotated.pointsOne[i] = rotationTable[pointsOne[i]];
				}
				return rotated;
			}

			public void ZerosAndOnesAndHit(out int[] zeros, out int[] ones, out bool setOnHit)
			{
				// Hands out the internal arrays themselves; the kernels only read them.
				zeros = pointsZero;
				ones = pointsOne;
				setOnHit = this.setOnHit;
			}

			public StructureHitMiss RemoveTop()
			{
				// 1 2 3 => 4 5 6
				// 4 5 6    7 8 9
				// 7 8 9
				bool missAtEdge;
				// Removes row 0 and records a miss on edge 1 (top) according to fixedEdgeMode;
				// RemoveBottom, RemoveLeft and RemoveRight do the same for row 2, column 0 and
				// column 2, on edges 3, 2 and 0.
				StructureHitMiss removed = Remove(false, 0, out missAtEdge);
				removed.missAtEdge[1] = missAtEdge;
				return removed;
			}
			public StructureHitMiss RemoveBottom()
			{
				//1 2 3      1 2 3
				//4 5 6 =>   4 5 6
				//7 8 9
				bool missAtEdge;
				StructureHitMiss removed = Remove(false, 2, out missAtEdge);
				removed.missAtEdge[3] = missAtEdge;
				return removed;
			}
			public StructureHitMiss RemoveLeft()
			{
				// 1 2 3     2 3
				// 4 5 6 =>  5 6
				// 7 8 9     8 9
				bool missAtEdge;
				StructureHitMiss removed = Remove(true, 0, out missAtEdge);
				removed.missAtEdge[2] = missAtEdge;
				return removed;
			}
			public StructureHitMiss RemoveRight()
			{
				// 1 2 3     1 2
				// 4 5 6 =>  4 5
				// 7 8 9     7 8
				bool missAtEdge;
				StructureHitMiss removed = Remove(true, 2, out missAtEdge);
				removed.missAtEdge[0] = missAtEdge;
				return removed;
			}

			private static void MakeThinningSequences(
				Element element1, Element element2, bool pruning, bool axioVisionMode,
				ref List<StructureHitMiss> firstList, ref List<StructureHitMiss> secondList)
			{
				// The mode flag selects fixedEdgeMode 0, where removing one-points flags a miss,
				// or 1, where removing zero-points does.
				int fixedEdgeMode = (axioVisionMode) ? 0 : 1;
				// apply the structure 4 times, rotating each time
				StructureHitMiss structureElement1 = new StructureHitMiss(element1, false, fixedEdgeMode);
				StructureHitMiss structureElement2 = new StructureHitMiss(element2, false, fixedEdgeMode);
				// The two elements are interleaved with their rotations: element1, element2, then
				// both turned once more, four times, giving eight entries all with setOnHit false.
				for (int i = 0; i < 4; i++)
				{
					firstList.Add(structureElement1);
					firstList.Add(structureElement2);
					structureElement1 = structureElement1.Rotate();
					structureElement2 = structureElement2.Rotate();
				}
				// pruning if requested
				if (pruning)
				{
					StructureHitMiss structurePruning1 = new StructureHitMiss(Element.Pruning1, false, fixedEdgeMode);
					StructureHitMiss structurePruning2 = new StructureHitMiss(Element.Pruning2, false, fixedEdgeMode);
					for (int i = 0; i < 4; i++)
					{
						secondList.Add(structurePruning1);
						secondList.Add(structurePruning2);
						structurePruning1 = structurePruning1.Rotate();
						structurePruning2 = structurePruning2.Rotate();
					}
				}
			}

			private static void MakeSkizSequences(
				Element skizElS, Element skizIsol, Element skizElD1, Element skizElD2, Element skizPrune, bool axioVisionMode,
				ref List<StructureHitMiss> preambleList, ref List<StructureHitMiss> firstList)
			{
				// The alternative mode here is -1, so row or column removal never flags a miss for
				// Skiz structures.
				int fixedEdgeMode = (axioVisionMode) ? 0 : -1;
				// First two applied before input loop
				StructureHitMiss elSExtremity = new StructureHitMiss(skizElS, true, fixedEdgeMode);
				for (int i = 0; i < 4; i++)
				{
					preambleList.Add(elSExtremity);
					elSExtremity = elSExtremity.Rotate();
				}
				// first receives the isolated-point element, then eight alternating D1 and D2
				// rotations, then four pruning rotations, thirteen entries in this order.
				StructureHitMiss isolatedPoints = new StructureHitMiss(skizIsol, true, fixedEdgeMode);
				firstList.Add(isolatedPoints);
				StructureHitMiss elD1 = new StructureHitMiss(skizElD1, true, fixedEdgeMode);
				StructureHitMiss elD2 = new StructureHitMiss(skizElD2, true, fixedEdgeMode);
				for (int i = 0; i < 4; i++)
				{
					firstList.Add(elD1);
					firstList.Add(elD2);
					elD1 = elD1.Rotate();
					elD2 = elD2.Rotate();
				}
				StructureHitMiss skizPruning = new StructureHitMiss(skizPrune, true, fixedEdgeMode);
				for (int i = 0; i < 4; i++)
				{
					firstList.Add(skizPruning);
					skizPruning = skizPruning.Rotate();
				}
			}

			/// <summary>
			/// With mode 1, the flag is set if any zero-point was removed; with mode 0, if any
			/// one-point was removed; with mode -1, never. Example: Levialdi1 in mode 1 loses zeros
			/// {2, 5, 8} in RemoveRight, so the right edge is marked, while in mode 0 it loses no
			/// one-points and stays unmarked.
			/// </summary>
			private StructureHitMiss Remove(bool column, int select, out bool miss)
			{
				StructureHitMiss removed = CopyParameters();
				miss = false;
				bool hasRemoved;
				removed.pointsZero = RemoveFromArray(pointsZero, column, select, out hasRemoved);
				miss = (hasRemoved && (fixedEdgeMode == 1));
				removed.pointsOne = RemoveFromArray(pointsOne, column, select, out hasRemoved);
				miss = (miss) || (hasRemoved && (fixedEdgeMode == 0));
				return removed;
			}

			private static int[] RemoveFromArray(int[] pointsList, bool column, int select, out bool removed)
			{
				// column compares index % 3 with select and otherwise index / 3; the remaining
				// points keep their order, and removed reports whether anything matched.
				removed = false;
				List<int> removedArray = new List<int>();
				foreach (int check in pointsList)
				{
					if (column)
					{
						if ((check % 3) == select)
						{
							removed = true;
						}
						else
						{
							removedArray.Add(check);
						}
					}
					else
					{
						if ((check / 3) == select)
						{
							removed = true;
						}
						else
						{
							removedArray.Add(check);
						}
					}
				}
				return removedArray.ToArray();
			}

			private StructureHitMiss CopyParameters()
			{
				// Copies setOnHit, fixedEdgeMode and the edge flags but no points; both point
				// arrays must be set by the caller.
				StructureHitMiss removed = new StructureHitMiss();
				removed.setOnHit = setOnHit;
				removed.fixedEdgeMode = fixedEdgeMode;
				for (int i = 0; i < 4; i++)
				{
					removed.missAtEdge[i] = missAtEdge[i];
				}
				return removed;
			}

			private void MakeZerosAndOnes(int[] active, int[] polarity)
			{
				List<int> zeros = new List<int>();
				List<int> ones = new List<int>();
				// active and polarity are read pairwise, so each element's two tables must have
				// the same length.
				for (int i = 0; i < active.Length; i++)
				{
					if (polarity[i] != 0)
					{
						ones.Add(active[i]);
					}
					else
					{
						zeros.Add(active[i]);
					}
				}
				pointsZero = zeros.ToArray();
				pointsOne = ones.ToArray();
			}

			// structure element definitions
			private static readonly int[] identity1Act = { 4 };
			private static readonly int[] identity1Pol = { 0 };
			private static readonly int[] identity2Act = { 4 };
			private static readonly int[] identity2Pol = { 0 };

			/// <summary>
			/// Act lists point indices and Pol marks each one as set (1) or clear (0); e.g.
			/// Levialdi1 asks for column 0 set and column 2 clear, and the other elements follow
			/// the same pattern.
			/// </summary>
			private static readonly int[] levialdi1Act = { 0, 2, 3, 5, 6, 8 };
			private static readonly int[] levialdi1Pol = { 1, 0, 1, 0, 1, 0 };
			private static readonly int[] levialdi2Act = { 1, 2, 3, 5, 7 };
			private static readonly int[] levialdi2Pol = { 0, 0, 1, 0, 1 };

			private static readonly int[] arcelli1Act = { 1, 2, 3, 5, 7 };
			private static readonly int[] arcelli1Pol = { 0, 0, 1, 0, 1 };
			private static readonly int[] arcelli2Act = { 0, 2, 3, 5, 8 };
			private static readonly int[] arcelli2Pol = { 1, 0, 1, 0, 0 };

			private static readonly int[] pruning1Act = { 0, 1, 2, 3, 5, 7 };
			private static readonly int[] pruning1Pol = { 0, 0, 0, 0, 0, 1 };
			private static readonly int[] pruning2Act = { 0, 1, 2, 5, 6, 8 };
			private static readonly int[] pruning2Pol = { 0, 0, 0, 0, 1, 0 };

			private static readonly int[] skizElSAct = { 1, 4, 6, 7, 8 };
			private static readonly int[] skizElSPol = { 1, 0, 0, 0, 0 };
			private static readonly int[] skizElD1Act = { 0, 1, 2, 4, 6, 7, 8 };
			private static readonly int[] skizElD1Pol = { 1, 1, 1, 0, 0, 0, 0 };
			private static readonly int[] skizElD2Act = { 1, 2, 3, 4, 5, 7 };
			private static readonly int[] skizElD2Pol = { 0, 0, 1, 0, 0, 1 };
			private static readonly int[] skizPruneAct = { 1, 3, 4, 5, 7 };
			private static readonly int[] skizPrunePol = { 1, 1, 0, 1, 0 };
			private static readonly int[] skizIsolAct = { 1, 3, 4, 5, 7 };
			private static readonly int[] skizIsolPol = { 1, 1, 0, 1, 1 };

			/// <summary>
			/// Maps each 3x3 index to its position after one quarter turn, as applied by Rotate.
			/// </summary>
			private static readonly int[] rotationTable = { 6, 3, 0, 7, 4, 1, 8, 5, 2 };
		}

		/// <summary>
		/// Support class for the basic structures
		/// </summary>
		private partial class StructureBasic
		{
			/// <summary>
			/// Index set read by the basic kernel's OR and AND loops.
			/// </summary>
			private int[] pointIndices;

			/// <summary>
			/// Create a new structure
			/// </summary>
			/// <param name="structureElementCode">the structure element code</param>
			public StructureBasic(int structureElementCode)
			{
				// Each code picks a fixed set in the same 3x3 layout: 0 the middle row {3, 4, 5},
				// 1 the diagonal {2, 4, 6}, 2 the middle column {1, 4, 7}, 3 the diagonal {0, 4,
				// 8}, 4 the cross and 5 the full square. A negative code leaves pointIndices null,
				// and a code above 5 throws IndexOutOfRangeException.
				int[] left = { 3, 4, 5 };
				int[] top = { 1, 4, 7 };
				int[] right = { 2, 4, 6 };
				int[] bottom = { 1, 3, 4, 5, 7 };
				int[] all = { 0, 1, 2, 3, 4, 5, 6, 7, 8 };
				int[][] refs = { left, right, top, new int[] { 0, 4, 8 }, bottom, all };
				pointIndices = (structureElementCode < 0) ? null : refs[structureElementCode];
			}

			private StructureBasic() { }			// for right / bottom, and rotated.
		}
	}
}
