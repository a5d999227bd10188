namespace CyriTix.Codecs
{
	partial class ZiplShape
	{
		/// <summary>
		/// Which ends of a line shape carry its marker (MarkerLocation): as ZiplLayersToLayersConverter
		/// reads it, 1 the begin, 2 the end, 3 both.
		/// </summary>
		public enum ZiplMarkerLocation
		{
			None = 0,
			First = 1,
			Second = 2,
			Two = 3,
		}
	}
}
