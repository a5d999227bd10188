using System;
using System.Windows.Data;
using Zenlelio.Micro.Interface;
using Zenlelio.Micro.Controls;
using System.Windows;
using Zenlelio.Micro.Utilities;
using System.Windows.Controls;
using System.Reflection;

namespace Zenlelio.Micro.AIM
{
    /// <summary>
    /// Produces a new VSTA macro window instance.
    /// </summary>
    class ZisUiVSTAMacroWindowCreator: IZisWindowCreator
    {
        private string instanceType = "VSTAMacroWindow";

        /// <summary>
        /// Sets or retrieves the instance type that this creator is able to create.
        /// </summary>
        public string InstanceType
        {
            get { return instanceType; }
            set { instanceType = value; }
        }

        /// <summary>
        /// Creates a new VSTA macro window instance.
        /// </summary>
        /// <param name="dataSourceProvider">A data source provider.</param>
        /// <returns>The new instance.</returns>
        public object CreateInstance(DataSourceProvider dataSourceProvider)
        {
            // Stays null and is returned as null whenever no macro manager is available or it
            // yields no content.
            Window wMsg = null;  // Must be Window by definition.


            AIMApplicationContext aimContext = AIMApplicationContext.Current;

            if (aimContext.VSTAManager == null)
                return wMsg;

            Type vstaAddInType = aimContext.VSTAManager.GetType();


            // Looked up by name through reflection, so a renamed or missing ShowMacroManager
            // method leaves this creator returning null instead of failing at build time.
            MethodInfo mi = vstaAddInType.GetMethod("ShowMacroManager");

            if (mi == null)
                return wMsg;

            // The second slot acts as an out parameter: Invoke writes the produced control back
            // into this array, which is why it is read after the call.
            object[] arguments = { true, null };

            mi.Invoke(aimContext.VSTAManager, arguments);

            // Only a ContentControl can be hosted, so any other result means no window is created.
            if (!(arguments[1] is ContentControl))
            {
                return wMsg;
            }

            wMsg = new WindowFrame();  // Declaration

            if (wMsg != null)
            {
                wMsg.AllowsTransparency = true;
                wMsg.Title = "VSTA Macros";
                wMsg.MinWidth = 50;
                wMsg.MinHeight = 50;
                // With SizeToContent set, the window takes its size from the macro manager
                // content; MinWidth and MinHeight only stop it collapsing below 50.
                wMsg.SizeToContent = SizeToContent.WidthAndHeight;
                wMsg.ClipToBounds = false;
                wMsg.Topmost = false;
                wMsg.ShowInTaskbar = false;
                wMsg.ResizeMode = ResizeMode.NoResize;


                wMsg.Content = arguments[1] as ContentControl;
                wMsg.Owner = System.Windows.Application.Current.MainWindow;
                // Show is modeless, so this returns at once while the window stays open.
                wMsg.Show();
            }

            return wMsg;
        }
    }
}
