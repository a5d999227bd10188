using System;

namespace Zenlelio.Micro.Interface
{
    /// <summary>
    /// Outcome of a call to a UI service provider. The values are flags: a provider may report, for
    /// example, <see cref="ZbmsOk"/> together with <see cref="ZbmsCachedData"/>.
    /// </summary>
    [Flags]
    public enum ServiceStatus
    {
        /// <summary>The call succeeded.</summary>
        Ok = 0,

        /// <summary>The call has been carried out.</summary>
        Done = 0x1,

        /// <summary>The call failed.</summary>
        Error = 0x2,

        /// <summary>The provider threw an exception.</summary>
        Exception = 0x4,

        /// <summary>The service does not exist.</summary>
        NotExists = 0x8,

        /// <summary>The provider reports the value as not present.</summary>
        NotPresent = 0x10,

        /// <summary>The service is not available at the moment.</summary>
        Unavailable = 0x20,

        /// <summary>The provider delivered valid data.</summary>
        ZbmsOk = 0x100,

        /// <summary>The data comes from the cache of the proxy.</summary>
        ZbmsCachedData = 0x200,

        /// <summary>The provider delivered data of another type that can be converted.</summary>
        ZbmsCanConvert = 0x400,

        /// <summary>The data has been converted from the type the provider delivered.</summary>
        ZbmsConverted = 0x800,

        /// <summary>No provider, or the provider delivered unusable data.</summary>
        ZbmsWrongProviderData = 0x1000,

        /// <summary>The service function is not implemented.</summary>
        SE_NotImplemented = 0x10000,

        /// <summary>The service function is reserved.</summary>
        SE_Reserved = 0x20000,

        /// <summary>The list index is out of range.</summary>
        SE_InvalidIndex = 0x40000,
    }
}
