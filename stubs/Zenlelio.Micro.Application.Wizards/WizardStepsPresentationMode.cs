// Stand-in for the wizard framework of the absent application assembly: how the step list is shown.
namespace Zenlelio.Micro.Application.Wizards
{
    public enum WizardStepsPresentationMode
    {
        List,
        Tiles,
        GuidedWalkThroughGrouped
    }
}
