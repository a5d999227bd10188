// Stand-in for the wizard framework of the absent application assembly: the direction of a step change.
namespace Zenlelio.Micro.Application.Wizards
{
    public enum WizardStepDirection
    {
        Forward,
        Backward
    }
}
