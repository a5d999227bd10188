namespace Zenlelio.Micro.Win32.Storage
{
    /// <summary>
    /// The OLE variant types that tag the values of an <see cref="OleStream"/> (VARENUM).
    /// </summary>
    public enum VARTYPE : ushort
    {
        VT_EMPTY = 0,
        VT_NULL = 1,
        VT_I2 = 2,
        VT_I4 = 3,
        VT_R8 = 5,
        VT_DATE = 7,
        VT_BSTR = 8,
        VT_DISPATCH = 9,
        VT_BOOL = 11,
        VT_UNKNOWN = 13,
        VT_UI4 = 19,
        VT_STORED_OBJECT = 69,
        VT_BLOB_OBJECT = 70,
    }
}
