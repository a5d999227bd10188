/*
 * Holds per-channel size and threshold for the delineate function; each stays unset until a script
 * assigns it.
 */
namespace Zenlelio.Micro.Scripting.ProcessingSettings
{
	/// <summary>
	/// Processing settings for DelineateSetting
	/// </summary>
	public class DelineateChannelSetting : ChannelSettingBase
	{
        private int? size;
        private int? threshold;

		/// <summary>
		/// Choose between the range 1..256
		/// </summary>
        public int Size
		{
			internal get
			{
                return this.size.Value;
			}
			// No range check is done here: a Size outside 1..256, such as 300, is stored and
			// marked modified as given.
			set
			{
                SetParameterModified("Size");
                this.size = value;
            }
		}

		/// <summary>
		/// Threshold defines the segmentation.
		/// </summary>
        public int Threshold
		{
			internal get
			{
                // Throws InvalidOperationException when read before being set.
                return this.threshold.Value;
			}
			set
			{
                SetParameterModified("Threshold");
                this.threshold = value;
            }
		}
    }
}
