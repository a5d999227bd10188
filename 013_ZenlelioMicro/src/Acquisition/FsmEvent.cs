/*
 * Defines machine events as identity objects. Each instance gets a process-wide rising id that
 * serves as its hash code, while equality stays reference equality, so an event map finds a
 * transition only with the exact instance it was registered with.
 */
using System.Threading;

namespace Zenlelio.Micro.Acquisition
{
  /// <summary>
  /// Event data shipped to FSM.
  /// </summary>
  public class FsmEvent
  {
    #region Data
    /// <summary>
    /// Uses to assign a counting number to the events.
    /// </summary>
    private static int nextId;
    /// <summary>
    /// Static initializers run in declaration order from nextId 0, so noEvent receives id 1 and
    /// StartEvent id 2.
    /// </summary>
    private static readonly FsmEvent noEvent = new FsmEvent("noEvent");

    /// <summary>
    /// Identifier for a start event.
    /// </summary>
    internal static readonly FsmEvent StartEvent = new FsmEvent("StartEvent");
    /// <summary>
    /// Unique Id for event record.
    /// </summary>
    private int id;
    /// <summary>
    /// Name of event.
    /// </summary>
    private string name;
    #endregion // Data

    #region Constructors
    /// <summary>
    /// Standard constructor.
    /// </summary>
    public FsmEvent()
    {
      // Interlocked keeps ids unique when events are created on several threads at once.
      id = Interlocked.Increment(ref FsmEvent.nextId);
      name = "noname";
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="fsmName">Name for updating assigned id to a textual description.</param>
    public FsmEvent(string fsmName)
    {
      id = Interlocked.Increment(ref FsmEvent.nextId);
      name = fsmName;
    }
    #endregion // Constructors 

    #region Properties
    /// <summary>
    /// Invalid "noEvent" event.
    /// </summary>
    public static FsmEvent NoEvent
    {
      get { return FsmEvent.noEvent; }
    }

    /// <summary>
    /// Name of event.
    /// </summary>
    public string Name
    {
      get { return name; }
    }
    #endregion // Properties

    #region Methods
    /// <summary>
    /// Overriden. Provides the unique id as the hash code.
    /// </summary>
    /// <returns>id the hash code for event.</returns>
    public override int GetHashCode()
    {
      // Every instance has its own id, so hash codes differ between instances; two events with the
      // same name are still different dictionary keys.
      return id;
    }

    // do not override "==", means FsmEvent entries produces a pointer and the pointers must be equal at all only if both entries are the identical identifier!!!

    // do not override Equals! Fsm is producing specific events!
    #endregion // Methods
  } // FsmEvent
} // Zenlelio.Micro.Acquisition
