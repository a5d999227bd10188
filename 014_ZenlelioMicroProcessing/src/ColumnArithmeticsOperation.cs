/*
 * The operations between two table columns.
 */
namespace Zenlelio.Micro.Processing
{
    public enum ColumnArithmeticsOperation
    {
        Addititon,
        Substraction,
        Multiplication,
        Division,
        Minimum,
        Maximum,
    }
}
