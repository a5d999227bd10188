/*
 * Holds one outgoing edge of a state: an optional condition, the result it must return, and the
 * target state. The fields are read-only after construction. State.Trigger takes the first
 * transition for an event whose Condition is null or returns ExpectedResult, and moves to
 * NextState.
 */
namespace Zenlelio.Micro.Acquisition
{
  /// <summary>
  /// A transition gets triggered by an event if the condition holds.
  /// </summary>
  /// <typeparam name="T">The type of the data used by this state machine.</typeparam>
  internal class Transition<T> where T : class
  {
    #region Data
    /// <summary>
    /// The condition of this transition.
    /// </summary>
    public readonly ConditionHandler<T> Condition;
    /// <summary>
    /// The result the condition has to return.
    /// </summary>
    public readonly bool ExpectedResult;
    /// <summary>
    /// The new state after the transition.
    /// </summary>
    public readonly State<T> NextState;
    #endregion // Data

    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="Transition"/> class.
    /// </summary>
    /// <param name="condition">The condition of this transition.</param>
    /// <param name="expectedResult">The result the condition has to return.</param>
    /// <param name="next">The new state after the transition.</param>
    public Transition(ConditionHandler<T> condition, bool expectedResult, State<T> next)
    {
      Condition = condition;
      // With ExpectedResult false, one condition can select between two transitions on the same
      // event, one added with true and one with false.
      ExpectedResult = expectedResult;
      NextState = next;
    }
    #endregion // Constructor
  } // Transition
} // Zenlelio.Micro.Acquisition
