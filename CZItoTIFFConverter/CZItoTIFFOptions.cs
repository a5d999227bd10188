/*
 * Holds the settings of one conversion job for Converter, which only reads them. The constructor
 * repeats the DefaultValue attributes, so an object built without the command-line parser still
 * starts with quality 90, one writer and divisor d1. The flags below interact in Converter: UseLZW
 * overrides NoJPEG and Quality, and OriginalFL and ApplyDisplaySettingBF decide whether a channel
 * is mapped to 8 bit.
 */
using CommandLine;

namespace CZItoTIFFConverter
{
    /// <summary>
    /// One conversion job: the options of the CL verb, and the fields of a job in an XML job file.
    /// </summary>
    public class CZItoTIFFOptions
    {
        public CZItoTIFFOptions()
        {
            Quality = 90;
            Writers = 1;
            Zoom = Divisor.d1;
        }

        [Option('i', "input", HelpText = "Input CZI file.")]
        public string InputFile { get; set; }

        [Option('t', "target", HelpText = "Output folder of the TIFF files.")]
        public string OutputFolder { get; set; }

        /// <summary>
        /// Converter passes Quality on only when JPEG compression is chosen, that is for 8-bit
        /// output with neither UseLZW nor NoJPEG set; this class does not check the 1 to 100 range.
        /// </summary>
        [Option('q', "quality", DefaultValue = 90, HelpText = "JPEG quality, 1 to 100.")]
        public int Quality { get; set; }

        /// <summary>
        /// Converter uses Math.Max(1, Writers) as the degree of parallelism, so zero or a negative
        /// value writes one file at a time.
        /// </summary>
        [Option('w', "writers", DefaultValue = 1, HelpText = "Number of TIFF files written at the same time, 1 to 98.")]
        public int Writers { get; set; }

        /// <summary>
        /// Converter casts the enum to int and uses that number as the pixel divisor, doubling it
        /// for each pyramid level.
        /// </summary>
        [Option('z', "zoom", DefaultValue = Divisor.d1, HelpText = "Zoom divisor: d1, d2, d4 ... d256.")]
        public Divisor Zoom { get; set; }

        [Option('n', "nojpeg", HelpText = "Never use JPEG compression.")]
        public bool NoJPEG { get; set; }

        /// <summary>
        /// With UseLZW set, NoJPEG and Quality have no effect, because LZW is checked first.
        /// </summary>
        [Option('l', "lzw", HelpText = "Use LZW compression.")]
        public bool UseLZW { get; set; }

        [Option('b', "bigtiff", HelpText = "Write BigTIFF files.")]
        public bool BigTIFF { get; set; }

        [Option('c', "displaysettingbf", HelpText = "Apply the display setting to brightfield (color) images.")]
        public bool ApplyDisplaySettingBF { get; set; }

        /// <summary>
        /// Gray channels are mapped to 8 bit by default; with this flag they keep their source bit
        /// depth, 16 or 32 bits, and are not JPEG compressed.
        /// </summary>
        [Option('o', "originalfl", HelpText = "Keep the original data of fluorescence (gray) channels instead of applying the display setting.")]
        public bool OriginalFL { get; set; }

        [Option('s', "splitscenes", HelpText = "Write one file per scene.")]
        public bool SplitScenes { get; set; }

        [Option('p', "pyramid", HelpText = "Add the pyramid levels (each half the size of the one before).")]
        public bool Pyramid { get; set; }

        [Option('a', "attachments", HelpText = "Write the attachments as files.")]
        public bool Attachments { get; set; }

        [Option('S', "scenenames", HelpText = "Use the scene names in the file names.")]
        public bool SceneNames { get; set; }

        [Option('f', "channelnames", HelpText = "Use the channel names in the file names.")]
        public bool ChannelNames { get; set; }
    }
}
