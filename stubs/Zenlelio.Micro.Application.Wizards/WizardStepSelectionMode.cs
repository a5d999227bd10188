// Stand-in for the wizard framework of the absent application assembly: which steps the user may select.
namespace Zenlelio.Micro.Application.Wizards
{
    public enum WizardStepSelectionMode
    {
        NextAndPreviousOnly,
        FreeSelection
    }
}
