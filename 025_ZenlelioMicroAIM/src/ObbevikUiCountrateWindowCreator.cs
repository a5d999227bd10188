/*
 * Creates the count-rate window, a resizable 500 by 500 frame around a CountrateDisplayFrame that
 * is owned by the main window and bound to the data source provider. The window is shown
 * modelessly, so CreateInstance returns while it stays open. When the window closes, the handler
 * notifies the display content through its WindowClosed method.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Zenlelio.Micro.Interface;
using Zenlelio.Micro.Win32;

namespace Zenlelio.Micro.AIM
{
	class ObbevikUiCountrateWindowCreator : Interface.IZisWindowCreator
	{
		#region IZisWindowCreator Members

		public object CreateInstance(System.Windows.Data.DataSourceProvider dataSourceProvider)
		{
			System.Windows.Window instanceWindow = null;
			instanceWindow = new Controls.WindowFrame();
			instanceWindow.AllowsTransparency = true;
			instanceWindow.Title = "Count rate";
			instanceWindow.MinWidth = 30;
			instanceWindow.MinHeight = 30;
			instanceWindow.Width = 500;
			instanceWindow.Height = 500;
			// Manual sizing keeps the fixed 500 by 500 starting size instead of fitting the window
			// to its content.
			instanceWindow.SizeToContent = System.Windows.SizeToContent.Manual;
			instanceWindow.ClipToBounds = false;
			instanceWindow.Topmost = false;
			instanceWindow.ShowInTaskbar = false;
			instanceWindow.ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
			instanceWindow.Content = new Controls.CountrateDisplayFrame();
			instanceWindow.Closed += instanceWindow_Closed;

			if (instanceWindow != null)
			{
				instanceWindow.Owner = System.Windows.Application.Current.MainWindow;
				ObjectDataProvider objectDataProvider = dataSourceProvider as ObjectDataProvider;
				Interface.IObbevikDataSourceCollection instance = objectDataProvider.ObjectInstance as Interface.IObbevikDataSourceCollection;
				instanceWindow.DataContext = dataSourceProvider;
				instanceWindow.Show();
			}
			return instanceWindow;
		}

		void instanceWindow_Closed(object sender, EventArgs e)
		{
			// Expects the window's content to still be the CountrateDisplayFrame set in
			// CreateInstance.
			Window window = sender as Window;
			(window.Content as Controls.CountrateDisplayFrame).WindowClosed();
		}

		public string InstanceType
		{
			get { return instanceType; }
			set { instanceType = value; }
		}
		private string instanceType = "CountrateWindow";

		#endregion
	}
}
