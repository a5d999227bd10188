/*
 * Creates a modal simple-input window that stays on top, is owned by the main window, holds an
 * AimSimpleInputFrame as its content and uses the data source provider as its DataContext.
 */
using System.Windows;
using System.Windows.Data;

namespace Zenlelio.Micro.AIM
{
	class ObbevikUiSimpleInputWindowCreator : Interface.IZisWindowCreator
	{
		#region IZisWindowCreator Members

		public object CreateInstance(System.Windows.Data.DataSourceProvider dataSourceProvider)
		{
			System.Windows.Window instanceWindow = null;
			
			instanceWindow = new Controls.WindowFrame();
			AimSimpleInputFrame content = new AimSimpleInputFrame();
			instanceWindow.AllowsTransparency = true;
			instanceWindow.MinWidth = 50;
			instanceWindow.MinHeight = 50;
			// Width is set to 300, but SizeToContent WidthAndHeight then sizes both dimensions
			// from the content.
			instanceWindow.Width = 300;
			instanceWindow.SizeToContent = System.Windows.SizeToContent.WidthAndHeight;
			instanceWindow.ClipToBounds = false;
			instanceWindow.Topmost = true;
			instanceWindow.ShowInTaskbar = false;
			instanceWindow.ResizeMode = System.Windows.ResizeMode.NoResize;
			instanceWindow.Content = content;
			// The title comes from the inner AimSimpleInputControl and is read before the
			// DataContext is assigned, so it reflects that control's state at construction.
			instanceWindow.Title = (content.Content as AimSimpleInputControl).Title;

			if (instanceWindow != null)
			{
				instanceWindow.Owner = System.Windows.Application.Current.MainWindow;
				ObjectDataProvider objectDataProvider = dataSourceProvider as ObjectDataProvider;
				Interface.IObbevikDataSourceCollection instance = objectDataProvider.ObjectInstance as Interface.IObbevikDataSourceCollection;
				instanceWindow.DataContext = dataSourceProvider;
				// Blocks until the dialog closes, so the returned window is already closed.
				instanceWindow.ShowDialog();
			}

			return instanceWindow;
		}

		public string InstanceType
		{
			get { return instanceType; }
			set { instanceType = value; }
		}
		private string instanceType = "SimpleInput";

		#endregion
	}
}
