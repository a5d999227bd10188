namespace Zenlelio.Micro.Scripting.ProcessingSettings
{
    public class ColorBalanceChannelSetting : Zenlelio.Micro.Scripting.ProcessingSettings.ChannelSettingBase
    {
        private System.Nullable<int> shadowsBlueToYellow = null;

        private System.Nullable<int> shadowsGreenToMagenta = null;

        private System.Nullable<int> shadowsRedToCyan = null;

        private System.Nullable<int> midtonesBlueToYellow = null;

        private System.Nullable<int> midtonesGreenToMagenta = null;

        private System.Nullable<int> midtonesRedToCyan = null;

        private System.Nullable<int> highlightsBlueToYellow = null;

        private System.Nullable<int> highlightsGreenToMagenta = null;

        private System.Nullable<int> highlightsRedToCyan = null;

        private System.Nullable<int> rangeLevel = null;

        public int ShadowsBlueToYellow
        {
            internal get
            {
                return shadowsBlueToYellow.Value;
            }

            set
            {
                SetParameterModified("ShadowsBlueToYellow");
                this.shadowsBlueToYellow = value;
            }
        }

        public int ShadowsGreenToMagenta
        {
            internal get
            {
                return shadowsGreenToMagenta.Value;
            }

            set
            {
                SetParameterModified("ShadowsGreenToMagenta");
                this.shadowsGreenToMagenta = value;
            }
        }

        public int ShadowsRedToCyan
        {
            internal get
            {
                return shadowsRedToCyan.Value;
            }

            set
            {
                SetParameterModified("ShadowsRedToCyan");
                this.shadowsRedToCyan = value;
            }
        }

        public int MidtonesBlueToYellow
        {
            internal get
            {
                return midtonesBlueToYellow.Value;
            }

            set
            {
                SetParameterModified("MidtonesBlueToYellow");
                this.midtonesBlueToYellow = value;
            }
        }

        public int MidtonesGreenToMagenta
        {
            internal get
            {
                return midtonesGreenToMagenta.Value;
            }

            set
            {
                SetParameterModified("MidtonesGreenToMagenta");
                this.midtonesGreenToMagenta = value;
            }
        }

        public int MidtonesRedToCyan
        {
            internal get
            {
                return midtonesRedToCyan.Value;
            }

            set
            {
                SetParameterModified("MidtonesRedToCyan");
                this.midtonesRedToCyan = value;
            }
        }

        public int HighlightsBlueToYellow
        {
            internal get
            {
                return highlightsBlueToYellow.Value;
            }

            set
            {
                SetParameterModified("HighlightsBlueToYellow");
                this.highlightsBlueToYellow = value;
            }
        }

        public int HighlightsGreenToMagenta
        {
            internal get
            {
                return highlightsGreenToMagenta.Value;
            }

            set
            {
                SetParameterModified("HighlightsGreenToMagenta");
                this.highlightsGreenToMagenta = value;
            }
        }

        public int HighlightsRedToCyan
        {
            internal get
            {
                return highlightsRedToCyan.Value;
            }

            set
            {
                SetParameterModified("HighlightsRedToCyan");
                this.highlightsRedToCyan = value;
            }
        }

        public int RangeLevel
        {
            internal get
            {
                return rangeLevel.Value;
            }

            set
            {
                SetParameterModified("RangeLevel");
                this.rangeLevel = value;
            }
        }
    }

    /// <summary>
    /// Processing settings for the ColorBalance function.
    /// </summary>
    public interface IColorBalanceSetting
    {
        /// <summary>
        /// Gets the processing settings of a channel.
        /// </summary>
        /// <param name="index">The zero based channel number.</param>
        ColorBalanceChannelSetting GetChannel(int index);
    }

    // COM API attributes
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    // end COM API attributes
    [System.CodeDom.Compiler.GeneratedCode("T4 Text Templates", "")]
    public class ColorBalanceSetting : Zenlelio.Micro.Scripting.ProcessingSettings.FunctionSetting<Zenlelio.Micro.Scripting.ProcessingSettings.ColorBalanceChannelSetting>
        , IColorBalanceSetting
    {
        ColorBalanceChannelSetting IColorBalanceSetting.GetChannel(int index)
        {
            return Channels[index];
        }
    }
}
