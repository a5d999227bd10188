// Stand-in for WPF's System.Windows.MessageBoxResult under Mono (runtime only): the button a message box was closed with (the return type of ExtendedMessageBox.Show, which the function parameter persistence names).
namespace System.Windows
{
    public enum MessageBoxResult
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Yes = 6,
        No = 7,
    }
}
