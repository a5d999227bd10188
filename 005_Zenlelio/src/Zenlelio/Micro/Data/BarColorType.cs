using System;

namespace Zenlelio.Micro.Data
{
    /// <summary>
    /// Full is 0 and therefore the default bar color type.
    /// </summary>
    public enum BarColorType
	{
		/// <summary>
		/// Full
		/// </summary>
		Full,
		/// <summary>
		/// Half
		/// </summary>
		Half,
		/// <summary>
		/// Empty
		/// </summary>
		Empty
	}
}
