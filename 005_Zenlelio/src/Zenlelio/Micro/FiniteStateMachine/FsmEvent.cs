using System.Threading;

namespace Zenlelio.Micro.FiniteStateMachine
{
  /// <summary>Event class for FSM events.</summary>
  public class FsmEvent
  {
    // Note the following trivial events should <b>only</b> be used
    // by the context objects where they are defined, but not by
    // any client objects!

    private static int nextId;
    /// <summary>
    /// The id is the hash code. Equals is not overridden, so two events with the same name are
    /// still different events.
    /// </summary>
    private readonly int id;
    private readonly string name;

    // Start transition: Actually used in Fsm.Start()!
    // It has to be defined internal for access in FsmSync.Start().
    internal static readonly FsmEvent StartEvent = new FsmEvent("StartEvent");

    // No event: Actually used by the inner workings of the dispatcher! 
    private static readonly FsmEvent noEvent = new FsmEvent("noEvent");

    /// <summary>Constructor.
    /// Sets name to static const string "noname".</summary>
    public FsmEvent()
    {
      // Interlocked gives events created on different threads different ids. The counter wraps
      // after int.MaxValue.
      this.id = Interlocked.Increment(ref nextId);
      // Every event built without a name carries the name "noname"; only the id tells them apart.
      this.name = "noname";
    }

    /// <summary>Constructor.</summary>
    /// <param name="fsmName">Name of FSM to be created and used
    /// for logging purposes only</param>
    public FsmEvent(string fsmName)
    {
      this.id = Interlocked.Increment(ref nextId);
      this.name = fsmName;
    }

    /// <summary>
    /// Returns the event used when no event is given.
    /// </summary>
    public static FsmEvent NoEvent
    {
      get { return noEvent; }
    }

    /// <summary>
    /// Returns the FSM name.
    /// </summary>
    public string Name
    {
      get { return this.name; }
    }

    /// <summary>
    /// Returns a unique hash code for this instance.
    /// </summary>
    /// <returns>The unique hash code for this instance.</returns>
    public override int GetHashCode()
    {
      return id;
    }
  }
}
