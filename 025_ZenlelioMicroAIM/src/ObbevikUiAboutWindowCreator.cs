/*
 * Creates the About window on request: a fixed-size frame sized to its AimAboutControl content,
 * owned by the main window, with the data source provider itself as its DataContext, and shown
 * modally.
 */
using System.Windows;
using System.Windows.Data;

namespace Zenlelio.Micro.AIM
{
	class ObbevikUiAboutWindowCreator : Interface.IZisWindowCreator
	{
		#region IZisWindowCreator Members

		public object CreateInstance(System.Windows.Data.DataSourceProvider dataSourceProvider)
		{
			System.Windows.Window instanceWindow = null;
			
			instanceWindow = new Controls.WindowFrame();
			instanceWindow.AllowsTransparency = true;
			instanceWindow.Title = "About";
			instanceWindow.MinWidth = 50;
			instanceWindow.MinHeight = 50;
			instanceWindow.SizeToContent = System.Windows.SizeToContent.WidthAndHeight;
			instanceWindow.ClipToBounds = false;
			instanceWindow.Topmost = false;
			instanceWindow.ShowInTaskbar = false;
			instanceWindow.ResizeMode = System.Windows.ResizeMode.NoResize;
			instanceWindow.Content = new AimAboutControl();

			if (instanceWindow != null)
			{
				instanceWindow.Owner = System.Windows.Application.Current.MainWindow;
				ObjectDataProvider objectDataProvider = dataSourceProvider as ObjectDataProvider;
				Interface.IObbevikDataSourceCollection instance = objectDataProvider.ObjectInstance as Interface.IObbevikDataSourceCollection;
				instanceWindow.DataContext = dataSourceProvider;
				// ShowDialog blocks until the user closes the window, so CreateInstance returns a
				// window that has already closed.
				instanceWindow.ShowDialog();
			}

			return instanceWindow;
		}

		public string InstanceType
		{
			get { return instanceType; }
			set { instanceType = value; }
		}
		/// <summary>
		/// Default value reported by InstanceType.
		/// </summary>
		private string instanceType = "AboutWindow";

		#endregion
	}
}
