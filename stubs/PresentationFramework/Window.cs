// Stand-in for WPF's System.Windows.Window under Mono (runtime only): the class that the application's commands are bound to (CommandManager class bindings) and that the service distributor's windows are; closing the main window ends the application.
using System.Windows.Controls;

namespace System.Windows
{
    public class Window : ContentControl
    {
        public event EventHandler Closed;

        public void Close()
        {
            Closed?.Invoke(this, EventArgs.Empty);
            if (Application.Current != null && Application.Current.MainWindow == this)
                Application.Current.Shutdown();
        }
    }
}
