// Runtime-only stand-in for WPF's Application (PresentationFramework): code that asks for the running WPF application (a camera manager's constructor) binds under Mono; a program without one, such as the service, has none.
using System.Windows.Threading;

namespace System.Windows
{
    public class Application : DispatcherObject
    {
        public static Application Current
        {
            get { return null; }
        }
    }
}
