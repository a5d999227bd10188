/*
 * A complete low-level protocol is a command that holds named sequences keyed by string, always
 * including one under "Main", plus a LoopCount. The constructor creates the main sequence, and
 * AddSequence enforces unique, non-empty keys. Saving writes one SubRoutine element per entry;
 * loading creates each sequence from its Type attribute and registers it by key.
 */
namespace Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol
{
  using Zenlelio.Micro.Diagnostics;
  using System;
  using System.Collections.Generic;
  using System.Threading.Tasks;

  public partial class LowLevelProtocol : LowLevelProtocolCommand
  {
    /// <summary>
    /// Defaults to 1 and is saved as the LoopCount attribute.
    /// </summary>
    private long loopCount = 1;
    private Dictionary<string, LowLevelProtocolSequence> subRoutines = new Dictionary<string, LowLevelProtocolSequence>();

    public LowLevelProtocol() :  this(string.Empty, "")
    {
    }

    public LowLevelProtocol(string owner = "", string protocolName = "")
      : base(owner, protocolName)
    {
      this.AddMainSequence();
    }

    public long LoopCount
    {
      get
      {
        return this.loopCount;
      }
      set
      {
        this.loopCount = value;
      }
    }

    public Dictionary<string, LowLevelProtocolSequence> SubRoutines
    {
      get
      {
        return this.subRoutines;
      }
      // Replacing the dictionary can drop the Main entry; MainSequence then rebuilds it on first
      // access.
      set
      {
        this.subRoutines = value;
      }
    }

    public LowLevelProtocolSequence MainSequence
    {
      get
      {
        LowLevelProtocolSequence mainSequence;
        // A missing Main entry is logged and replaced by a new empty sequence, so this getter
        // never returns null.
        if (!this.SubRoutines.TryGetValue("Main", out mainSequence))
        {
          Log.Error("failed to get 'MainSequence'!");
          mainSequence = this.AddMainSequence();
        }

        return mainSequence;
      }
    }

    public int GetCommandCount()
    {
      int commands = 0;
      foreach (KeyValuePair<string, LowLevelProtocolSequence> sequenceItem in this.SubRoutines)
      {
        if (sequenceItem.Value != null)
        {
          // Counts recursively inside every registered sequence, skipping null entries, so
          // sub-routines are counted along with Main.
          commands += sequenceItem.Value.GetCommandCount(true);
        }
      }
      return commands;
    }

    protected override void SaveToXmlCore(IXStorage st)
    {
      // Protocol data is written before the base Type, Name, Owner and GUID attributes.
      st.SetAttributeValue("LoopCount", this.LoopCount);

      foreach (KeyValuePair<string, LowLevelProtocolSequence> sequenceItem in this.SubRoutines)
      {
        IXStorage subRoutineStorage = st.AddElement("SubRoutine");

        if (subRoutineStorage != null)
        {
          // The key is stored on the same node that the sequence then writes its own data into.
          subRoutineStorage.SetAttributeValue("Key", sequenceItem.Key);

          sequenceItem.Value.SaveToXml(subRoutineStorage);
        }
      }
      base.SaveToXmlCore(st);
    }

    protected override void LoadFromXmlCore(IXStorage st)
    {
      base.LoadFromXmlCore(st);

      this.LoopCount = st.GetAttributeValue("LoopCount", this.LoopCount);

      this.subRoutines.Clear();
      foreach (IXStorage subRoutineStorage in st.GetElements("SubRoutine"))
      {
        LowLevelProtocolSequence subRoutine = null;

        string type = subRoutineStorage.GetAttributeValue("Type", string.Empty);
        // Type is a short class name resolved in this class's namespace; an object that is not a
        // LowLevelProtocolSequence is skipped by the as cast.
        var handle = Activator.CreateInstance(null, this.GetType().Namespace + "." + type);
        if (handle != null)
        {
          subRoutine = handle.Unwrap() as LowLevelProtocolSequence;
          if (subRoutine != null)
          {
            subRoutineStorage.LoadElementData(subRoutine);
            // The sequence is registered under the Key saved beside it; duplicate and empty keys
            // are logged and dropped.
            subRoutine.Key = subRoutineStorage.GetAttributeValue("Key", subRoutine.Key);
            this.AddSequence(subRoutine);
          }
        }
      }

      if (!this.subRoutines.ContainsKey("Main"))
      {
        this.AddMainSequence();
      }
    }

    private bool AddSequence(LowLevelProtocolSequence sequence)
    {
      // The first sequence added under a key wins; later ones with the same key are rejected and
      // false is returned.
      if (!string.IsNullOrEmpty(sequence.Key))
      {
        if (!this.subRoutines.ContainsKey(sequence.Key))
        {
          this.subRoutines.Add(sequence.Key, sequence);
          return true;
        }
        else
        {
          Log.Error("AddSequence(): Sequence with key '" + sequence.Key + "' already added!");
        }
      }
      else
      {
        Log.Error("AddSequence(): not allowed to add sequence with empty key!");
      }
      return false;
    }

    private LowLevelProtocolSequence AddMainSequence()
    {
      LowLevelProtocolSequence main = new LowLevelProtocolSequence();
      main.Key = "Main";
      this.AddSequence(main);
      return main;
    }

  }
}
