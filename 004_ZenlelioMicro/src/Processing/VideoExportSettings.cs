/*
 * Carries the frame-timing and image-scaling choices for a movie export as a value type, which
 * ImageExporterOptions fills from movie settings. Both enums start with Invalid, so a
 * default-constructed instance reports itself as not valid until both modes are set.
 * SourceFrameDurationFixed is only filled for the fixed-duration mode.
 */
namespace Zenlelio.Micro.Processing
{
    public struct VideoExportSettings
    {
        public enum FramerateMatchingMode
        {
            // This means the settings have not been read from the transit structure
            Invalid,
            // Movie is created using a fixed framerate (typical: 25 frames/sec)
            FixedFrameDuration,
            // Use 'OneToOne' when exporting a timeline series (no regard about the time stamps)
            OneToOne,
            // Use 'Acquisition Time' when exporting a multichannel live scan series
            AcquisitionTime
        }

        public enum ImageSizeMappingMode
        {
            // This means the settings have not been read from the transit structure
            Invalid,
            // Source image will be drawn without any scaling
            StretchNone,
            // Source image will be stretched to result video size
            StretchFill,
            // Preserves source image AR. (if not fully visible, the other dimension is lowered using the largest
            // aspect-preserved factor (e.g. letterboxing)
            StretchUniform,
            // Preserves AR (i.e. water map effect) 
            StretchUniformToFill
        }

        public FramerateMatchingMode FrameRateMatchingMode { get; set; }
        public ImageSizeMappingMode ImageSizeMapping { get; set; }
        public double SourceFrameDurationFixed { get; set; }
        /// <summary>
        /// True only when both the frame-rate mode and the size mapping have moved off Invalid;
        /// SourceFrameDurationFixed is not checked, so a zero duration still counts as valid.
        /// </summary>
        public bool Valid
        {
            get
            {
                if ((FrameRateMatchingMode == FramerateMatchingMode.Invalid) ||
                    (ImageSizeMapping == ImageSizeMappingMode.Invalid)
                   )
                    return false;

                return true;
            }
        }
    }
}
