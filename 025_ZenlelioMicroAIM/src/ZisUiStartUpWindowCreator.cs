/*
 * Builds and shows a fixed-size, always-on-top login window holding an AimLoginControl, binds it
 * to the given data provider, owns it by the application's main window, and returns it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Interface;
using System.Windows.Interop;

namespace Zenlelio.Micro.AIM
{
	internal class ZisUiStartUpWindowCreator : IZisWindowCreator
	{
		private string instanceType = "StartUpWindow";
		public object CreateInstance(DataSourceProvider dataSourceProvider)
		{
			Window win = null;
			
			win = new WindowFrame();
			win.AllowsTransparency = true;
			win.Title = @"Login ""ZEN 2007""";
			win.MinWidth = 50;
			win.MinHeight = 50;
			win.Width = 350;
			// Width stays at 350 while height follows the login control.
			win.SizeToContent = SizeToContent.Height;
			win.ClipToBounds = false;
			win.Topmost = true;
			win.ShowInTaskbar = false;
			win.ResizeMode = ResizeMode.NoResize;
			win.Content = new AimLoginControl();
    		
			if (win!=null)
			{
				win.Owner = System.Windows.Application.Current.MainWindow;
				// Requires an ObjectDataProvider; any other or null provider makes the next line
				// throw.
				ObjectDataProvider obj = dataSourceProvider as ObjectDataProvider;
				object tmp = obj.ObjectInstance;
				win.DataContext = dataSourceProvider;
				win.Show();
			}
			return win;
		}

		public string InstanceType
		{
			get { return instanceType;}
			set { instanceType =value;}
		}
	}
}
