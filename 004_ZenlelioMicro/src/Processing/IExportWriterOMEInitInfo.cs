/*
 * Adds the image document and subset info for OME export; GetOMEChannelInfo fills one channel's
 * info by reference and returns a bool.
 */
namespace Zenlelio.Micro.Processing
{
  using CyriTix;

  /// <summary>
  /// Options to initialize an OME export writer.
  /// </summary>
  internal interface IExportWriterOMEInitInfo : IExportWriterInitOptions
  {
    ImageDocument ImgDocument { get; }

    SubsetInfo SubSetInfo { get; }

    bool GetOMEChannelInfo(int channelNo, ref OMEChannelInfo info);
  }
}
