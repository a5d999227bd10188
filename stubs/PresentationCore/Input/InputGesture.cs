// Stand-in for WPF's System.Windows.Input.InputGesture under Mono (runtime only): the base of the gestures that start a command.
namespace System.Windows.Input
{
    public abstract class InputGesture
    {
    }
}
