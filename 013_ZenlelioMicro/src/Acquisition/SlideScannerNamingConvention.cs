/*
 * Defines whether slide names are made automatically or entered by hand, and the token IDs that a
 * naming format is built from.
 */
using System;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition
{

    /// <summary>
    /// Automatic is 0, so a field that is never set defaults to automatic naming.
    /// </summary>
    [LocalizedEnum(GroupKey = "SlideScannerNamingConvention")]
    public enum NamingConvention
    {
        Automatic,
        Manually
    }

    /// <summary>
    /// The numbers are fixed codes, not a running order. Because the enum is serializable, a stored
    /// value is kept as its number, so renumbering or reusing a code would change what saved
    /// formats mean. Each code must stay unique, or two tokens become aliases of one value.
    /// </summary>
    [Serializable]
    public enum NamingFormatID
    {
        /// <summary>
        /// Prefix- id 80  ascii value
        /// </summary>
        Prefix = 80,

        /// <summary>
        /// Index- id 73 
        /// </summary>
        Index = 73,

        /// <summary>
        /// Hour- id 104
        /// </summary>
        Hour = 104,

        /// <summary>
        /// Minute- id 109
        /// </summary>
        Minute = 109,

        /// <summary>
        /// Second- id 115
        /// </summary>
        Second = 115,

        /// <summary>
        /// Year- id 89
        /// </summary>
        Year = 89,

        /// <summary>
        /// Month- id 77
        /// </summary>
        Month = 77,

        /// <summary>
        /// Day- id 68
        /// </summary>
        Day = 68,

        /// <summary>
        /// Guid- id 71
        /// </summary>
        GUID = 71,

        /// <summary>
        /// Date- id 88
        /// </summary>
        Date = 88,

        /// <summary>
        /// Time- id 84
        /// </summary>
        Time = 84,

        /// <summary>
        /// AdditionalToken- id 65
        /// </summary>
        AdditionalToken = 65,

        /// <summary>
        /// UserName- id 85
        /// </summary>
        UserName = 85,

        /// <summary>
        /// OriginalName- id 78
        /// </summary> 
        OriginalName = 78,

        /// <summary>
        /// Suffix- id 83
        /// </summary>
        Suffix = 83,
    }

}
