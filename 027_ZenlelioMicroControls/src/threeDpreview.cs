/*
 * Three small enums: four directions plus None, preview sizes, and view-area modes.
 */
using System;
namespace Zenlelio.Micro.Controls
{
	public enum Direction
	{
		Left,
		Right,
		Up,
		Down,
		None
	}

	public enum ThumbnailPreviewMode
	{
		Large,
		Small,
		Non,
		ItemSelected,
	}
	public enum ViewOptionsAreaMode
	{
		Multi,
		Single,
		Contents
	}
}
