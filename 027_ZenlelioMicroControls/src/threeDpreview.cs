using System;
namespace Zenlelio.Micro.Controls
{
	/// <summary>
	/// Direction, with None for no movement.
	/// </summary>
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
		// Names that callers of another version use
		PreviewNone = Non,
		PreviewSmall = Small,
		PreviewLarge = Large,
	}
	public enum ViewOptionsAreaMode
	{
		Multi,
		Single,
		Contents
	}
}
