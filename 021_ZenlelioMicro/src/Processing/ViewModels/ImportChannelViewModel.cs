/*
 * One row of the channel list of an image import: the channel's setting (name, colour, dye), the
 * dye or contrast method chosen for it and its 1-based number in the list. Choosing a dye writes
 * its name to the setting; the setting takes the dye's colour too while its colour is still the
 * default or the previous dye's, so a colour the user picked is kept.
 */
using CyriTix.View;
using Zenlelio.Micro.LM;

namespace Zenlelio.Micro.Processing.ViewModels
{
  public class ImportChannelViewModel : Zenlelio.Micro.ViewModelBase
  {
    private readonly ChannelSetting channelSetting;
    private ChannelContrastObject selectedContrastObject;
    private int channelNumber;

    public ImportChannelViewModel(ChannelSetting channelSetting)
    {
      this.channelSetting = channelSetting;
    }

    public ChannelSetting ChannelSetting
    {
      get { return this.channelSetting; }
    }

    public ChannelContrastObject SelectedContrastObject
    {
      get
      {
        return this.selectedContrastObject;
      }
      set
      {
        if (this.selectedContrastObject == value)
          return;

        var previous = this.selectedContrastObject;
        this.selectedContrastObject = value;
        if (value != null)
        {
          if (this.channelSetting.HasDefaultColor || (previous != null && this.channelSetting.Color == previous.Color))
            this.channelSetting.Color = value.Color;
          this.channelSetting.DyeName = value.Name;
        }
        this.OnPropertyChanged("SelectedContrastObject");
      }
    }

    public int ChannelNumber
    {
      get
      {
        return this.channelNumber;
      }
      set
      {
        if (this.channelNumber != value)
        {
          this.channelNumber = value;
          this.OnPropertyChanged("ChannelNumber");
        }
      }
    }
  }
}
