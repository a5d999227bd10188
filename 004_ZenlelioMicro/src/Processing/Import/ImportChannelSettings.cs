/*
 * Wraps one ChannelSetting so it can be stored as a ChannelSetting child element inside a Channel
 * entry of the import settings.
 */
using CyriTix.View;

namespace Zenlelio.Micro.Processing.Import
{
  public class ImportChannelSettings : IXPersistable
  {
    #region Fields (1) 

    private ChannelSetting setting;

    #endregion Fields 

    #region Constructors (2) 

    public ImportChannelSettings(ChannelSetting channelSetting)
    {
      this.ChannelSetting = channelSetting;
    }

    /// <summary>
    /// Leaves ChannelSetting null, and LoadFromXml loads into the existing object without creating
    /// one, so a setting must be assigned before loading.
    /// </summary>
    private ImportChannelSettings()
    {
    }

    #endregion Constructors 

    #region Properties (1) 

    public ChannelSetting ChannelSetting
    {
      get
      {
        return setting;
      }
      set
      {
        this.setting = value;
      }
    }

    #endregion Properties 

    #region Methods (2) 

    public void LoadFromXml(IXStorage st)
    {
      var stor = st.GetElement(@"ChannelSetting");
      if (stor != null)
      {
        stor.LoadElementData(this.ChannelSetting);
      }
    }

    public void SaveToXml(IXStorage st)
    {
      // The output sits in a ChannelSetting element, which LoadFromXml looks up by the same name.
      var stor = st.AddElement(@"ChannelSetting");
      this.ChannelSetting.SaveToXml(stor);
    }

    #endregion Methods 
  }
}
