// Stand-in for WPF's System.Windows.Input.KeyGesture under Mono (runtime only): a key with modifier keys that starts a command (the UI configuration's KeyGesture).
namespace System.Windows.Input
{
    public class KeyGesture : InputGesture
    {
        public KeyGesture(Key key, ModifierKeys modifiers)
        {
            Key = key;
            Modifiers = modifiers;
        }

        public Key Key { get; }

        public ModifierKeys Modifiers { get; }
    }
}
