/*
 * The options of the ffmpeg Mp4 movie writer: the shared movie options with a quality. A type of its
 * own, so that the writer recognises its options when it maps the quality to a bit rate.
 */
namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Options for writing Mp4 movie files with ffmpeg.
    /// </summary>
    public class ExportImageWriterMovieOptionsFfmpegMp4 : ExportImageWriterMovieQualityOptions
    {
    }
}
