/*
 * Holds one OpenGPS export option, the UseBinary flag, which defaults to false.
 */
namespace Zenlelio.Micro.Interfaces
{
    public class OpenGpsExportOptions
    {
        public bool UseBinary { get; set; } 
    }
}
