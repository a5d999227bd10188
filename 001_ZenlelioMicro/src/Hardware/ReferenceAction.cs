/*
 * Stands for another action looked up by key. It loads its own name and the target's key from
 * persisted attributes, resolves the target through the action manager on first use, and borrows
 * the target's timeout.
 */
using System;
using Zenlelio.Micro.Devices;

namespace Zenlelio.Micro.Hardware
{
  class ReferenceAction : ActionBase, IXPersistable
  {
    private string referenceName = string.Empty;
    private ActionBase reference = null;
    private int timeout = 0;

    public ReferenceAction()
      : base()
    {
    }

    public int Timeout
    {
      get
      {
        // The timeout is copied from the target only once. After the flag is set, later calls
        // return the stored value without consulting the target again.
        if (!IsTimeoutAvailable)
        {
          ActionBase target = Reference;
          if (target != null)
          {
            IsTimeoutAvailable = true;
            timeout = target.Timeout;
          }
        }

        return timeout;
      }

      protected set
      {
        timeout = value;
      }
    }

    internal ActionBase Reference
    {
      get
      {
        if (reference != null)
          return reference;

        reference = ActionManager.Instance.GetActionByKey(referenceName);

        return reference;
      }
    }

    internal string ReferenceName
    {
      get
      {
        return referenceName;
      }
    }

    public void LoadFromXml(IXStorage st)
    {
      if (st == null) throw new NullReferenceException();

      Name = st.GetAttributeValue("Name", string.Empty);
      referenceName = st.GetAttributeValue("Reference", string.Empty);
      // The cached target is cleared so the next Reference access looks it up again under the
      // newly loaded key.
      reference = null;
    }

    public void SaveToXml(IXStorage st)
    {
      if (st == null) throw new NullReferenceException();

      st.SetAttributeValue("Name", Name);
      st.SetAttributeValue("Reference", referenceName);
    }
  }
}
