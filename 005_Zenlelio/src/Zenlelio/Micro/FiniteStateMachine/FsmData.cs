namespace Zenlelio.Micro.FiniteStateMachine
{
  /// <summary>FSM instance data.</summary>
  public class FsmData : object
  {
    private string name;
    private FsmEvent currentEvent;
    private FsmEvent lastEvent;
    private object data;
    private object parent;
    /// <summary>
    /// The event to raise in the parent machine when this machine finishes.
    /// </summary>
    private FsmEvent parentExpectedFinishedTrigger;

    /// <summary>Default constructor.
    /// Initializes all events to <see cref="FsmEvent.NoEvent"/>
    /// and the Parent to <c>null</c>.</summary>
    public FsmData()
    {
      // Events start as NoEvent rather than null.
      currentEvent = FsmEvent.NoEvent;
      lastEvent = FsmEvent.NoEvent;
      parentExpectedFinishedTrigger = FsmEvent.NoEvent;
      parent = null;
    }

    /// <summary>Constructor.
    /// Initializes all events to <see cref="FsmEvent.NoEvent"/>.</summary>
    /// <param name="name"></param>
    public FsmData(string name)
    {
      // Parent stays null here as well, from the field's default.
      this.name = name;
      currentEvent = FsmEvent.NoEvent;
      lastEvent = FsmEvent.NoEvent;
      parentExpectedFinishedTrigger = FsmEvent.NoEvent;
    }

    /// <summary>
    /// Name of the FSM.
    /// </summary>
    public string Name
    {
      get { return this.name; }
      set { this.name = value; }
    }

    /// <summary>
    /// Current event to be processed.
    /// </summary>
    public FsmEvent CurrentEvent
    {
      get { return this.currentEvent; }
      set { this.currentEvent = value; }
    }

    /// <summary>
    /// Last event that had been processed.
    /// </summary>
    public FsmEvent LastEvent
    {
      get { return this.lastEvent; }
      set { this.lastEvent = value; }
    }

    /// <summary>
    /// Internal data object, used as a storage
    /// for any kind of data being processed!
    /// </summary>
    public object Data
    {
      get { return this.data; }
      set { this.data = value; }
    }

    /// <summary>
    /// Parent object (i.e. parent FSM) of this FSM data instance.
    /// </summary>
    public object Parent
    {
      get { return parent; }
      set { parent = value; }
    }
    
    /// <summary>
    /// Defines the event which must be triggered in the parent state machine when this state machine is finished
    /// </summary>
    public FsmEvent ParentExpectedFinishedTrigger
    {
      get { return parentExpectedFinishedTrigger; }
      set { parentExpectedFinishedTrigger = value; }
    }

    /// <summary>
    /// Helper function for creating a copy of an exiting FsmData instance.
    /// </summary>
    /// <returns>The copy.</returns>
    public FsmData Clone()
    {
      // A shallow copy: Data, Parent and the events are shared with the original, not copied.
      return new FsmData()
               {
                 name = this.name,
                 currentEvent = this.currentEvent,
                 lastEvent = this.lastEvent,
                 data = this.data,
                 Parent = this.Parent,
                 ParentExpectedFinishedTrigger = this.ParentExpectedFinishedTrigger
               };
    }
  }
}
