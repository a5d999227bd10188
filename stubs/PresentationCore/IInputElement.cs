// Stand-in for WPF's System.Windows.IInputElement under Mono (runtime only): the target element that a routed command may be given.
namespace System.Windows
{
    public interface IInputElement
    {
    }
}
