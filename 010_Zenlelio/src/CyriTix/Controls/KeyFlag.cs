namespace CyriTix.Controls
{
    using System;

    /// <summary>
    /// Modifier keys held down in <see cref="Image2dViewControl"/>: set on key down, toggled off on key up.
    /// </summary>
    [Flags]
    internal enum KeyFlag
    {
        None = 0,
        Ctrl = 1,
        Alt = 2,
        Shift = 4
    }
}
