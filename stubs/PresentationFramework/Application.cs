// Stand-in for WPF's System.Windows.Application under Mono (runtime only): the process's application object (Current), its resources, main window and Exit event, which the application context reads at its start; a program without one, such as the service, has none (Current null).
using System.Windows.Threading;

namespace System.Windows
{
    public class Application : DispatcherObject
    {
        private ResourceDictionary resources;

        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }

        public ResourceDictionary Resources
        {
            get { return resources ?? (resources = new ResourceDictionary()); }
            set { resources = value; }
        }

        public Window MainWindow { get; set; }

        public event ExitEventHandler Exit;

        public void Shutdown()
        {
            Exit?.Invoke(this, new ExitEventArgs());
        }
    }
}
