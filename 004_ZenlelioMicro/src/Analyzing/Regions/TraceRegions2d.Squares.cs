/*
 * The square splits of TraceRegions2d: SplitSquares tiles the image with squares of one size
 * (cut at the right and bottom edges); the homogeneity test of the quadtree split accepts a block
 * that lies inside the image and whose grey values differ by at most MaxDifference.
 */
using System;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Analyzing.Regions
{
	public static partial class TraceRegions2d {
		internal static void SplitSquares(Image2d im, Regions2d regs, int size) {
			regs.SetImageSize(im.Width, im.Height);
			regs.Clear();
			if(size <= 0) return;
			for(int top = 0; top < im.Height; top += size) {
				for(int left = 0; left < im.Width; left += size) {
					Region2d r = new Region2d();
					r.SetRectangle(left, top, Math.Min(size, im.Width - left), Math.Min(size, im.Height - top));
					regs.Add(r);
				}
			}
			regs.RaiseCountChanged();
		}

		/// <summary>
		/// True when the block lies inside the image and its largest and smallest grey values
		/// differ by at most MaxDifference; the block's mean is kept in data.Mean.
		/// </summary>
		private static unsafe bool IsHomogeneous(SplitSquaresTreeData data, int left, int top, int size) {
			if(left + size > data.ImageWidth || top + size > data.ImageHeight)
				return false;
			int min = int.MaxValue, max = int.MinValue;
			long sum = 0;
			for(int y = top; y < top + size; y++) {
				byte* line = data.Lines[y];
				for(int x = left; x < left + size; x++) {
					int v = line[x];
					if(v < min) min = v;
					if(v > max) max = v;
					sum += v;
				}
			}
			data.Mean = (int)(sum / ((long)size * size));
			return max - min <= data.MaxDifference;
		}
	}
}
