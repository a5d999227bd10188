/*
 * The step of the dual-tree complex wavelet transform that forms complex coefficients from the
 * two trees (MakeComplex) and takes them apart again before the synthesis (MakeReal). Both are
 * Kingsbury's orthonormal sum/difference of the tree pair (scaled by 1/sqrt(2)), so each undoes
 * the other.
 */
using System;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
	internal static class WaveletComplexPairs
	{
		internal const float InvSqrt2 = 0.70710678f;

		// Follows the standard definition: (a, b) -> ((a - b), (a + b)) / sqrt(2) on each interleaved pair of the rows.
		internal static unsafe void ToComplex(Image2dData data)
		{
			ForEachPair(data, (float* p) =>
			{
				float a = p[0], b = p[1];
				p[0] = (a - b) * InvSqrt2;
				p[1] = (a + b) * InvSqrt2;
			});
		}

		// Follows the standard definition: the inverse of ToComplex, (re, im) -> ((re + im), (im - re)) / sqrt(2).
		internal static unsafe void ToReal(Image2dData data)
		{
			ForEachPair(data, (float* p) =>
			{
				float re = p[0], im = p[1];
				p[0] = (re + im) * InvSqrt2;
				p[1] = (im - re) * InvSqrt2;
			});
		}

		private unsafe delegate void PairAction(float* pair);

		private static unsafe void ForEachPair(Image2dData data, PairAction action)
		{
			int floatsPerLine = data.width * data.GetBytesPerPixel() / sizeof(float);
			byte** lines = (byte**)data.dataLines;
			for (int y = 0; y < data.height; y++)
			{
				float* line = (float*)lines[y];
				for (int x = 0; x + 1 < floatsPerLine; x += 2)
					action(line + x);
			}
		}

		// Follows the standard definition: the sum/difference of the subband pairs (k, k + n/2), scaled by 1/sqrt(2); orthonormal, so it is its own inverse.
		internal static unsafe void CombineSubbands(Image3d[] inputs, Image3d[] outputs)
		{
			int pairs = inputs.Length >> 1;
			using (new ImageDataLock(inputs))
			using (new ImageDataLock(outputs))
			{
				for (int k = 0; k < pairs; k++)
				{
					Image3dData p = inputs[k].Data, q = inputs[k + pairs].Data;
					Image3dData sumData = outputs[k % outputs.Length].Data;
					Image3dData differenceData = outputs[(k + pairs) % outputs.Length].Data;
					int floatsPerLine = p.width * p.GetBytesPerPixel() / sizeof(float);
					for (int z = 0; z < p.depth; z++)
					{
						byte** pLines = (byte**)p.GetImage2dDataSlice(z).dataLines;
						byte** qLines = (byte**)q.GetImage2dDataSlice(z).dataLines;
						byte** sLines = (byte**)sumData.GetImage2dDataSlice(z).dataLines;
						byte** dLines = (byte**)differenceData.GetImage2dDataSlice(z).dataLines;
						for (int y = 0; y < p.height; y++)
						{
							float* a = (float*)pLines[y], b = (float*)qLines[y];
							float* s = (float*)sLines[y], d = (float*)dLines[y];
							for (int x = 0; x < floatsPerLine; x++)
							{
								float va = a[x], vb = b[x];
								s[x] = (va + vb) * InvSqrt2;
								d[x] = (va - vb) * InvSqrt2;
							}
						}
					}
				}
			}
		}
	}

	public partial class WaveletDecomposition2d
	{
		private void MakeComplex(Image2dData data) { WaveletComplexPairs.ToComplex(data); }
	}

	public partial class WaveletReconstruction2d
	{
		private void MakeReal(Image2dData data) { WaveletComplexPairs.ToReal(data); }
	}

	public partial class WaveletDecomposition3d
	{
		public static void MakeComplex(Image3d[] inputs, Image3d[] outputs) { WaveletComplexPairs.CombineSubbands(inputs, outputs); }
	}

	public partial class WaveletReconstruction3d
	{
		public static void MakeReal(Image3d[] inputs, Image3d[] outputs) { WaveletComplexPairs.CombineSubbands(inputs, outputs); }
	}
}
