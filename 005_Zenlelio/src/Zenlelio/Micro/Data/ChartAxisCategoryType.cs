using System;

namespace Zenlelio.Micro.Data
{
    /// <summary>
    /// Number is 0 and therefore the default category type.
    /// </summary>
    public enum ChartAxisCategoryType
	{
		/// <summary>
		/// Number
		/// </summary>
		Number,
		/// <summary>
		/// DateTime
		/// </summary>
		DateTime,
		/// <summary>
		/// Time
		/// </summary>
		Time,
		// Names that callers of another version use
		ByNumber = 3,
		ByDateTime = 4,
	}
}
