/*
 * Builds a fixed-size WindowFrame titled "Macro Control" that holds a new AimMacroControl and
 * sizes itself to that content. The window is owned by the main window, stays out of the taskbar
 * and takes the data provider as its data context. It is shown non-modally and returned.
 */
namespace Zenlelio.Micro.AIM;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;

using Zenlelio.Micro.App;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Interface;
using Zenlelio.Micro.AIM.GUI;

class ZisUiMacroWindowCreator : IZisWindowCreator
{
    #region IZisWindowCreator Members

    private string instanceType = "MacroWindow";
    public string InstanceType
    {
        get { return instanceType; }
        set { instanceType = value; }
    }
    public object  CreateInstance(DataSourceProvider dataSourceProvider)
    {
        Window win = null;
        win = new WindowFrame();

        // AllowsTransparency has to be set before the window is first shown, because WPF throws if
        // it changes afterwards.
        win.AllowsTransparency = true;
        win.Title = "Macro Control";
        win.MinWidth = 50;
        win.MinHeight = 50;
        win.SizeToContent = SizeToContent.WidthAndHeight;
        win.ClipToBounds = false;
        win.Topmost = false;
        win.ShowInTaskbar = false;
        win.ResizeMode = ResizeMode.NoResize;
        win.Content = new AimMacroControl();

        if (win != null) {
            // Setting the owner keeps the window above the main window and minimizes it along with
            // the main window.
            win.Owner = Application.Current.MainWindow;

            var odp = dataSourceProvider as ObjectDataProvider;
            var uiService = odp.ObjectInstance;

            win.DataContext = dataSourceProvider;

            // Show returns at once, so the caller gets a window that is still open.
            win.Show();
        }
        return win;
    }

    #endregion
}
