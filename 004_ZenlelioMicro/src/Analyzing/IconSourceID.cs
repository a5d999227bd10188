/*
 * Icon sources of the measurement features, in the "assembly;resource key" form that the Feature
 * attributes otherwise write out as strings.
 */
namespace Zenlelio.Micro.Analyzing
{
	public static class IconSourceID
	{
		public const string OverlayScaleBar = "Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.OverlayScaleBar";
	}
}
