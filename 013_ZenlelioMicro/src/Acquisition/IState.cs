/*
 * Exposes the parts of a state that can be configured: the entry, exit and do action delegates and
 * child machines. State<T> runs OnEntry on entering, OnExit just before a transition and DoAction
 * after the child machines' do actions.
 */
namespace Zenlelio.Micro.Acquisition
{
  /// <summary>
  /// Represents a state.
  /// </summary>
  /// <typeparam name="T">The type of the data used by this state.</typeparam>
  public interface IState<T> where T : class
  {
    #region Properties
    /// <summary>
    /// Entry action of this state.
    /// </summary>
    ActionHandler<T> OnEntry
    {
      // OnEntry runs before any child machine of the state is started.
      get;
      set;
    }

    /// <summary>
    /// Exit action of this state.
    /// </summary>
    ActionHandler<T> OnExit
    {
      get;
      set;
    }

    /// <summary>
    /// Do-action of this state.
    /// </summary>
    ActionHandler<T> DoAction
    {
      get;
      set;
    }

    /// <summary>
    /// The state name.
    /// </summary>
    string Name
    {
      get;
    }
    #endregion "Methods"

    #region Methods
    /// <summary>
    /// Adds a child to the state.
    /// </summary>
    /// <param name="fsm">The child state machine to add.</param>
    void AddChild(IFsm<T> fsm);
    #endregion // Methods
  } // IState
} // Zenlelio.Micro.Acquisition
