// Stand-in for WPF's System.Windows.FontWeight under Mono (runtime only): the type of the layers view model's font field, so that ZEN's application class, which holds that view model, loads when the document area asks whether it runs.
namespace System.Windows
{
    public struct FontWeight
    {
    }
}
