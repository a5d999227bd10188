/*
 * Names eight grip spots, four corners and four side midpoints; IResizable.Resize takes one
 * alongside its Point difference.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Controls
{
	public enum GripButtonPosition
	{
		gripButtonPositionTopLeft,
		gripButtonPositionTopMiddle,
		gripButtonPositionTopRight,
		gripButtonPositionLeftMiddle,
		gripButtonPositionRightMiddle,
		gripButtonPositionBottomLeft,
		gripButtonPositionBottomMiddle,
		gripButtonPositionBottomRight
	}
}
