/*
 * Analog output command: an I/O port command that also carries a double value, saved as a
 * culture-invariant Value attribute.
 */
namespace Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol
{
  using Zenlelio.Micro.Components.RTServer;
  using Zenlelio.Micro.Processing;
  using Zenlelio.Micro.Utilities;

  public class LowLevelProtocolAOutCommand : LowLevelProtocolIOCommand
  {
    public LowLevelProtocolAOutCommand() :  this(string.Empty, "", "", 0) 
    {
    }

    public LowLevelProtocolAOutCommand(string owner = "", string name = "", string portKey = "", double value = 0)
      : base(owner, name, portKey)
    {
      this.Value = value;
    }

    public double Value { get; set; }


    protected override void SaveToXmlCore(IXStorage st)
    {
      base.SaveToXmlCore(st);

      // Invariant formatting keeps the decimal separator the same on every machine.
      st.SetAttributeValue("Value", PropertyConverter.GetInvariantStringFromDouble(this.Value));
    }

    protected override void LoadFromXmlCore(IXStorage st)
    {
      base.LoadFromXmlCore(st);

      // Falls back to 0.0 rather than to the current value, because Reset does not clear Value.
      this.Value = st.GetAttributeValue("Value", 0.0);
    }

  }
}
