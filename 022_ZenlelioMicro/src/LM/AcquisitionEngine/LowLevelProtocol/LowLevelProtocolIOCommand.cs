/*
 * A command that refers to an I/O port by a string key, stored in a nested IOPort element below
 * the base command attributes.
 */
namespace Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol
{
  using Zenlelio.Micro.Components.RTServer;
  using Zenlelio.Micro.Processing;

  public class LowLevelProtocolIOCommand : LowLevelProtocolCommand
  {
    public LowLevelProtocolIOCommand() :  this(string.Empty, "", "") 
    {
    }

    public LowLevelProtocolIOCommand(string owner = "", string name = "", string portKey = "")
      : base(owner, name)
    {
      this.PortKey = portKey;
    }

    public string PortKey { get; set; }

    public override void Reset()
    {
      base.Reset();

      this.PortKey = string.Empty;
    }

    protected override void SaveToXmlCore(IXStorage st)
    {
      base.SaveToXmlCore(st);

      // The key sits in its own IOPort child element rather than as an attribute on the command
      // node.
      IXStorage ioPortStorage = st.AddElement("IOPort");
      if (ioPortStorage != null)
      {
        ioPortStorage.SetAttributeValue("PortKey", this.PortKey);
      }
    }

    protected override void LoadFromXmlCore(IXStorage st)
    {
      base.LoadFromXmlCore(st);

      IXStorage ioPortStorage = st.GetElement("IOPort");
      // With no IOPort element, the key stays empty as Reset left it.
      if (ioPortStorage != null)
      {
        this.PortKey = ioPortStorage.GetAttributeValue("PortKey", string.Empty);
      }
    }
  }
}
