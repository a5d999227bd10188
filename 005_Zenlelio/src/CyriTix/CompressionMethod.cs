namespace CyriTix
{
	/// <summary>
	/// Compression method constants
	/// </summary>
	public sealed class CompressionMethod
	{
		#region Public Fields
		/// <summary>
		/// Jpeg-compression
		/// <para>
		/// Scope: Settings
		/// </para>
		/// </summary>        
		public const string Jpg = "Jpg";

		/// <summary>
		/// Jpeg-XR lossy colour compression scheme (Microsoft)
		/// <para>
		/// Scope: Settings
		/// </para>
		/// </summary>            
		public const string JpegXr = "JpgXr";
		#endregion

	}
}
