namespace CyriTix.View
{
    /// <summary>
    /// Colour presets for quick channel setup; None is zero.
    /// </summary>
    public enum QuickColorSetupMode
    {
        None,
        Gray,
        BGR,
        GRB,
        RGB,
        Custom,
        Dye,
        Palette
    }

    /// <summary>
    /// Kinds of user input event; None is zero.
    /// </summary>
    public enum UserInteractionMode
    {
        None,
        MouseDown,
        MouseUp,
        MouseMove,
        KeyDown,
        KeyUp,
        MouseWheel
        
    }
}
