/*
 * Four lifecycle hooks for a module, named for the phases before, with and after the user
 * interface.
 */
namespace Zenlelio.Micro
{
    public interface IApplicationModule
    {
        void InitializeBeforeUI();
        void InitializeWithUI();
        void UnitializeWithUI();
        void UnitializeAfterUI();
    }
}
