using System;
using System.Runtime.ExceptionServices;
using Zenlelio.Micro.Interfaces;

unsafe partial class COpenGpsExporter : IOpenGpsExporter
{
    public static HINSTANCE__* hMod = null;
    public static COpenGpsExporter instance = null;

    // return the only instance which can be created
    static public COpenGpsExporter GetInstance()
    {
        // Lazy singleton. If the library fails to load, the field is reset, so the next call tries
        // again and this call returns null.
        if ( instance == null )
        {
            instance = new COpenGpsExporter();
            if ( !TryLoadDll() )
            {
                instance = null;
                return null;
            }
        }
        return instance;
    }

    private static void SetDate( DateTime? dt, int* y, int* m, int* d, int* hour, int* min, int* sec )
    {
        DateTime tm = new DateTime();

        // A null date means the current local time is written.
        if ( !dt.HasValue )
            tm = System.DateTime.Now;
        else
            tm = dt.Value;

        *y = tm.Year;
        *m = tm.Month;
        *d = tm.Day;
        *hour = tm.Hour;
        *min = tm.Minute;
        *sec = tm.Second;
    }
}
