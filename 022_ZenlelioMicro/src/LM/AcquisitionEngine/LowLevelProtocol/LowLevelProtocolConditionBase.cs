/*
 * Abstract base for low-level conditions, defining the logical operators and comparators that
 * subclasses use and the shared XML load and save steps around virtual hooks. Saving always writes
 * a Type attribute with the runtime class name before the subclass data; loading resets, checks
 * that attribute, then calls LoadFromXmlCore.
 */
namespace Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol
{
  using Zenlelio.Micro.Diagnostics;
  using System;

  public abstract class LowLevelProtocolConditionBase : IXPersistable
  {
    private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(LowLevelProtocolConditionBase));

    public enum LogicalOperators
    { 
      /// <summary>
      /// AND is pinned to 0 and OR follows as 1.
      /// </summary>
      LogicalAND = 0,
      LogicalOR,
    }

    public enum Comparators
    {
      EqualTo,
      NotEqualTo,
      GreaterThan,
      LessThan,
      GreaterThanOrEqualTo,
      LessThanOrEqualTo,
      IsMultiple,
    }


    protected LowLevelProtocolConditionBase()
    {
    }

    public abstract string GetSerializeName();

    public virtual void Reset()
    {
    }

    public virtual void LoadFromXml(IXStorage st)
    {
      this.Reset();

        try
        {
          // A type mismatch only warns, so loading continues into this instance; any exception is
          // logged rather than thrown.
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

    /// <summary>
    /// This method is not virtual, so every subclass writes Type before its own SaveToXmlCore data.
    /// </summary>
    public void SaveToXml(IXStorage st)
    {
      st.SetAttributeValue("Type", this.GetType().Name);

      this.SaveToXmlCore(st);
    }

    protected virtual void LoadFromXmlCore(IXStorage st)
    { 
    }

    protected virtual void SaveToXmlCore(IXStorage st)
    {
    }

  }

}
