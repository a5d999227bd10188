// Stand-in for WPF's System.Windows.ExitEventArgs under Mono (runtime only): the arguments of Application.Exit, with the exit code.
namespace System.Windows
{
    public class ExitEventArgs : EventArgs
    {
        public int ApplicationExitCode { get; set; }
    }
}
