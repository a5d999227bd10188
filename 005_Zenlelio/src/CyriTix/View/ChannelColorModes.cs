using System;

namespace CyriTix.View
{
    /// <summary>Specifies the color modes used to visualize the channels.</summary>
    [Flags]
    public enum ChannelColorModes
    {
        /// <summary>
        /// Indeterminate mode.
        /// <remarks>
        /// Indeterminate mode means that the color mode is not known or determinable.
        /// </remarks>
        /// </summary>
        Indeterminate = 0,
        /// <summary>Single channel visualization mode.</summary>
        None = 0x1,
        /// <summary>Color channel visualization mode.</summary>
        Color = 0x2,
        /// <summary>Palette channel visualization mode.</summary>
        Palette = 0x4,
        /// <summary>Dye channel visualization mode.</summary>
        Dye = 0x8,
        /// <summary>Custom channel visualization mode.</summary>
        Custom = 0x10,
        /// <summary>Depth channel visualization mode.</summary>
        Depth = 0x20,
        /// <summary>Combination of <see cref="Color"/>, <see cref="Dye"/> 
        /// and <see cref="Custom"/>.</summary>
        Monochrome = (Color | Dye | Custom),
        /// <summary>All channel color modes.</summary>
        All = (None | Color | Dye | Palette | Custom | Depth),
        /// <summary>Black-and-white (grey) channel visualization mode.</summary>
        BlackAndWhite = 0x40,
        /// <summary>Predefined channel visualization mode: the channel's set color is used as is.</summary>
        Predefined = 0x80,
        /// <summary>Tint mode: a linear palette from black to the channel color (drawn as <see cref="Color"/>).</summary>
        Tints = 0x100,
        // Names that callers of another version use: they act as the default
        Grayscale = 1 << 9,
        HueSaturationIntensity = 1 << 10,
        SingleColor = 1 << 11,
        UserColor = 1 << 12,
        UserPalette = 1 << 13,
        // Names that callers of another version use
        Multiple = 1 << 14,
        Default = 1 << 15,
        Limit = 1 << 16,
        ColorOrLut = 1 << 17,
        LuminanceLut = 1 << 18,
        ThermographicLut = 1 << 19,
        Blue = 1 << 20,
        Green = 1 << 21,
        Pseudo = 1 << 22,
        Red = 1 << 23,
        Neutral = 1 << 24,
        // Single-component data shown in one colour (013's ImageDocumentFactory)
        // Names that callers of another version use
        Overlay = 1 << 25,
        PseudoPhysicalColor = 1 << 26,
        RGB = 1 << 27,
        Original = 1 << 28,
        // The acquisition's name (013 ExperimentImageDisplaySettingsHelper): false colour is pseudo colour
        Spectrum = 1 << 29,
        OwnColor = 1 << 30,
        RangeIndicator = 1 << 31,
    }
}
