using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Resources;

namespace Zenlelio.Micro.Diagnostics;

/// <summary>
/// Display names come from ResourceStrings under the UserInformationType group; values are explicit
/// so stored numbers stay stable.
/// </summary>
[LocalizedEnumAttribute(GroupKey = "UserInformationType", ResourcesType = typeof(ResourceStrings))]
public enum UserInformationType
{
	None = 0,
	Info = 1,
	PopupInfo = 2,
	ImportantInfo = 3,
	Warning = 4,
	Error = 5,
	Choice = 6,
	WaitInfo = 7,
	Close = 8,
	Notification = 9,
	// Names that callers of another version use: they act as the default
	Answer,
	Function,
	Trace,
	// Names that callers of another version use
	Information = 13,
	Failure = 14,

	// Names that callers of another version use
	Internal = 15,
	Success = 16,
	Critical = 17,

	// Names that the acquisition engine (022) uses; it ranks levels by value (the highest level of
	// its components wins, an error is any level from ErrorTemporary on), so a success lies below
	// every level and a temporary error counts as an error.
	SuccessFull = -1,
	FatalError = 18
}
