/*
 * Supplies an item's font as read-only WPF weight, family, style, stretch and size.
 */
using System.Windows;
using System.Windows.Media;

namespace Zenlelio.Micro.Controls
{
	public interface IItemTextPropertiesServer
	{
//	Font for the item.
		FontWeight FontWeight{get;}
		FontFamily FontFamily{get;}
		FontStyle FontStyle{get;}
		FontStretch FontStretch{get;}
		double FontSize{get;}
	}
}
