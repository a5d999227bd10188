using System;
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Controls
{
	/// <summary>
	/// Enum for polygonform
	/// </summary>
	public enum polygonform
	{
        /// <summary>
        /// triangle form
        /// </summary>
		triangleform,
        /// <summary>
        /// rectangle form
        /// </summary>
        rectangleform
	}
}
