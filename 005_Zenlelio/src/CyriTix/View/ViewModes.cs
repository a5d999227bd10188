/*
 * Declares two plain enums, one for quick color setup choices and one for kinds of user input
 * event.
 */
namespace CyriTix.View
{
    /// <summary>
    /// Values run 0 to 15 without gaps: the eight implicit members take 0 to 7, and the explicit
    /// ones continue at 8.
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
        Palette,
        // Names that callers of another version use
        AdditionalReferencePalette = 8,
        ReferenceDark = 9,
        ReferenceMiddle = 10,
        ReferenceBright = 11,
        ReferenceHighlight = 12,
        AdditionalReference = 13,
        Spectrum = 14,
        Inverse = 15,
    }

    /// <summary>
    /// Values run 0 to 10 without gaps, with the explicit ones following MouseWheel's implicit 6.
    /// </summary>
    public enum UserInteractionMode
    {
        None,
        MouseDown,
        MouseUp,
        MouseMove,
        KeyDown,
        KeyUp,
        MouseWheel,
        // Names that callers of another version use
        Move = 7,
        Wheel = 8,
        Normal = 9,
        TransformWindowLevelCenterWidth = 10,
        
    }
}
