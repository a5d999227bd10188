/*
 * Hosts an AimOverlayCoordinateLabelFrame in a topmost, fixed-size WindowFrame owned by the main
 * window, with the data provider as its data context. The window title is copied from the
 * AimOverlayCoordinateLabelControl that the frame holds as its content. The dialog is shown
 * modally.
 */
namespace Zenlelio.Micro.AIM;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;

using Zenlelio.Micro.App;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Interface;
using Zenlelio.Micro.UI.Service;

class ZisUiOverlayCoordinateLabelDialogCreator : IZisWindowCreator
{
    private string instanceType = "OverlayCoordinateLabelDialog";
    public string InstanceType
    {
        get { return instanceType; }
        set { instanceType = value; }
    }
    public object  CreateInstance(DataSourceProvider dataSourceProvider)
    {
        AimOverlayCoordinateLabelFrame control;

        Window win = null;
        win = new WindowFrame();
        control = new AimOverlayCoordinateLabelFrame();

        win.AllowsTransparency = true;
        win.MinWidth = 50;
        win.MinHeight = 50;
        // SizeToContent is set after Width, so the content's measured size decides the final width
        // rather than the 300.
        win.Width = 300;
        win.SizeToContent = SizeToContent.WidthAndHeight;
        win.ClipToBounds = false;
        win.Topmost = true;
        win.ShowInTaskbar = false;
        win.ResizeMode = ResizeMode.NoResize;
        win.Content = control;
        // The frame's Content must be an AimOverlayCoordinateLabelControl; with any other content
        // the cast gives null and reading Title throws.
        win.Title = (control.Content as AimOverlayCoordinateLabelControl).Title;

        if (win != null)
        {
            win.Owner = Application.Current.MainWindow;

            ObjectDataProvider odp = dataSourceProvider as ObjectDataProvider;
            ZisUIServiceInstance uiService = odp.ObjectInstance as ZisUIServiceInstance;

            win.DataContext = dataSourceProvider;

            // ShowDialog blocks until the dialog closes, so the window returned here is already
            // closed.
            win.ShowDialog();
        }

        return win;
    }
}
