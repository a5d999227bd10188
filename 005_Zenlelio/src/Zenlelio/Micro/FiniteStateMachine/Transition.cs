/*
 * Immutable record of one outgoing transition: an optional guard condition, the result that
 * condition must return for the transition to fire, and the target state.
 */
namespace Zenlelio.Micro.FiniteStateMachine
{
    internal class Transition<T> where T : class
    {
        public readonly ConditionHandler<T> Condition;
        public readonly bool ExpectedResult;
        public readonly State<T> NextState;

        public Transition(ConditionHandler<T> condition, bool expectedResult, State<T> next)
        {
            Condition = condition;
            ExpectedResult = expectedResult;
            NextState = next;
        }
    }
}
