/*
 * Creates the file-export dialog when the service distributor asks for the "FileExportDialog"
 * instance type. It places an AimFileExportFrame in a framed window that sizes to its content and
 * stays on top, passes the caller's data provider in as the data context, and shows the window
 * modally. The window is returned only after it has closed.
 */
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using Zenlelio.Micro.Interface;
using Zenlelio.Micro.Utilities;
using System.Windows.Controls;

namespace Zenlelio.Micro.AIM
{
    internal class ObbevikUiFileExportWindowCreator : IZisWindowCreator
    {
        private string instanceType = "FileExportDialog";
        #region IZisWindowCreator Members
        public object CreateInstance(System.Windows.Data.DataSourceProvider dataSourceProvider)
        {
            AimFileExportFrame fileExport;
            Window window = null;

            // Width starts at 300, but SizeToContent below resizes the window to fit the export
            // frame, with 50 as the minimum in each direction.
            window = new Zenlelio.Micro.Controls.WindowFrame();
            fileExport = new AimFileExportFrame();
            window.AllowsTransparency = true;
            window.MinWidth = 50;
            window.MinHeight = 50;
            window.Width = 300;
            window.SizeToContent = SizeToContent.WidthAndHeight;
            window.ClipToBounds = false;
            window.Topmost = true;
            window.ShowInTaskbar = false;
            window.ResizeMode = System.Windows.ResizeMode.NoResize;
            window.Content = fileExport;
            // Throws InvalidCastException if the frame's content is not an AimFileExportControl.
            window.Title = ((AimFileExportControl)fileExport.Content).Title;

            if (window != null)
            {
                window.Owner = System.Windows.Application.Current.MainWindow;
                window.DataContext = dataSourceProvider;


                // Blocks until the user closes the dialog, so the data context is already set
                // while the user edits.
                window.ShowDialog();


            }

            return window;
        }
        #endregion

        #region IZisWindowCreator Members
        public string InstanceType
        {
            get
            {
                return instanceType;
            }
            set
            {
                instanceType = value;
            }
        }
        #endregion
    }
}
