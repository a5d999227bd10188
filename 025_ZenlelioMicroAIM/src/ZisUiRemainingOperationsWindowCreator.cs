using System.Windows.Data;
using Zenlelio.Micro.Interface;
using Zenlelio.Micro.Controls;
using System.Windows;
using Zenlelio.Micro.Utilities;
using System.Windows.Controls;

namespace Zenlelio.Micro.AIM
{
    /// <summary>
    /// Produces a new remaining operations window instance.
    /// </summary>
    class ZisUiRemainingOperationsWindowCreator: IZisWindowCreator
    {
        private string instanceType = "RemainingOperations";

        /// <summary>
        /// Sets or retrieves the instance type that this creator is able to create.
        /// </summary>
        public string InstanceType
        {
            get { return instanceType; }
            set { instanceType = value; }
        }

        /// <summary>
        /// Creates a new remaining operations window instance.
        /// </summary>
        /// <param name="dataSourceProvider">A data source provider.</param>
        /// <returns>The new instance.</returns>
        public object CreateInstance(DataSourceProvider dataSourceProvider)
        {
            Window wMsg = null;  // Must be Window by definition.
            AimRemainingOperationsFrame newms;     // Declaration

            wMsg = new WindowFrame();  // Declaration
            // The frame must exist before its Content is read for the title below.
            newms = new AimRemainingOperationsFrame();

            if (wMsg != null)
            {
                wMsg.AllowsTransparency = true;

                wMsg.MinWidth = 50;
                wMsg.MinHeight = 50;
                // SizeToContent is set afterwards, so the width of 300 is only a starting value
                // that the content size overrides.
                wMsg.Width = 300;
                wMsg.SizeToContent = SizeToContent.WidthAndHeight;
                wMsg.ClipToBounds = false;
                wMsg.Topmost = true;
                wMsg.ShowInTaskbar = false;
                wMsg.ResizeMode = ResizeMode.NoResize;

                wMsg.Content = newms;
                // Assumes the frame's Content is an AimRemainingOperationsControl; any other
                // content makes the cast null and reading Title throws.
                wMsg.Title = (newms.Content as AimRemainingOperationsControl).Title;
            }

            if (wMsg != null)
            {
                wMsg.Owner = System.Windows.Application.Current.MainWindow;

                // Only ObjectDataProvider is supported by this creator.
                ObjectDataProvider dataProvider = dataSourceProvider as ObjectDataProvider;
                // Reading ObjectInstance on a non-ObjectDataProvider argument dereferences null
                // and throws before the dialog opens.
                _ = dataProvider.ObjectInstance;

                wMsg.DataContext = dataSourceProvider;

                // ShowDialog blocks until the window closes, so the returned window is already
                // closed.
                wMsg.ShowDialog();
            }

            return wMsg;
        }
    }
}
