// Stand-in for WPF's Microsoft.Win32.CommonDialog under Mono (runtime only): a dialog with no display to show on, so ShowDialog reports it closed without a choice.
namespace Microsoft.Win32
{
    public abstract class CommonDialog
    {
        public bool? ShowDialog()
        {
            return false;
        }
    }
}
