/*
 * Resolves the pyramidizer type under auto detection by estimating the memory a scan needs and
 * comparing it with a share of physical RAM. EvaluateRecommendedPyramidizerType gathers images per
 * position, image size and the row and column counts from the experiment info and tile regions.
 * CalculateApproximateMemoryFootprint turns these into bytes, and
 * DetermineRecommendedPyramidizerType maps the result to type 0, 1 or 2.
 */
namespace Zenlelio.Micro.Acquisition.Processing
{
	using System;
	using Zenlelio.Micro;
	using CyriTix;
	using Zenlelio.Micro.Diagnostics;

	/// <summary>
	/// Ein LM-Pyramidenfilter, der mit unterschiedlichen Kanälen simultan umgehen kann
	/// </summary>
	public partial class MultiTilePyramidFilter
	{
		#region "Recommendation logic"

		/// <summary>
		/// Determines an appropriate pyramidizer type, when automatic detection is enabled.
		/// </summary>
		private int GetConsolidatedPyramidizerType()
		{
			int val = this.PyramidizerType;
			if (val < 0)
			{
				val = this.EvaluateRecommendedPyramidizerType();
			}
			return val;
		}

		private static long CalculateApproximateMemoryFootprint(int imagesPerPosition, int sizePerImage, int rows, int columns)
		{
			long memUse;

			// Only the column count scales the estimate; two or more rows double the factor.
			// Example: 3 images, 10 columns, 5242880 bytes and several rows give 3*10*8 = 240,
			// then 240*5242880/3 = 419,430,400 bytes.
			if (rows >= 2)
			{
				/* More than one row: */
				memUse = Math.BigMul((imagesPerPosition * columns) * 8, sizePerImage) / 3;
			}
			else
			{
				/* Only one row:*/
				memUse = Math.BigMul((imagesPerPosition * columns) * 4, sizePerImage) / 3;
			}
			return memUse;
		}

		private int DetermineRecommendedPyramidizerType(long memoryFootprint, long physicalRam)
		{
			// Type 0 below budget times factor, type 1 below four times that, otherwise type 2.
			if (memoryFootprint < (physicalRam * this.MaxMemoryConsumptionFactor))
			{
				return 0;
			}

			if (memoryFootprint < (physicalRam * this.MaxMemoryConsumptionFactor * 4))
			{
				return 1;
			}

			return 2;
		}

		private int EvaluateRecommendedPyramidizerType()
		{
			var memInfo = new MemoryInfo();
			// Example: 16 GiB of total memory gives a budget of 12 GiB.
			long maxMemoryUsage = (memInfo.TotalPhysicalMemory * 3L) / 4; // Limit to 75% for other processes...
			return this.EvaluateRecommendedPyramidizerType(maxMemoryUsage);
		}

		private int EvaluateRecommendedPyramidizerType(long maxMemoryUsage)
		{
			// Missing channel, Z or size information falls back to 1, 1 and 5242880 bytes; rows or
			// columns of zero or less fall back to 10.
			int imagesPerPosition = this.experimentInfo.ChannelCountValid ? this.experimentInfo.ChannelCount : 1;
			imagesPerPosition *= this.experimentInfo.ZCountValid ? this.experimentInfo.ZCount : 1;
			int sizePerImage = this.experimentInfo.SizeOfImageValid ? this.experimentInfo.SizeOfOneCameraImage : 5242880;
			int rows;
			int columns;
			this.DetermineRowsColumns(out rows, out columns);
			if (rows <= 0)
			{
				rows = 10;
			}
			if (columns <= 0)
			{
				columns = 10;
			}

			long memoryFootprint = CalculateApproximateMemoryFootprint(imagesPerPosition, sizePerImage, rows, columns);

			int chosenType = this.DetermineRecommendedPyramidizerType(memoryFootprint, maxMemoryUsage);

			Log.InfoFormat("EvaluatePyramidizerType: maxMemoryUsage={0:n0} bytes, imagesPerPosition={1}, sizePerImage={2:n0} bytes, rowsxcolumns={3}x{4}, approx. memory footprint={5:n0} MaxMemoryConsumptionFactor={6} => type={7}.",
						   maxMemoryUsage, imagesPerPosition, sizePerImage, rows, columns, memoryFootprint, this.MaxMemoryConsumptionFactor, chosenType);

			return chosenType;
		}

		private void DetermineRowsColumns(out int rows, out int columns)
		{
			PyramidUtils.DetermineMaxRowsAndColumnsForMemoryEstimation(this.TileRegionsForSIndex, true, out rows, out columns);
		}

		#endregion
	}
}
