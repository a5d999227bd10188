// Stand-in for WPF's System.Windows.Input.RoutedUICommand under Mono (runtime only): a routed command with the text that menus show for it.
namespace System.Windows.Input
{
    public class RoutedUICommand : RoutedCommand
    {
        public RoutedUICommand(string text, string name, Type ownerType)
            : base(name, ownerType)
        {
            Text = text;
        }

        public string Text { get; set; }
    }
}
