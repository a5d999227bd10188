/*
 * Base for every low-level protocol command: it gives each instance an owner, a name and a unique
 * id, and stores them as XML attributes through IXStorage. Subclasses extend Reset, SaveToXmlCore
 * and LoadFromXmlCore, calling the base first, so the attributes written here appear on every
 * command node.
 */
namespace Zenlelio.Micro.LM.AcquisitionEngine
{
  using Zenlelio.Micro.Diagnostics;
  using System;

  public class LowLevelProtocolCommand :
      IXPersistable
  {
    private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(LowLevelProtocolCommand));

    public LowLevelProtocolCommand() :  this(string.Empty, "")
    {
    }

    public LowLevelProtocolCommand(string owner = "", string name = "")
    {
      this.Reset();

      this.Owner = owner;
      this.Name = name;
      // Id is a new GUID written as 32 hex digits without hyphens; Reset does not touch it, so it
      // stays unique per instance unless a load overwrites it.
      this.Id  = Guid.NewGuid().ToString("N");
    }

    public virtual ILog2 Log { get { return log; } }
    public string Name { get; set; }
    public string Owner { get; set; }

    public string Id { get; set; }

    public virtual void Reset()
    {
      this.Name = string.Empty;
      this.Owner = string.Empty;
    }

    public void SaveToXml(IXStorage st)
    {
      this.SaveToXmlCore(st);
    }

    public virtual void LoadFromXml(IXStorage st)
    {
      this.Reset();

      try
      {
        // A mismatch is only logged; the data is still read into this instance.
        if (st.GetAttributeValue("Type", string.Empty) != this.GetType().Name)
        {
          log.WarnFormat("LoadFromXml(): Type mismatch! Expected: '{0}', found: '{1}'", this.GetType().Name, st.GetAttributeValue("Type", string.Empty));
        }
        this.LoadFromXmlCore(st);
      }
      catch (Exception e)
      {
        log.WarnFormat("LoadFromXml(): Caught exception: {0}", e.Message);
      }
    }

    protected virtual void SaveToXmlCore(IXStorage st)
    {
      // This short class name is what the task and protocol loaders use to choose which type to
      // create.
      st.SetAttributeValue("Type", this.GetType().Name);
      st.SetAttributeValue("Name", this.Name);
      st.SetAttributeValue("Owner", this.Owner);

      st.SetAttributeValue("GUID", this.Id);
    }

    protected virtual void LoadFromXmlCore(IXStorage st)
    {
      this.Name = st.GetAttributeValue("Name", this.Name);
      this.Owner = st.GetAttributeValue("Owner", this.Owner);

      // If GUID is absent, the id set by the constructor is kept, because Reset leaves Id
      // unchanged.
      this.Id = st.GetAttributeValue("GUID", this.Id);
    }
  }
}
