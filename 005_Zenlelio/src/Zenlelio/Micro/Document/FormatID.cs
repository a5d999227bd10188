using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Resources;

namespace Zenlelio.Micro.Document;

/// <summary>
/// Value represents the ASCII code of the token letter used for the naming element.
/// </summary>
[LocalizedEnumAttribute(GroupKey = "NamingOptionsControl", ResourcesType = typeof(ResourceStrings))]
public enum FormatID
{
	/// <summary>
	/// "P@x" Prefix
	/// </summary>
	Prefix = 80,

	/// <summary>
	/// "I@x" Index
	/// </summary>
	Index = 73,

	/// <summary>
	/// "h@x" Hour
	/// </summary>
	Hour = 104,

	/// <summary>
	/// "m@x" Minute
	/// </summary>
	Minute = 109,

	/// <summary>
	/// "s@x" Second
	/// </summary>
	Second = 115,

	/// <summary>
	/// "Y@x" Year
	/// </summary>
	Year = 89,

	/// <summary>
	/// "M@x" Month
	/// </summary>
	Month = 77,

	/// <summary>
	/// "D@x" Day
	/// </summary>
	Day = 68,

	/// <summary>
	/// "G@x" GUID
	/// </summary>
	GUID = 71,

	/// <summary>
	/// "X@x" Date
	/// </summary>
	Date = 88,

	/// <summary>
	/// "T@x" Time
	/// </summary>
	Time = 84,

	/// <summary>
	/// "A@x" AdditionalToken
	/// </summary>
	AdditionalToken = 65,

	/// <summary>
	/// "U@x" UserName
	/// </summary>
	UserName = 85,

	/// <summary>
	/// "N@x" Original Name
	/// </summary>
	OriginalName = 78,

	/// <summary>
	/// "S@x" Suffix
	/// </summary>
	Suffix = 83
}
