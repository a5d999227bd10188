using System.Windows.Data;
using Zenlelio.Micro.Interface;
using Zenlelio.Micro.Controls;
using System.Windows;

namespace Zenlelio.Micro.AIM
{
	/// <summary>
	/// Builds the customisation window and shows it at once, owned by the main window.
	/// </summary>
	class ObbevikUiCustomizeWindowCreator : IZisWindowCreator
	{
		#region IZisWindowCreator Members

    /// <summary>
    /// Create an instance of the visual object.
    /// This is an implementation for WPF.
    /// </summary>
    /// <param name="dataSourceProvider">Provides the data source. This usually
    /// is the <see cref="Zenlelio.Micro.Interface.ObbevikModuleManager"/>.</param>
    /// <returns>Returns the instance of the WPF object. In case of WPF this
    /// will be a <see cref="System.Windows.Window"/> object.</returns>
		public object CreateInstance(DataSourceProvider dataSourceProvider)
		{
			Window window = null;

      // WindowFrame is the type the dialog controls search for when they close their window.
      window = new WindowFrame();
      // WPF only allows transparency while the window has not yet been shown.
      window.AllowsTransparency = true;
      window.Title = "Macro Control";

			window.MinWidth = 50;
			window.MinHeight = 50;
			// The window takes its size from its content, and the 50 by 50 minimum sets the
			// smallest it can be.
			window.SizeToContent = SizeToContent.WidthAndHeight;
			window.ClipToBounds = false;
			window.Topmost = false;
			window.ShowInTaskbar = false;
			window.ResizeMode = ResizeMode.NoResize;
      window.Content = new ZisCustomizeControl();

			// The window was assigned just above, so this check always passes.
			if (window != null)
			{
				//Connect the context object to the window
				window.Owner = System.Windows.Application.Current.MainWindow;

				// Shown without blocking, so this method returns while the window is still open.
				window.Show();
			}

			return window;
		}

    /// <summary>
    /// Instance type to create. This can be used in order to
    /// find the parameters feeding the creator in the 
    /// <see cref="IZisWindowCreator.CreateInstance"/> method.
    /// </summary>
    public string InstanceType
    {
      get { return instanceType; }
      set { instanceType = value; }
    }
    /// <summary>
    /// Defaults to "CustomizeWindow", the key used to find this creator's parameters.
    /// </summary>
    string instanceType = "CustomizeWindow";
    #endregion
  }
}
