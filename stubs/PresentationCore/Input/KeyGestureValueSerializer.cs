// Stand-in for WPF's System.Windows.Input.KeyGestureValueSerializer under Mono (runtime only): reads a key gesture written as "Ctrl+Shift+S" (modifiers, then the key, joined by '+').
using System.Windows.Markup;

namespace System.Windows.Input
{
    public class KeyGestureValueSerializer : ValueSerializer
    {
        public override bool CanConvertFromString(string value, IValueSerializerContext context)
        {
            return true;
        }

        public override object ConvertFromString(string value, IValueSerializerContext context)
        {
            if (string.IsNullOrWhiteSpace(value))
                return null;
            // Unlike WPF's converter, no display string after a comma is split off, so
            // "Ctrl+S,Save" fails as a key name.
            string[] parts = value.Split('+');
            ModifierKeys modifiers = ModifierKeys.None;
            for (int i = 0; i < parts.Length - 1; i++)
            {
                string part = parts[i].Trim();
                if (string.Equals(part, "Ctrl", StringComparison.OrdinalIgnoreCase))
                    part = "Control";
                modifiers |= (ModifierKeys)Enum.Parse(typeof(ModifierKeys), part, true);
            }
            Key key = (Key)Enum.Parse(typeof(Key), parts[parts.Length - 1].Trim(), true);
            return new KeyGesture(key, modifiers);
        }
    }
}
