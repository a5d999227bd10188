namespace Zenlelio.Micro.Scripting.ProcessingSettings
{
    public class BinomialChannelSetting : Zenlelio.Micro.Scripting.ProcessingSettings.ChannelSettingBase
    {
        private System.Nullable<int> kernelSize = null;

        public int KernelSize
        {
            internal get
            {
                return kernelSize.Value;
            }

            set
            {
                SetParameterModified("KernelSize");
                this.kernelSize = value;
            }
        }
    }

    // COM API attributes
    [System.Runtime.InteropServices.ComVisible(false)]
    // end COM API attributes
    public class ThirdDimensionSetting<T> : Zenlelio.Micro.Scripting.ProcessingSettings.FunctionSetting<T>
        where T : Zenlelio.Micro.Scripting.ProcessingSettings.ChannelSettingBase, new()
    {
        public Zenlelio.Micro.Scripting.Enumerations.ZenThirdProcessingDimension Dimension3rd
        {
            internal get
            {
                return dimension3rd.Value;
            }

            set
            {
                SetParameterModified("Dimension3rd");
                this.dimension3rd = value;
            }
        }

        private System.Nullable<Zenlelio.Micro.Scripting.Enumerations.ZenThirdProcessingDimension> dimension3rd = null;
    }

    /// <summary>
    /// Processing settings for the Binomial function.
    /// </summary>
    public interface IBinomialSetting
    {
        /// <summary>
        /// Gets the processing settings of a channel.
        /// </summary>
        /// <param name="index">The zero based channel number.</param>
        BinomialChannelSetting GetChannel(int index);
    }

    // COM API attributes
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    // end COM API attributes
    [System.CodeDom.Compiler.GeneratedCode("T4 Text Templates", "")]
    public class BinomialSetting : Zenlelio.Micro.Scripting.ProcessingSettings.ThirdDimensionSetting<Zenlelio.Micro.Scripting.ProcessingSettings.BinomialChannelSetting>
    , IBinomialSetting
    {
        BinomialChannelSetting IBinomialSetting.GetChannel(int index)
        {
            return Channels[index];
        }
    }
}
