/*
 * The options of the ffmpeg H264 movie writer: the shared movie options with a quality. A type of its
 * own, so that the writer recognises its options when it maps the quality to a bit rate.
 */
namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Options for writing H264 movie files with ffmpeg.
    /// </summary>
    public class ExportImageWriterMovieOptionsFfmpegH264 : ExportImageWriterMovieQualityOptions
    {
    }
}
