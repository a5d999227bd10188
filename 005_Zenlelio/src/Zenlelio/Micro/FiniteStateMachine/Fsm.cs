#region Using

using Zenlelio.Micro.Diagnostics;

#endregion

namespace Zenlelio.Micro.FiniteStateMachine
{
  /// <summary>Base class for all concrete FSMs.
  /// It provides an interface for the concrete FSMs.
  /// </summary>
  /// <typeparam name="T">FSM data type.
  /// This data type has to be provided by the using environment!
  /// </typeparam>
  public abstract class Fsm<T> where T : class
  {
    /// <summary>
    /// Reserved state names. FsmSynch begins in StartState, and FsmAsynch stops its thread when it
    /// reaches FinalState.
    /// </summary>
    public const string StartState = "StartState";
    public const string FinalState = "FinalState";

    /// <summary>Name of the FSM instance.
    /// Its currently not used by the FSM engine itself.
    /// It can be used by an logging mechanism to identify different FSM instances.</summary>
    public string Name { get; set; }

    /// <summary>Constructor, creates and initializes a FSM instance.</summary>
    /// <param name="name">Name of the FSM.
    /// Its currently not used by the FSM engine itself.
    /// It can be used by an logging mechanism to identify different FSM instances.</param>
    protected Fsm(string name)
    {
      Name = name;
    }

    /// <summary>Constructor, creates and initializes a FSM instance.</summary>
    /// <param name="data">FSM data instance.
    /// If <paramref name="data"/> is of type <see cref="FsmData"/>,
    /// then the property <see cref="Name"/> will be set from
    /// the corresponding property in <paramref name="data"/>.</param>
    protected Fsm(T data)
    {
      // Data that is not an FsmData leaves Name null, and the states created later carry that null
      // name.
      FsmData fsmData = data as FsmData;
      if (fsmData != null)
      {
        Name = fsmData.Name;
      }
    }
  }
}
