using System;
using System.Windows;
using System.Windows.Data;
using Zenlelio.Micro.AIM.Dynamics;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Interface;

namespace Zenlelio.Micro.AIM
{
    /// <summary>
    /// Window creator that starts the dye database dialog
    /// </summary>
    class ZisUiDyeDatabaseWindowCreator : IZisWindowCreator
    {	
        private String instanceType = "DyeDatabaseDialog";

        /// <summary>
        /// Instantiantes the selected type and sets the specified data provider as the data context.
        /// </summary> 
        /// <param name="dataSourceProvider">The ObjectDataProvider used as the data context of the window</param>
        /// <returns>The modal window that hosts the AimDyeDatabaseFrame</returns>
        public object CreateInstance(System.Windows.Data.DataSourceProvider dataSourceProvider)
        {
            // Builds the dye database dialog, shows it modally over the main window and returns it
            // only after the user closes it.
            AimDyeDatabaseFrame dyeDatabase;

            Window window = null;
            window = new WindowFrame();
            dyeDatabase = new AimDyeDatabaseFrame();
          

            // Transparency has to be set before the window is first shown, because WPF rejects the
            // change afterwards.
            window.AllowsTransparency = true;
            window.MinWidth = 50;
            window.MinHeight = 50;

            window.Width = 300;
            // Content sizing takes over from the width of 300, so the dialog grows or shrinks to
            // fit the frame it hosts.
            window.SizeToContent = SizeToContent.WidthAndHeight;
            window.ClipToBounds = false;
            window.Topmost = true;
            window.ShowInTaskbar = false;
   
            window.ResizeMode = ResizeMode.NoResize;
            window.Content = dyeDatabase;
            // The title comes from the hosted control, so the frame's Content must be an
            // AimDyeDatabaseControl or this line throws.
            window.Title = (dyeDatabase.Content as AimDyeDatabaseControl).Title;

            if (window != null)
            {
                // With the main window as owner, the dialog stays above it and is centred and
                // minimised along with it.
                window.Owner = System.Windows.Application.Current.MainWindow;

                System.Windows.Data.ObjectDataProvider adp = dataSourceProvider as System.Windows.Data.ObjectDataProvider;
                WindowCanChangeData tempObject = adp.ObjectInstance as WindowCanChangeData;


                // The provider itself is the data context, so bindings inside the dialog resolve
                // against the object it supplies.
                window.DataContext = dataSourceProvider;
                // This call blocks until the dialog closes, so the caller receives a window that
                // has already been shut.
                window.ShowDialog();
            }

            return window;
        }

        /// <summary>
        /// Gets or sets the instance type. Here that is again the name of the dialog
        /// </summary>
        public String InstanceType { get { return instanceType; } set { instanceType = value; } }
    }
}
