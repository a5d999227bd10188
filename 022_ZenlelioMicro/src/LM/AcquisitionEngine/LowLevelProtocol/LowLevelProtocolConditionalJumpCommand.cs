/*
 * A command holding a condition and a target command id string, saved as a JumpNotZeroCommandId
 * attribute plus a child element for the condition.
 */
namespace Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol
{
  using Zenlelio.Micro.Components.RTServer;
  using Zenlelio.Micro.Processing;

  public class LowLevelProtocolConditionalJumpCommand : LowLevelProtocolCommand
  {
    public LowLevelProtocolConditionalJumpCommand() :  this(string.Empty, "") 
    {
    }

    public LowLevelProtocolConditionalJumpCommand(string owner = "", string name = "")
      : base(owner, name)
    {
    }
 
    public LowLevelProtocolConditionBase Condition { get; set; }
    public string JumpNotZeroCommandId { get; set; }

    public override void Reset()
    {
      base.Reset();

      this.Condition = null;
      this.JumpNotZeroCommandId = string.Empty;
    }

    protected override void SaveToXmlCore(IXStorage st)
    {
      base.SaveToXmlCore(st);

      st.SetAttributeValue("JumpNotZeroCommandId", this.JumpNotZeroCommandId);

      if (this.Condition != null)
      {
        // The element is named after the condition's runtime class name, and the condition writes
        // its own Type attribute inside it.
        IXStorage conditionStorage = st.AddElement(this.Condition.GetType().Name);
        this.Condition.SaveToXml(conditionStorage);
      }
    }
  }
}
