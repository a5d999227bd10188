/*
 * Creates an AimTimedMessageBoxFrame, which is itself a Window, and makes it topmost, fixed-size
 * and absent from the taskbar. The window is owned by the main window and uses the data provider
 * as its data context. Its title is taken from the AimTimedMessageBoxControl held as its content,
 * and it is shown non-modally.
 */
namespace Zenlelio.Micro.AIM;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;

using Zenlelio.Micro.App;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Interface;

class ZisUiTimedMessageBoxWindowCreator : IZisWindowCreator
{
    #region IZisWindowCreator Members

    private string instanceType = "TimedMessageBox";
    public string InstanceType
    {
        get { return instanceType; }
        set { instanceType = value; }
    }
    public object  CreateInstance(DataSourceProvider dataSourceProvider)
    {
        System.Windows.Window win = null;
        win = new AimTimedMessageBoxFrame();

        // These settings come before Show because WPF rejects a change to AllowsTransparency once
        // the window is visible.
        win.AllowsTransparency = true;
        win.MinWidth = 50;
        win.MinHeight = 50;
        win.Width = 300;
        win.SizeToContent = SizeToContent.WidthAndHeight;
        win.ClipToBounds = false;
        win.Topmost = true;
        win.ShowInTaskbar = false;
        win.ResizeMode = ResizeMode.NoResize;
        // Content is read right after construction, so the frame must already hold an
        // AimTimedMessageBoxControl by then, or this line throws.
        win.Title = (win.Content as AimTimedMessageBoxControl).Title;
		
        if (win != null)
        {
            win.Owner = Application.Current.MainWindow;

            ObjectDataProvider odp = dataSourceProvider as ObjectDataProvider;
            var uiService = odp.ObjectInstance;

            win.DataContext = dataSourceProvider;

            (win as AimTimedMessageBoxFrame).Show();
        }

        // The window is returned while still open, so the caller can keep a reference to it.
        return win;
    }

    #endregion
}
