/*
 * Property-changed callback that dims disabled icons: when IsEnabled changes on a Viewbox or
 * Control, Opacity becomes 1.0 if enabled or 0.30 otherwise, and other properties or types are
 * ignored.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources
{
	public static class IconEventHandler
	{
		static double opacity = 0.30;

		public static void OnPropertyChanged(DependencyObject dp, DependencyPropertyChangedEventArgs e)
		{
			Viewbox viewbox = dp as Viewbox;
			if (viewbox != null)
			{
				switch (e.Property.Name)
				{
					case "IsEnabled":
						if ((bool)e.NewValue)
							viewbox.Opacity = 1.0;
						else
							viewbox.Opacity = opacity;
						break;
				}
			}
			else
			{
				// A Viewbox is not a Control in WPF, which is why it needs its own branch above.
				Control control = dp as Control;
				if (control != null)
				{
					switch (e.Property.Name)
					{
						case "IsEnabled":
							if ((bool)e.NewValue)
								control.Opacity = 1.0;
							else
								control.Opacity = opacity;
							break;
					}
				}
			}
		}

	}
}
