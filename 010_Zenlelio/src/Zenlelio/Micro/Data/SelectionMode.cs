/*
 * How the rows that the delete-rows dialog of a data table removes are chosen: the range from a
 * start row to an end row, or all rows.
 */
namespace Zenlelio.Micro.Data
{
    public enum SelectionMode
    {
        StartEndMode,
        All,
    }
}
