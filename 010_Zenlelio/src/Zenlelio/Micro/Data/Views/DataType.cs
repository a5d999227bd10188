/*
 * The type of the values of a table column that the user inserts (string, integer or double
 * column).
 */
namespace Zenlelio.Micro.Data.Views
{
    public enum DataType
    {
        String,
        Integer,
        Double,
    }
}
