namespace CyriTix.Codecs
{
	/// <summary>
	/// The pixel type ids of the image items of ZVI files.
	/// </summary>
	public enum ZiplPixelType
	{
		Gray8 = 0,
		Gray16 = 1,
		Bgr24 = 18
	}
}
