/*
 * An exception that carries, besides its message and optional inner exception, an optional extra
 * detail string in MoreInfo.
 */
using System;

namespace Zenlelio.Micro.Utilities;

public class UserException : Exception
{ 
    public UserException(string message, string? moreInfo = null, Exception? innerException = null) : base(message, innerException)
    {
        MoreInfo = moreInfo;
    }
    
    public string? MoreInfo { get; }
}
