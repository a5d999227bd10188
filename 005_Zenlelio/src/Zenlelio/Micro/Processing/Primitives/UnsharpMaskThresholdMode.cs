/*
 * Lists unsharp-mask threshold modes, exposed to scripting: None, Binary, Linear.
 */
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.Primitives
{
	[ScriptingAPI]
	public enum UnsharpMaskThresholdMode
	{
		None,
		Binary,
		Linear
	}
}
