/*
 * Converts between the first and last z position, the range, the slice interval and the slice
 * count of a z-stack, all with stateless static helpers. The position overloads pass through
 * GetRange, so every result comes from an absolute range rounded to two decimals. Range, centre
 * and range-from-count are rounded to two decimals and the interval is cut down to two decimals.
 * The slice count always keeps the exact interval and rounds the count down instead.
 */
using System;

namespace Zenlelio.Micro.Acquisition
{
	/// <summary>
	/// This static class provides methods to calculate the slice count and the distance between the slices.
	/// </summary>
	public static class ZStackCalculations
	{
		/// <summary>
		/// Gets the center between the first and the last position.
		/// </summary>
		/// <param name="first">The position of the first slice.</param>
		/// <param name="last">The position of the last slice.</param>
		/// <returns>The center between the first and the last position.</returns>
		public static double GetCenter(double first, double last)
		{
			// Rounds the midpoint to two decimals; for example first 1.0 and last 4.5 give 2.75.
			return Math.Round((first + last) / 2.0, 2);
		}

		/// <summary>
		/// Gets the range between the first and the last position.
		/// </summary>
		/// <param name="first">The position of the first slice.</param>
		/// <param name="last">The position of the last slice.</param>
		/// <returns>The range between the first and the last position.</returns>
		public static double GetRange(double first, double last)
		{
			// The absolute value makes the order of first and last irrelevant: first 5 and last 2
			// give a range of 3, the same as first 2 and last 5.
			return Math.Round(Math.Abs(last - first), 2);
		}

		/// <summary>
		/// Gets the range when the number of slices and an interval is given.
		/// </summary>
		/// <param name="sliceCount">The number of slices.</param>
		/// <param name="interval">The interval between the slices</param>
		/// <returns>The z range between first and last slice position.</returns>
		public static double GetRangeFromSliceCount(int sliceCount, double interval)
		{
			// A stack of n slices has n - 1 gaps, so 5 slices at 0.5 give 2.0, and a single slice
			// gives a range of 0.
			return Math.Round(interval * (sliceCount - 1), 2);
		}

		/// <summary>
		/// Gets the slice count when the first and last position and z interval is given.
		/// </summary>
		/// <param name="first">The position of the first slice.</param>
		/// <param name="last">The position of the last slice.</param>
		/// <param name="interval">The interval between the slices.</param>
		/// <returns>The total number of slices.</returns>
		public static int GetSliceCount(double first, double last, double interval)
		{
            // The range is rounded to two decimals first, so position differences finer than that
            // do not change the count.
            return ZStackCalculations.GetSliceCount(ZStackCalculations.GetRange(first, last), interval);
		}

		/// <summary>
		/// Gets the slice count when the range and the z interval is given. 
		/// The calculated slice count has always the wanted interval between the slices.
		/// But the last slice may not exactly match the specified end position.
		/// The quotient of range and interval is rounded to 5 decimals after the decimal point first,
		/// then rounded down, and the first slice is added.
		/// </summary>
		/// <param name="range">The distance between the first slice and the last slice in unit microns.</param>
		/// <param name="interval">The interval between the slices.</param>
		/// <returns>The total number of slices.</returns>
		public static int GetSliceCount(double range, double interval)
		{
			// The quotient is rounded to five decimals before the floor so floating-point error
			// does not lose a slice: range 0.3 and interval 0.1 give 2.9999999999999996, which
			// rounds to 3, floors to 3, and adding the first slice gives 4. Range 10 and interval
			// 3 give 3.33333, which floors to 3, so there are 4 slices and the last one lands at 9
			// rather than 10.
			return (int)(Math.Floor(Math.Round(range / interval, 5, MidpointRounding.AwayFromZero)) + 1);
		}

		/// <summary>
		/// Calculates the interval from the first and the last position and the number of slices.
		/// </summary>
		/// <param name="first">The position of the first slice.</param>
		/// <param name="last">The position of the last slice.</param>
		/// <param name="sliceCount">The number of slices.</param>
		/// <param name="minSliceCount">The minimum number of slices</param>
		/// <returns>The distance between the slices.</returns>
		public static double GetInterval(double first, double last, int sliceCount, int minSliceCount = 2)
		{
			return ZStackCalculations.GetInterval(ZStackCalculations.GetRange(first, last), sliceCount, minSliceCount);
		}

		/// <summary>
		/// Calculates the interval from the range and the number of slices.
		/// </summary>
		/// <param name="range">The range between the first and last slice.</param>
		/// <param name="sliceCount">The number of slices.</param>
		/// <param name="minSliceCount">The minimum required number of slices.</param>
		/// <returns>The distance between the slices in the unit of the poperty.</returns>
		public static double GetInterval(double range, int sliceCount, int minSliceCount = 2)
		{
			// The slice count is raised to at least minSliceCount, so with the default of 2 a
			// count of 0 or 1 divides by 1 and yields the whole range. The result is truncated,
			// not rounded, to two decimals: range 10 and 4 slices give 3.333..., times 100 is
			// 333.33, truncated to 333, divided by 100 gives 3.33. As in GetSliceCount, the value is
			// first rounded to five decimals, so range 0.7 and 6 slices give 14 (not 13.999...), 0.14.
			return Math.Truncate(Math.Round(range / (Math.Max(sliceCount, minSliceCount) - 1) * 100, 5, MidpointRounding.AwayFromZero)) / 100;
		}
	}
}
