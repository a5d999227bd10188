namespace Zenlelio.Micro.Diagnostics;

/// <summary>
/// Kinds of locally raised events; Choice expects an answer, Close ends a pending message.
/// </summary>
public enum LocalEventType
{
	Info,
	Warning,
	Error,
	Trace,
	Choice,
	Close,
	// Names that callers of another version use
	InternalError = 6,
}
