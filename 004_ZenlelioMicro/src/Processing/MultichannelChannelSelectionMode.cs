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
    // Names that callers of another version use: they act as the default
    AllChannelsOfGroup,
  }
}
