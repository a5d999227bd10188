/*
 * Z-axis direction as a sign, with zero meaning undefined and the default.
 */
namespace Zenlelio.Micro.Metadata
{
    public enum ZAxisDirection
    {
        FromSpecimenToObjective = -1,
        Undefined = 0,
        FromObjectiveToSpecimen = +1,
    }
}
