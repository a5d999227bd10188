/*
 * Lists the colour modes unsharp masking can use, exposed to scripting.
 */
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.Primitives
{
	[ScriptingAPI]
	public enum UnsharpMaskColorMode {
		Rgb,
		Luminance
	}
}
