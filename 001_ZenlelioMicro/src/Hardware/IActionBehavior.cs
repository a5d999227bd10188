/*
 * Looks up a component predicate by name for component actions.
 */
namespace Zenlelio.Micro.Hardware
{
	public interface IActionBehavior
	{
		ComponentAction.ComponentPredicate GetPredicate(string name);
	}
}
