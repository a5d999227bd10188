using System;
using System.IO;
using System.Runtime.ExceptionServices;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Native;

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

    /// <summary>
    /// Loads the openGPS library once; false when it can't be loaded.
    /// </summary>
    private static bool TryLoadDll()
    {
        if ( hMod == null )
        {
            hMod = OpenGpsLibrary.Load();
        }
        return hMod != null;
    }

    /// <summary>
    /// Writes the surface of info (Width by Height heights of the DataBuffer, Stride bytes from one
    /// row to the next) to an ISO 5436-2 file; options.UseBinary stores the heights in a binary
    /// file of the archive instead of listing them. A NaN height is written as a missing point.
    /// </summary>
    public virtual void Write( string fileName, OpenGpsExportInfo info, OpenGpsExportOptions options )
    {
        if ( info.DataBuffer == null )
        {
            throw new ArgumentNullException( "info", "The export info holds no data buffer." );
        }
        bool isDouble = info.DataBufferDataType == OpenGpsExportInfo.DataType.Double;
        void* matrix = OpenGpsLibrary.CreateMatrix( fileName, info.Width, info.Height, options != null && options.UseBinary, isDouble );
        OpenGpsLibrary.SetAxis( matrix, 0, info.XIncrement, info.XOffset );
        OpenGpsLibrary.SetAxis( matrix, 1, info.YIncrement, info.YOffset );
        OpenGpsLibrary.SetAxis( matrix, 2, info.ZIncrement, info.ZOffset );

        OpenGpsExportInfo.RecordType2Info record2 = info.RecordType2 ?? new OpenGpsExportInfo.RecordType2Info();
        int y, m, d, hour, min, sec;
        SetDate( record2.DateTimeCreation, &y, &m, &d, &hour, &min, &sec );
        OpenGpsLibrary.SetDate( matrix, y, m, d, hour, min, sec );
        SetDate( record2.CalibrationDate, &y, &m, &d, &hour, &min, &sec );
        OpenGpsLibrary.SetCalibrationDate( matrix, y, m, d, hour, min, sec );
        string probingSystemType = record2.ProbingSystemType == OpenGpsExportInfo.Iso5436_2_ProbingSystemType.Invalid ? null : record2.ProbingSystemType.ToString();
        OpenGpsLibrary.SetRecord2( matrix, record2.Creator, record2.InstrumentManufacturer, record2.InstrumentModel, record2.InstrumentSerial, record2.InstrumentVersion, probingSystemType, record2.ProbingSystemTypeIdentification, record2.Comment );

        int size = isDouble ? sizeof( double ) : sizeof( float );
        for ( int row = 0; row < info.Height; row++ )
        {
            for ( int column = 0; column < info.Width; column++ )
            {
                ulong offset = (ulong)row * (ulong)info.Stride + (ulong)( column * size );
                double z = isDouble ? info.DataBuffer.Read<double>( offset ) : info.DataBuffer.Read<float>( offset );
                OpenGpsLibrary.SetPoint( matrix, column, row, z );
            }
        }
        if ( OpenGpsLibrary.Write( matrix ) != OpenGpsLibrary.OK )
        {
            throw new IOException( "The file " + fileName + " can't be written." );
        }
    }
}
