/*
 * Handle channels separately, as one composite, or both.
 */
namespace Zenlelio.Micro.Processing
{
  /// <summary>
  /// How multiple channels are handled.
  /// </summary>
  public enum MultichannelMode
  {
    DistinctChannels,
    ChannelComposite,
    DistinctChannelsAndComposite
  }
}
