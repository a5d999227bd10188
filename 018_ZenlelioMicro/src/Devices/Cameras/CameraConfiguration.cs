namespace Zenlelio.Micro.Devices.Cameras
{
	/// <summary>
	/// Allows to specify the settings for the <see cref="Camera"/> object.
	/// </summary>
	public class CameraConfiguration : DeviceConfiguration
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="CameraConfiguration"/> class. 
		/// </summary>
		public CameraConfiguration()
		{
		}
	}

}
