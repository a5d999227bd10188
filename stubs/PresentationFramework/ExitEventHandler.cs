// Stand-in for WPF's System.Windows.ExitEventHandler under Mono (runtime only): the handler of Application.Exit.
namespace System.Windows
{
    public delegate void ExitEventHandler(object sender, ExitEventArgs e);
}
