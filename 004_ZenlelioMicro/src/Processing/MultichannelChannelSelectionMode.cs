/*
 * Use all channels, or only those a subset definition names.
 */
namespace Zenlelio.Micro.Processing
{
  /// <summary>
  /// Which channels are selected.
  /// </summary>
  public enum MultichannelChannelSelectionMode
  {
    AllChannels,
    SubsetDefinition,
  }
}
