/*
 * Lists the stretch options for unsharp masking: None, Offset or MinMax.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
	public enum UnsharpMaskStretchMode
	{
		None,
		Offset,
		MinMax
	}
}
