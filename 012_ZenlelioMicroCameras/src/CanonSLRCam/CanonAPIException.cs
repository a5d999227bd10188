/*
 * Defines an exception built from a numeric error code returned by the camera SDK and the name of
 * the method that reported it. The constructor passes both to GenerateErrorMsg. That method looks
 * the code up in a static table of readable messages, writes one log line with the time, code,
 * message and method name, and returns the message text alone as the exception message. The table
 * and the logger are static and shared by every instance.
 */
using System.Collections.Generic;
using System;

namespace Zenlelio.Micro.Cameras.CanonSLRCam
{
    
    /// <summary>
    /// Derives from ApplicationException and adds no members beyond the constructor, so callers can
    /// tell it apart only by its type and message.
    /// </summary>
    internal class CanonAPIException : ApplicationException
    {
        /// <summary>
        /// Shared by all instances and used only inside GenerateErrorMsg, which is static and runs
        /// before the base constructor receives its message.
        /// </summary>
        static readonly Zenlelio.Micro.Diagnostics.ILog2 log = Zenlelio.Micro.Diagnostics.Log4NetWrapper.GetLogger(typeof(CanonAPIException));
        /// <summary>
        /// Creating the exception is what logs it. The log entry is written while the base message
        /// is built, before any throw, so every instance created produces one error log line.
        /// </summary>
        public CanonAPIException(uint edsdkError,string methodName): base(GenerateErrorMsg(edsdkError,methodName))
        { 
        }

        
        private static string GenerateErrorMsg(uint edsdkError,string methodName)
        {
            string edsdkErrorMsg;
            // Codes not in the table get the generic unknown-error text instead of failing. For
            // example, 0x00000052 falls in a gap in the 0x50 group.
            if (!edsdkErrorCodeDic.TryGetValue(edsdkError, out edsdkErrorMsg))
            {
                edsdkErrorMsg = "Uknown error.";
            }
            // The placeholders are out of argument order. {1:X8} prints the code as eight
            // uppercase hex digits, {3} puts the message in parentheses, and {2} puts the method
            // name last. So code 0x81 from a method named Open logs as "<local
            // time>\t0x00000081(Camera device is busy.)\tOpen". DateTime.Now gives local time, not
            // UTC.
            log.ErrorFormat("{0}\t0x{1:X8}({3})\t{2}", DateTime.Now, edsdkError, methodName, edsdkErrorMsg);
            return edsdkErrorMsg;

        }

        /// <summary>
        /// Keyed by the SDK's numeric error code, with codes grouped by numeric range. Hex literals
        /// in mixed case, such as 0x0000008b, are the same values as their uppercase forms. Keys
        /// must stay unique: the collection initializer calls Add, and a repeated key would throw
        /// while the type is being initialized, which would make every later use of the class fail.
        /// Code 0 maps to a no-error message, so an instance built with 0 reads as success text. A
        /// few entries hold the SDK's constant name instead of a sentence.
        /// </summary>
        private static  Dictionary<uint, string>  edsdkErrorCodeDic=new Dictionary<uint, string>()
        {        
        {0x00000000,"No error occurred."},
        {0x00000001,"Not implementd by the canon API."},
        {0x00000002,"Internal error at the canon API."},
        {0x00000003,"Could not allocate memory."},
        {0x00000004,"could not free memory."},
        {0x00000005,"Operation cancelled."},
        {0x00000006,"Camera not suppoted by the API."},
        {0x00000007,"Not supported."},
        {0x00000008,"Unexpected API exception."},
        {0x00000009,"EDS_ERR_PROTECTION_VIOLATION"},
        {0x0000000A,"Missing subcomponent."},
        {0x0000000B,"Selection unavailable"},

        {0x00000020, "File IO-Error."},
        {0x00000021, "Too many files open."},
        {0x00000022, "File not found"},
        {0x00000023, "Could not open file."},
        {0x00000024, "Could not close file."},
        {0x00000025, "Seek error."},
        {0x00000026, "Tell error."},
        {0x00000027, "Read file error."},
        {0x00000028, "Write file error."},
        {0x00000029, "Permission denied"},
        {0x0000002A, "Disk full."},
        {0x0000002B, "File allready exists."},
        {0x0000002C, "Unrecognized file format."},
        {0x0000002D, "Corrupted file data."},
        {0x0000002E, "File naming error"},

        {0x00000040, "Directory does not exist."},
        {0x00000041, "Directory I/O error."},
        {0x00000042, "No file in directory."},
        {0x00000043, "File allready exists in the directory."},
        {0x00000044, "Director is not empty."},

        {0x00000050, "Property (and additional property information) unavailable"},
        {0x00000051, "Property mismatch"},
        {0x00000053, "Property not loaded"},

        {0x00000060, "Invalid parameter"},
        {0x00000061, "Invalid handle"},
        {0x00000062, "Invalid Pointer"},
        {0x00000063, "Invalid index."},
        {0x00000064, "Invalid length."},
        {0x00000065, "EDS_ERR_INVALID_FN_POINTER"},
        {0x00000066, "EDS_ERR_INVALID_SORT_FN"},

        {0x00000080, "Camera Device not found."},
        {0x00000081, "Camera device is busy."},
        {0x00000082, "Invalid camera device"},
        {0x00000083, "Device emergency."},
        {0x00000084, "Device memory full."},
        {0x00000085, "Device internal error."},
        {0x00000086, "Device parameter invalid"},
        {0x00000087, "No disk in device"},
        {0x00000088, "Device disk error"},
        {0x00000089, "Device CF gate has been changed"},
        {0x00000008A,"The dial has been changed"},
        {0x0000008b, "Device not installed."},
        {0x0000008C, "Device connected in awake mode"},
        {0x0000008D, "Device not released"},

        {0x000000A0, "Stream I/O error."},
        {0x000000A1, "Stream not opened."},
        {0x000000A2, "Stream already open."},
        {0x000000A3, "Stream could not been opened."},
        {0x000000A4, "stream could not been closed."},
        {0x000000A5, "Stream seek error."},
        {0x000000A6, "Stream tell error."},
        {0x000000A7, "Stream read error."},
        {0x000000A8, "Stream write error."},
        {0x000000A9, "Stream permission denied."},
        {0x000000AA, "Could not begin thread."},
        {0x000000Ab, "Bad stream option."},
        {0x000000Ac, "End of stream."},

        {0x000000C0,"Communication port is already used."},
        {0x000000C1,"Error disconected."},
        {0x000000C2,"Device is incompatible."},
        {0x000000C3,"Communication buffer full."},
        {0x000000C4,"USB bus error."},

        {0x000000d0, "USB device could not been locked."},
        {0x000000d1, "USB device sould not been unlocked"},

        {0x000000E0, "STI unknown."},
        {0x000000E1, "Internal STI error"},
        {0x000000E2, "Device create error."},
        {0x000000E3, "Device release error."},
        {0x000000E4, "Device startup error."},

        {0x000000F0, "Enumeration terminated (there was no suitable enumeration item)"},
        {0x000000F1, "Function called in an unsupported mode."},
        {0x000000F2, "Handle not found."},
        {0x000000F3, "Invalid ID"},
        {0x000000F4, "Device timeout."},

        {0x00002003, "Session not open."},
        {0x00002004, "Wrong transaction ID"},
        {0x00002007, "Incomplete transfer."},
        {0x00002008, "Storage error."},
        {0x0000200A, "Device property not supported."},
        {0x0000200B, "Invalid object format code."},
        {0x00002011, "Failed self-diagnosis."},
        {0x00002012, "Failed in partial deletion."},
        {0x00002014, "Unsupported format specification."},
        {0x00002015, "Invalid object information."},
        {0x00002016, "Invalid code format."},
        {0x00002017, "Unknown vender code."},
        {0x00002018, "Already terminated."},
        {0x0000201A, "Invalid parent object"},
        {0x0000201B, "Invalid property format."},
        {0x0000201C, "Invalid property value."},
        {0x0000201E, "Session already open."},
        {0x0000201F, "Transaction cancelled."},
        {0x00002020, "Unsupported destination specification"},
        {0x0000A001, "Unknown command"},
        {0x0000A005, "Operation refused"},
        {0x0000A006, "Lens cover closed"},
        {0x0000A101, "Low battery"},
        {0x0000A102, "Object not ready."},
        {0x00008D01, "Focus failed"},
        {0x00008D02, "Reserved"},
        {0x00008D03, "Currently configuring mirror up."},
        {0x00008D04, "Currently cleaning sensor."},
        {0x00008D05, "Currently performing silent operations"},
        {0x00008D06, "Card not installed."},
        {0x00008D07, "Error writing to card."},
        {0x00008D08, "Card write protected."},
        {0x000000F5, "Reserved for custom error"},
        {0x000000F6, "Please use the Av, Tv, P or M mode."},
        };
    }
}
