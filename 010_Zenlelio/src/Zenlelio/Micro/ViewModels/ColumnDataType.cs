namespace Zenlelio.Micro.ViewModels
{
    /// <summary>
    /// The value type of a table column.
    /// </summary>
    public enum ColumnDataType
    {
        String,
        Integer,
        Double
    }
}
