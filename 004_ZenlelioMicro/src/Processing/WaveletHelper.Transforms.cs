/*
 * The row routines of the wavelet transforms that WaveletHelper lacked: Mallat's fast wavelet
 * transform (decimated analysis and synthesis, undecimated synthesis) with the filter bank of a
 * MallatFilter, Kingsbury's dual-tree Q-shift analysis and synthesis for the levels above 0, the
 * border index tables (GenerateIndizes) and the zero-padded copy used for tiles outside the frame.
 */
using System;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing
{
	public static partial class WaveletHelper
	{
		// Follows the standard definition: index table for a row of size samples, reaching halfKernelSize past both ends, extended by the border mode.
		public static CoordinateLookup GenerateIndizes(int halfKernelSize, int size, int maxSize, BorderMode borderMode, IndexMode indexMode)
		{
			// Dual-tree rows hold two interleaved trees: the table addresses the samples of one tree.
			int length = indexMode == IndexMode.FullArray ? size : Math.Max(1, size >> 1);
			int innerSize = indexMode == IndexMode.QuarterArray ? Math.Max(1, size >> 2) : length;
			int reach = Math.Max(halfKernelSize, 1) + 1;
			var lookup = new CoordinateLookup(length + 2 * reach, reach, innerSize);
			int[] table = lookup.LookupArray;
			for (int k = -reach; k < length + reach; k++)
			{
				table[k + reach] = BorderIndex(k, length, borderMode);
			}
			return lookup;
		}

		private static int BorderIndex(int k, int length, BorderMode borderMode)
		{
			if (k >= 0 && k < length)
				return k;
			switch (borderMode)
			{
				case BorderMode.Periodic:
					return ((k % length) + length) % length;
				case BorderMode.Reflect:
					// half-sample symmetric extension: ... 1 0 | 0 1 2 ... n-1 | n-1 n-2 ...
					int period = 2 * length;
					int m = ((k % period) + period) % period;
					return m < length ? m : period - 1 - m;
				default:
					return k < 0 ? 0 : length - 1;
			}
		}

		// Reads entry k of the table, held inside the range the table covers.
		private static int At(CoordinateLookup h, int k)
		{
			int[] table = h.LookupArray;
			int index = Math.Min(Math.Max(h.LowerBound + k, 0), table.Length - 1);
			return table[index];
		}

		// Follows the standard definition (Mallat's fast wavelet transform): low and high pass along the row, decimated by two; low results first, high results after them.
		public unsafe static void MallatDecomposition(float* pInp, float* pOut, int nx, int mx, params object[] list)
		{
			var h = (CoordinateLookup)list[0];
			float[] kernel = (list[1] as MallatFilter).Kernel;
			int lenKern = kernel.Length >> 1;
			int kernelStart = 1 - (lenKern >> 1) - (lenKern & 1);
			int half = h.InnerSize >> 1;
			for (int i = 0; i < half; i++)
			{
				float low = 0;
				float high = 0;
				for (int j = 0, a = lenKern - 1; j < lenKern; j++, a--)
				{
					float input = pInp[At(h, 2 * i + kernelStart + j)];
					low += input * kernel[a];
					high += input * kernel[lenKern + a];
				}
				pOut[i] = low;
				pOut[i + half] = high;
			}
		}

		// Follows the standard definition (Mallat's fast wavelet transform): synthesis of one row from its low half and high half, upsampled by two and filtered with the reconstruction bank.
		// As the reconstruction primitives hand it on: the table holds the half (coefficients of one band) and the bank is odd/even sorted (MallatFilter.OddEvenSort).
		public unsafe static void MallatReconstruction(float* pInp, float* pOut, int nx, int mx, params object[] list)
		{
			var h = (CoordinateLookup)list[0];
			float[] sorted = (list[1] as MallatFilter).Kernel;
			int lenKern = sorted.Length >> 1;
			var kernel = new float[sorted.Length];
			for (int t = 0; t < lenKern; t++)
			{
				kernel[2 * t] = sorted[t];
				kernel[2 * t + 1] = sorted[lenKern + t];
			}
			int half = Math.Max(1, h.InnerSize);
			int size = 2 * half;
			int kernelStart = 1 - (lenKern >> 1) - (lenKern & 1);
			var result = new float[size];
			for (int n = 0; n < size; n++)
			{
				float sum = 0;
				for (int j = 0, a = lenKern - 1; j < lenKern; j++, a--)
				{
					// the upsampled sequence holds coefficient k at position 2k and zeros between
					int position = n - kernelStart - j;
					if ((position & 1) != 0)
						continue;
					int k = ((position >> 1) % half + half) % half;
					sum += pInp[k] * kernel[j] + pInp[half + k] * kernel[lenKern + j];
				}
				result[n] = sum;
			}
			for (int n = 0; n < size; n++)
				pOut[n] = result[n];
		}

		// Follows the standard definition (undecimated wavelet transform): synthesis from low and high rows of full length with the upsampled reconstruction bank, averaged over the two phases.
		public unsafe static void MallatReconstructionStationary(float* pInp, float* pOut, int nx, int mx, params object[] list)
		{
			var h = (CoordinateLookup)list[0];
			float[] kernel = (list[1] as MallatFilter).Kernel;
			int lenKern = kernel.Length >> 1;
			int innerSize = h.InnerSize;
			int kernelEnd = (lenKern >> 1) + (lenKern & 1) - 1;
			var result = new float[innerSize];
			for (int i = 0; i < innerSize; i++)
			{
				float sum = 0;
				for (int j = 0; j < lenKern; j++)
				{
					int index = At(h, i + kernelEnd - j);
					sum += pInp[index] * kernel[j] + pInp[innerSize + index] * kernel[lenKern + j];
				}
				result[i] = 0.5f * sum;
			}
			for (int i = 0; i < innerSize; i++)
				pOut[i] = result[i];
		}

		// Follows the standard definition (Kingsbury's dual-tree Q-shift transform): the two trees, interleaved in the row, each filtered with its own Q-shift pair and decimated by two.
		public unsafe static void DualTreeQShiftDecomposition(float* pInp, float* pOut, int nx, int mx, params object[] list)
		{
			var h = (CoordinateLookup)list[0];
			float[] kernel = (list[1] as MallatFilter).Kernel;
			int len = kernel.Length >> 2;
			int kernelStart = 1 - (len >> 1) - (len & 1);
			int inner = h.InnerSize;
			for (int tree = 0; tree < 2; tree++)
			{
				float[] lowPass = QShiftFilter(kernel, tree);
				float[] highPass = QShiftFilter(kernel, 2 + tree);
				for (int i = 0; i < inner; i++)
				{
					float low = 0;
					float high = 0;
					for (int j = 0, a = len - 1; j < len; j++, a--)
					{
						float input = pInp[2 * At(h, 2 * i + kernelStart + j) + tree];
						low += input * lowPass[a];
						high += input * highPass[a];
					}
					pOut[2 * i + tree] = low;
					pOut[2 * (inner + i) + tree] = high;
				}
			}
		}

		// Follows the standard definition (Kingsbury's dual-tree Q-shift transform): each tree rebuilt from its low and high coefficients, upsampled by two, with its own Q-shift synthesis pair.
		public unsafe static void DualTreeQShiftReconstruction(float* pInp, float* pOut, int nx, int mx, params object[] list)
		{
			var h = (CoordinateLookup)list[0];
			float[] kernel = (list[1] as MallatFilter).Kernel;
			int len = kernel.Length >> 2;
			int kernelStart = 1 - (len >> 1) - (len & 1);
			int inner = h.InnerSize;
			int size = 2 * inner;
			var result = new float[2 * size];
			for (int tree = 0; tree < 2; tree++)
			{
				float[] lowPass = QShiftFilter(kernel, tree);
				float[] highPass = QShiftFilter(kernel, 2 + tree);
				for (int n = 0; n < size; n++)
				{
					float sum = 0;
					for (int j = 0; j < len; j++)
					{
						int position = n - kernelStart - j;
						if ((position & 1) != 0)
							continue;
						int k = ((position >> 1) % inner + inner) % inner;
						sum += pInp[2 * k + tree] * lowPass[j] + pInp[2 * (inner + k) + tree] * highPass[j];
					}
					result[2 * n + tree] = sum;
				}
			}
			for (int n = 0; n < result.Length; n++)
				pOut[n] = result[n];
		}

		// Filter f of a dual-tree kernel (0: low tree a, 1: low tree b, 2: high tree a, 3: high tree b); MallatFilter.OddEvenSort keeps
		// the even taps of the four filters in the first half of the kernel and their odd taps in the second half.
		private static float[] QShiftFilter(float[] kernel, int f)
		{
			int half = kernel.Length >> 1;
			int len = kernel.Length >> 2;
			int phase = len >> 1;
			var filter = new float[len];
			for (int n = 0; n < len; n++)
				filter[n] = kernel[((n & 1) == 0 ? 0 : half) + f * phase + (n >> 1)];
			return filter;
		}

		/// <summary>
		/// Copies the input into the output where they overlap and sets the rest of the output to zero.
		/// </summary>
		public unsafe static void ZeroPaddedCopy(Image2dData inputData, Image2dData outputData)
		{
			int bytesPerPixel = outputData.GetBytesPerPixel();
			int copyBytes = Math.Min(inputData.width, outputData.width) * bytesPerPixel;
			int lineBytes = outputData.width * bytesPerPixel;
			byte** inputLines = (byte**)inputData.dataLines;
			byte** outputLines = (byte**)outputData.dataLines;
			for (int y = 0; y < outputData.height; y++)
			{
				byte* target = outputLines[y];
				int start = 0;
				if (y < inputData.height)
				{
					byte* source = inputLines[y];
					if (source != target)
					{
						for (int i = 0; i < copyBytes; i++)
							target[i] = source[i];
					}
					start = copyBytes;
				}
				for (int i = start; i < lineBytes; i++)
					target[i] = 0;
			}
		}

		/// <summary>
		/// Copies the input into the output where they overlap and sets the rest of the output to zero, slice by slice.
		/// </summary>
		public static void ZeroPaddedCopy(Image3dData inputData, Image3dData outputData)
		{
			for (int z = 0; z < outputData.depth; z++)
			{
				Image2dData target = outputData.GetImage2dDataSlice(z);
				Image2dData source = z < inputData.depth ? inputData.GetImage2dDataSlice(z) : target;
				if (z >= inputData.depth)
					source.height = 0;
				ZeroPaddedCopy(source, target);
			}
		}
	}
}
