namespace Zenlelio.Micro.Scripting.ProcessingSettings
{
    public class GradientMaxChannelSetting : Zenlelio.Micro.Scripting.ProcessingSettings.ChannelSettingBase
    {
        private System.Nullable<Zenlelio.Micro.Scripting.Enumerations.ZenFilteringMode> normalization = null;

        public Zenlelio.Micro.Scripting.Enumerations.ZenFilteringMode Normalization
        {
            internal get
            {
                return normalization.Value;
            }

            set
            {
                SetParameterModified("Normalization");
                this.normalization = value;
            }
        }
    }

    /// <summary>
    /// Processing settings for the GradientMax function.
    /// </summary>
    public interface IGradientMaxSetting
    {
        /// <summary>
        /// Gets the processing settings of a channel.
        /// </summary>
        /// <param name="index">The zero based channel number.</param>
        GradientMaxChannelSetting GetChannel(int index);
    }

    // COM API attributes
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    // end COM API attributes
    [System.CodeDom.Compiler.GeneratedCode("T4 Text Templates", "")]
    public class GradientMaxSetting : Zenlelio.Micro.Scripting.ProcessingSettings.ThirdDimensionSetting<Zenlelio.Micro.Scripting.ProcessingSettings.GradientMaxChannelSetting>
    , IGradientMaxSetting
    {
        GradientMaxChannelSetting IGradientMaxSetting.GetChannel(int index)
        {
            return Channels[index];
        }
    }
}

namespace Zenlelio.Micro.Scripting.ProcessingSettings
{
    public class GradientSumChannelSetting : Zenlelio.Micro.Scripting.ProcessingSettings.ChannelSettingBase
    {
        private System.Nullable<Zenlelio.Micro.Scripting.Enumerations.ZenFilteringMode> normalization = null;

        public Zenlelio.Micro.Scripting.Enumerations.ZenFilteringMode Normalization
        {
            internal get
            {
                return normalization.Value;
            }

            set
            {
                SetParameterModified("Normalization");
                this.normalization = value;
            }
        }
    }

    /// <summary>
    /// Processing settings for the GradientSum function.
    /// </summary>
    public interface IGradientSumSetting
    {
        /// <summary>
        /// Gets the processing settings of a channel.
        /// </summary>
        /// <param name="index">The zero based channel number.</param>
        GradientSumChannelSetting GetChannel(int index);
    }

    // COM API attributes
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    // end COM API attributes
    [System.CodeDom.Compiler.GeneratedCode("T4 Text Templates", "")]
    public class GradientSumSetting : Zenlelio.Micro.Scripting.ProcessingSettings.ThirdDimensionSetting<Zenlelio.Micro.Scripting.ProcessingSettings.GradientSumChannelSetting>
    , IGradientSumSetting
    {
        GradientSumChannelSetting IGradientSumSetting.GetChannel(int index)
        {
            return Channels[index];
        }
    }
}

namespace Zenlelio.Micro.Scripting.ProcessingSettings
{
    public class RobertsChannelSetting : Zenlelio.Micro.Scripting.ProcessingSettings.ChannelSettingBase
    {
        private System.Nullable<Zenlelio.Micro.Scripting.Enumerations.ZenFilteringMode> normalization = null;

        public Zenlelio.Micro.Scripting.Enumerations.ZenFilteringMode Normalization
        {
            internal get
            {
                return normalization.Value;
            }

            set
            {
                SetParameterModified("Normalization");
                this.normalization = value;
            }
        }
    }

    /// <summary>
    /// Processing settings for the Roberts function.
    /// </summary>
    public interface IRobertsSetting
    {
        /// <summary>
        /// Gets the processing settings of a channel.
        /// </summary>
        /// <param name="index">The zero based channel number.</param>
        RobertsChannelSetting GetChannel(int index);
    }

    // COM API attributes
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    // end COM API attributes
    [System.CodeDom.Compiler.GeneratedCode("T4 Text Templates", "")]
    public class RobertsSetting : Zenlelio.Micro.Scripting.ProcessingSettings.ThirdDimensionSetting<Zenlelio.Micro.Scripting.ProcessingSettings.RobertsChannelSetting>
    , IRobertsSetting
    {
        RobertsChannelSetting IRobertsSetting.GetChannel(int index)
        {
            return Channels[index];
        }
    }
}

namespace Zenlelio.Micro.Scripting.ProcessingSettings
{
    public class SobelChannelSetting : Zenlelio.Micro.Scripting.ProcessingSettings.ChannelSettingBase
    {
        private System.Nullable<Zenlelio.Micro.Scripting.Enumerations.ZenSobelMode> normalization = null;

        public Zenlelio.Micro.Scripting.Enumerations.ZenSobelMode Normalization
        {
            internal get
            {
                return normalization.Value;
            }

            set
            {
                SetParameterModified("Normalization");
                this.normalization = value;
            }
        }
    }

    /// <summary>
    /// Processing settings for the Sobel function.
    /// </summary>
    public interface ISobelSetting
    {
        /// <summary>
        /// Gets the processing settings of a channel.
        /// </summary>
        /// <param name="index">The zero based channel number.</param>
        SobelChannelSetting GetChannel(int index);
    }

    // COM API attributes
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    // end COM API attributes
    [System.CodeDom.Compiler.GeneratedCode("T4 Text Templates", "")]
    public class SobelSetting : Zenlelio.Micro.Scripting.ProcessingSettings.ThirdDimensionSetting<Zenlelio.Micro.Scripting.ProcessingSettings.SobelChannelSetting>
    , ISobelSetting
    {
        SobelChannelSetting ISobelSetting.GetChannel(int index)
        {
            return Channels[index];
        }
    }
}

namespace Zenlelio.Micro.Scripting.ProcessingSettings
{
    public class LaplaceChannelSetting : Zenlelio.Micro.Scripting.ProcessingSettings.ChannelSettingBase
    {
        private System.Nullable<Zenlelio.Micro.Scripting.Enumerations.ZenNormalizeMode> normalization = null;

        public Zenlelio.Micro.Scripting.Enumerations.ZenNormalizeMode Normalization
        {
            internal get
            {
                return normalization.Value;
            }

            set
            {
                SetParameterModified("Normalization");
                this.normalization = value;
            }
        }
    }

    /// <summary>
    /// Processing settings for the Laplace function.
    /// </summary>
    public interface ILaplaceSetting
    {
        /// <summary>
        /// Gets the processing settings of a channel.
        /// </summary>
        /// <param name="index">The zero based channel number.</param>
        LaplaceChannelSetting GetChannel(int index);
    }

    // COM API attributes
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    // end COM API attributes
    [System.CodeDom.Compiler.GeneratedCode("T4 Text Templates", "")]
    public class LaplaceSetting : Zenlelio.Micro.Scripting.ProcessingSettings.ThirdDimensionSetting<Zenlelio.Micro.Scripting.ProcessingSettings.LaplaceChannelSetting>
    , ILaplaceSetting
    {
        LaplaceChannelSetting ILaplaceSetting.GetChannel(int index)
        {
            return Channels[index];
        }
    }
}

namespace Zenlelio.Micro.Scripting.ProcessingSettings
{
    public class EnhanceContourChannelSetting : Zenlelio.Micro.Scripting.ProcessingSettings.ChannelSettingBase
    {
        private System.Nullable<Zenlelio.Micro.Scripting.Enumerations.ZenNormalizeMode> normalization = null;

        private System.Nullable<int> strength = null;

        public Zenlelio.Micro.Scripting.Enumerations.ZenNormalizeMode Normalization
        {
            internal get
            {
                return normalization.Value;
            }

            set
            {
                SetParameterModified("Normalization");
                this.normalization = value;
            }
        }

        public int Strength
        {
            internal get
            {
                return strength.Value;
            }

            set
            {
                SetParameterModified("Strength");
                this.strength = value;
            }
        }
    }

    /// <summary>
    /// Processing settings for the EnhanceContour function.
    /// </summary>
    public interface IEnhanceContourSetting
    {
        /// <summary>
        /// Gets the processing settings of a channel.
        /// </summary>
        /// <param name="index">The zero based channel number.</param>
        EnhanceContourChannelSetting GetChannel(int index);
    }

    // COM API attributes
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    // end COM API attributes
    [System.CodeDom.Compiler.GeneratedCode("T4 Text Templates", "")]
    public class EnhanceContourSetting : Zenlelio.Micro.Scripting.ProcessingSettings.ThirdDimensionSetting<Zenlelio.Micro.Scripting.ProcessingSettings.EnhanceContourChannelSetting>
    , IEnhanceContourSetting
    {
        EnhanceContourChannelSetting IEnhanceContourSetting.GetChannel(int index)
        {
            return Channels[index];
        }
    }
}

namespace Zenlelio.Micro.Scripting.ProcessingSettings
{
    public class GaussChannelSetting : Zenlelio.Micro.Scripting.ProcessingSettings.ChannelSettingBase
    {
        private System.Nullable<double> sigmaX = null;

        private System.Nullable<double> sigmaY = null;

        private System.Nullable<double> sigma3rd = null;

        public double SigmaX
        {
            internal get
            {
                return sigmaX.Value;
            }

            set
            {
                SetParameterModified("SigmaX");
                this.sigmaX = value;
            }
        }

        public double SigmaY
        {
            internal get
            {
                return sigmaY.Value;
            }

            set
            {
                SetParameterModified("SigmaY");
                this.sigmaY = value;
            }
        }

        public double Sigma3rd
        {
            internal get
            {
                return sigma3rd.Value;
            }

            set
            {
                SetParameterModified("Sigma3rd");
                this.sigma3rd = value;
            }
        }
    }

    /// <summary>
    /// Processing settings for the Gauss function.
    /// </summary>
    public interface IGaussSetting
    {
        /// <summary>
        /// Gets the processing settings of a channel.
        /// </summary>
        /// <param name="index">The zero based channel number.</param>
        GaussChannelSetting GetChannel(int index);
    }

    // COM API attributes
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    // end COM API attributes
    [System.CodeDom.Compiler.GeneratedCode("T4 Text Templates", "")]
    public class GaussSetting : Zenlelio.Micro.Scripting.ProcessingSettings.ThirdDimensionSetting<Zenlelio.Micro.Scripting.ProcessingSettings.GaussChannelSetting>
    , IGaussSetting
    {
        GaussChannelSetting IGaussSetting.GetChannel(int index)
        {
            return Channels[index];
        }
    }
}

namespace Zenlelio.Micro.Scripting.ProcessingSettings
{
    public class HighpassChannelSetting : Zenlelio.Micro.Scripting.ProcessingSettings.ChannelSettingBase
    {
        private System.Nullable<Zenlelio.Micro.Scripting.Enumerations.ZenNormalizeMode> normalization = null;

        private System.Nullable<int> count = null;

        private System.Nullable<int> kernelSize = null;

        public Zenlelio.Micro.Scripting.Enumerations.ZenNormalizeMode Normalization
        {
            internal get
            {
                return normalization.Value;
            }

            set
            {
                SetParameterModified("Normalization");
                this.normalization = value;
            }
        }

        public int Count
        {
            internal get
            {
                return count.Value;
            }

            set
            {
                SetParameterModified("Count");
                this.count = value;
            }
        }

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

    /// <summary>
    /// Processing settings for the Highpass function.
    /// </summary>
    public interface IHighpassSetting
    {
        /// <summary>
        /// Gets the processing settings of a channel.
        /// </summary>
        /// <param name="index">The zero based channel number.</param>
        HighpassChannelSetting GetChannel(int index);
    }

    // COM API attributes
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    // end COM API attributes
    [System.CodeDom.Compiler.GeneratedCode("T4 Text Templates", "")]
    public class HighpassSetting : Zenlelio.Micro.Scripting.ProcessingSettings.ThirdDimensionSetting<Zenlelio.Micro.Scripting.ProcessingSettings.HighpassChannelSetting>
    , IHighpassSetting
    {
        HighpassChannelSetting IHighpassSetting.GetChannel(int index)
        {
            return Channels[index];
        }
    }
}

namespace Zenlelio.Micro.Scripting.ProcessingSettings
{
    public class LocalVarianceChannelSetting : Zenlelio.Micro.Scripting.ProcessingSettings.ChannelSettingBase
    {
        private System.Nullable<Zenlelio.Micro.Scripting.Enumerations.ZenFilteringMode> normalization = null;

        private System.Nullable<int> kernelSizeX = null;

        private System.Nullable<int> kernelSizeY = null;

        private System.Nullable<int> kernelSize3rd = null;

        public Zenlelio.Micro.Scripting.Enumerations.ZenFilteringMode Normalization
        {
            internal get
            {
                return normalization.Value;
            }

            set
            {
                SetParameterModified("Normalization");
                this.normalization = value;
            }
        }

        public int KernelSizeX
        {
            internal get
            {
                return kernelSizeX.Value;
            }

            set
            {
                SetParameterModified("KernelSizeX");
                this.kernelSizeX = value;
            }
        }

        public int KernelSizeY
        {
            internal get
            {
                return kernelSizeY.Value;
            }

            set
            {
                SetParameterModified("KernelSizeY");
                this.kernelSizeY = value;
            }
        }

        public int KernelSize3rd
        {
            internal get
            {
                return kernelSize3rd.Value;
            }

            set
            {
                SetParameterModified("KernelSize3rd");
                this.kernelSize3rd = value;
            }
        }
    }

    /// <summary>
    /// Processing settings for the LocalVariance function.
    /// </summary>
    public interface ILocalVarianceSetting
    {
        /// <summary>
        /// Gets the processing settings of a channel.
        /// </summary>
        /// <param name="index">The zero based channel number.</param>
        LocalVarianceChannelSetting GetChannel(int index);
    }

    // COM API attributes
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    // end COM API attributes
    [System.CodeDom.Compiler.GeneratedCode("T4 Text Templates", "")]
    public class LocalVarianceSetting : Zenlelio.Micro.Scripting.ProcessingSettings.ThirdDimensionSetting<Zenlelio.Micro.Scripting.ProcessingSettings.LocalVarianceChannelSetting>
    , ILocalVarianceSetting
    {
        LocalVarianceChannelSetting ILocalVarianceSetting.GetChannel(int index)
        {
            return Channels[index];
        }
    }
}

namespace Zenlelio.Micro.Scripting.ProcessingSettings
{
    public class LowpassChannelSetting : Zenlelio.Micro.Scripting.ProcessingSettings.ChannelSettingBase
    {
        private System.Nullable<int> kernelSizeX = null;

        private System.Nullable<int> kernelSizeY = null;

        private System.Nullable<int> kernelSize3rd = null;

        private System.Nullable<int> count = null;

        public int KernelSizeX
        {
            internal get
            {
                return kernelSizeX.Value;
            }

            set
            {
                SetParameterModified("KernelSizeX");
                this.kernelSizeX = value;
            }
        }

        public int KernelSizeY
        {
            internal get
            {
                return kernelSizeY.Value;
            }

            set
            {
                SetParameterModified("KernelSizeY");
                this.kernelSizeY = value;
            }
        }

        public int KernelSize3rd
        {
            internal get
            {
                return kernelSize3rd.Value;
            }

            set
            {
                SetParameterModified("KernelSize3rd");
                this.kernelSize3rd = value;
            }
        }

        public int Count
        {
            internal get
            {
                return count.Value;
            }

            set
            {
                SetParameterModified("Count");
                this.count = value;
            }
        }
    }

    /// <summary>
    /// Processing settings for the Lowpass function.
    /// </summary>
    public interface ILowpassSetting
    {
        /// <summary>
        /// Gets the processing settings of a channel.
        /// </summary>
        /// <param name="index">The zero based channel number.</param>
        LowpassChannelSetting GetChannel(int index);
    }

    // COM API attributes
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    // end COM API attributes
    [System.CodeDom.Compiler.GeneratedCode("T4 Text Templates", "")]
    public class LowpassSetting : Zenlelio.Micro.Scripting.ProcessingSettings.ThirdDimensionSetting<Zenlelio.Micro.Scripting.ProcessingSettings.LowpassChannelSetting>
    , ILowpassSetting
    {
        LowpassChannelSetting ILowpassSetting.GetChannel(int index)
        {
            return Channels[index];
        }
    }
}

namespace Zenlelio.Micro.Scripting.ProcessingSettings
{
    public class MedianChannelSetting : Zenlelio.Micro.Scripting.ProcessingSettings.ChannelSettingBase
    {
        private System.Nullable<int> kernelSizeX = null;

        private System.Nullable<int> kernelSizeY = null;

        private System.Nullable<int> kernelSize3rd = null;

        public int KernelSizeX
        {
            internal get
            {
                return kernelSizeX.Value;
            }

            set
            {
                SetParameterModified("KernelSizeX");
                this.kernelSizeX = value;
            }
        }

        public int KernelSizeY
        {
            internal get
            {
                return kernelSizeY.Value;
            }

            set
            {
                SetParameterModified("KernelSizeY");
                this.kernelSizeY = value;
            }
        }

        public int KernelSize3rd
        {
            internal get
            {
                return kernelSize3rd.Value;
            }

            set
            {
                SetParameterModified("KernelSize3rd");
                this.kernelSize3rd = value;
            }
        }
    }

    /// <summary>
    /// Processing settings for the Median function.
    /// </summary>
    public interface IMedianSetting
    {
        /// <summary>
        /// Gets the processing settings of a channel.
        /// </summary>
        /// <param name="index">The zero based channel number.</param>
        MedianChannelSetting GetChannel(int index);
    }

    // COM API attributes
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    // end COM API attributes
    [System.CodeDom.Compiler.GeneratedCode("T4 Text Templates", "")]
    public class MedianSetting : Zenlelio.Micro.Scripting.ProcessingSettings.ThirdDimensionSetting<Zenlelio.Micro.Scripting.ProcessingSettings.MedianChannelSetting>
    , IMedianSetting
    {
        MedianChannelSetting IMedianSetting.GetChannel(int index)
        {
            return Channels[index];
        }
    }
}

namespace Zenlelio.Micro.Scripting.ProcessingSettings
{
    public class MirrorChannelSetting : Zenlelio.Micro.Scripting.ProcessingSettings.ChannelSettingBase
    {
        private System.Nullable<Zenlelio.Micro.Scripting.Enumerations.ZenMirrorMode> mode = null;

        public Zenlelio.Micro.Scripting.Enumerations.ZenMirrorMode Mode
        {
            internal get
            {
                return mode.Value;
            }

            set
            {
                SetParameterModified("Mode");
                this.mode = value;
            }
        }
    }

    /// <summary>
    /// Processing settings for the Mirror function.
    /// </summary>
    public interface IMirrorSetting
    {
        /// <summary>
        /// Gets the processing settings of a channel.
        /// </summary>
        /// <param name="index">The zero based channel number.</param>
        MirrorChannelSetting GetChannel(int index);
    }

    // COM API attributes
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    // end COM API attributes
    [System.CodeDom.Compiler.GeneratedCode("T4 Text Templates", "")]
    public class MirrorSetting : Zenlelio.Micro.Scripting.ProcessingSettings.ThirdDimensionSetting<Zenlelio.Micro.Scripting.ProcessingSettings.MirrorChannelSetting>
    , IMirrorSetting
    {
        MirrorChannelSetting IMirrorSetting.GetChannel(int index)
        {
            return Channels[index];
        }
    }
}

namespace Zenlelio.Micro.Scripting.ProcessingSettings
{
    public class RankChannelSetting : Zenlelio.Micro.Scripting.ProcessingSettings.ChannelSettingBase
    {
        private System.Nullable<int> kernelSizeX = null;

        private System.Nullable<int> kernelSizeY = null;

        private System.Nullable<int> kernelSize3rd = null;

        private System.Nullable<int> rankValue = null;

        public int KernelSizeX
        {
            internal get
            {
                return kernelSizeX.Value;
            }

            set
            {
                SetParameterModified("KernelSizeX");
                this.kernelSizeX = value;
            }
        }

        public int KernelSizeY
        {
            internal get
            {
                return kernelSizeY.Value;
            }

            set
            {
                SetParameterModified("KernelSizeY");
                this.kernelSizeY = value;
            }
        }

        public int KernelSize3rd
        {
            internal get
            {
                return kernelSize3rd.Value;
            }

            set
            {
                SetParameterModified("KernelSize3rd");
                this.kernelSize3rd = value;
            }
        }

        public int RankValue
        {
            internal get
            {
                return rankValue.Value;
            }

            set
            {
                SetParameterModified("RankValue");
                this.rankValue = value;
            }
        }
    }

    /// <summary>
    /// Processing settings for the Rank function.
    /// </summary>
    public interface IRankSetting
    {
        /// <summary>
        /// Gets the processing settings of a channel.
        /// </summary>
        /// <param name="index">The zero based channel number.</param>
        RankChannelSetting GetChannel(int index);
    }

    // COM API attributes
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    // end COM API attributes
    [System.CodeDom.Compiler.GeneratedCode("T4 Text Templates", "")]
    public class RankSetting : Zenlelio.Micro.Scripting.ProcessingSettings.ThirdDimensionSetting<Zenlelio.Micro.Scripting.ProcessingSettings.RankChannelSetting>
    , IRankSetting
    {
        RankChannelSetting IRankSetting.GetChannel(int index)
        {
            return Channels[index];
        }
    }
}

namespace Zenlelio.Micro.Scripting.ProcessingSettings
{
    public class ResampleChannelSetting : Zenlelio.Micro.Scripting.ProcessingSettings.ChannelSettingBase
    {
        private System.Nullable<Zenlelio.Micro.Scripting.Enumerations.ZenInterpolation> interpolation = null;

        private System.Nullable<double> shiftX = null;

        private System.Nullable<double> shiftY = null;

        private System.Nullable<double> shift3rd = null;

        private System.Nullable<double> scaleX = null;

        private System.Nullable<double> scaleY = null;

        private System.Nullable<double> scale3rd = null;

        public Zenlelio.Micro.Scripting.Enumerations.ZenInterpolation Interpolation
        {
            internal get
            {
                return interpolation.Value;
            }

            set
            {
                SetParameterModified("Interpolation");
                this.interpolation = value;
            }
        }

        public double ShiftX
        {
            internal get
            {
                return shiftX.Value;
            }

            set
            {
                SetParameterModified("ShiftX");
                this.shiftX = value;
            }
        }

        public double ShiftY
        {
            internal get
            {
                return shiftY.Value;
            }

            set
            {
                SetParameterModified("ShiftY");
                this.shiftY = value;
            }
        }

        public double Shift3rd
        {
            internal get
            {
                return shift3rd.Value;
            }

            set
            {
                SetParameterModified("Shift3rd");
                this.shift3rd = value;
            }
        }

        public double ScaleX
        {
            internal get
            {
                return scaleX.Value;
            }

            set
            {
                SetParameterModified("ScaleX");
                this.scaleX = value;
            }
        }

        public double ScaleY
        {
            internal get
            {
                return scaleY.Value;
            }

            set
            {
                SetParameterModified("ScaleY");
                this.scaleY = value;
            }
        }

        public double Scale3rd
        {
            internal get
            {
                return scale3rd.Value;
            }

            set
            {
                SetParameterModified("Scale3rd");
                this.scale3rd = value;
            }
        }
    }

    /// <summary>
    /// Processing settings for the Resample function.
    /// </summary>
    public interface IResampleSetting
    {
        /// <summary>
        /// Gets the processing settings of a channel.
        /// </summary>
        /// <param name="index">The zero based channel number.</param>
        ResampleChannelSetting GetChannel(int index);
    }

    // COM API attributes
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    // end COM API attributes
    [System.CodeDom.Compiler.GeneratedCode("T4 Text Templates", "")]
    public class ResampleSetting : Zenlelio.Micro.Scripting.ProcessingSettings.ThirdDimensionSetting<Zenlelio.Micro.Scripting.ProcessingSettings.ResampleChannelSetting>
    , IResampleSetting
    {
        private System.Nullable<bool> forceSizes = null;

        ResampleChannelSetting IResampleSetting.GetChannel(int index)
        {
            return Channels[index];
        }

        public bool ForceSizes
        {
            internal get
            {
                return forceSizes.Value;
            }

            set
            {
                SetParameterModified("ForceSizes");
                this.forceSizes = value;
            }
        }
    }
}

namespace Zenlelio.Micro.Scripting.ProcessingSettings
{
    public class RotateChannelSetting : Zenlelio.Micro.Scripting.ProcessingSettings.ChannelSettingBase
    {
        private System.Nullable<Zenlelio.Micro.Scripting.Enumerations.ZenInterpolation> interpolation = null;

        private System.Nullable<double> angleX = null;

        private System.Nullable<double> angleY = null;

        private System.Nullable<double> angle = null;

        private System.Nullable<double> centerX = null;

        private System.Nullable<double> centerY = null;

        private System.Nullable<double> center3rd = null;

        public Zenlelio.Micro.Scripting.Enumerations.ZenInterpolation Interpolation
        {
            internal get
            {
                return interpolation.Value;
            }

            set
            {
                SetParameterModified("Interpolation");
                this.interpolation = value;
            }
        }

        public double AngleX
        {
            internal get
            {
                return angleX.Value;
            }

            set
            {
                SetParameterModified("AngleX");
                this.angleX = value;
            }
        }

        public double AngleY
        {
            internal get
            {
                return angleY.Value;
            }

            set
            {
                SetParameterModified("AngleY");
                this.angleY = value;
            }
        }

        public double Angle
        {
            internal get
            {
                return angle.Value;
            }

            set
            {
                SetParameterModified("Angle");
                this.angle = value;
            }
        }

        public double CenterX
        {
            internal get
            {
                return centerX.Value;
            }

            set
            {
                SetParameterModified("CenterX");
                this.centerX = value;
            }
        }

        public double CenterY
        {
            internal get
            {
                return centerY.Value;
            }

            set
            {
                SetParameterModified("CenterY");
                this.centerY = value;
            }
        }

        public double Center3rd
        {
            internal get
            {
                return center3rd.Value;
            }

            set
            {
                SetParameterModified("Center3rd");
                this.center3rd = value;
            }
        }
    }

    /// <summary>
    /// Processing settings for the Rotate function.
    /// </summary>
    public interface IRotateSetting
    {
        /// <summary>
        /// Gets the processing settings of a channel.
        /// </summary>
        /// <param name="index">The zero based channel number.</param>
        RotateChannelSetting GetChannel(int index);
    }

    // COM API attributes
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    // end COM API attributes
    [System.CodeDom.Compiler.GeneratedCode("T4 Text Templates", "")]
    public class RotateSetting : Zenlelio.Micro.Scripting.ProcessingSettings.ThirdDimensionSetting<Zenlelio.Micro.Scripting.ProcessingSettings.RotateChannelSetting>
    , IRotateSetting
    {
        RotateChannelSetting IRotateSetting.GetChannel(int index)
        {
            return Channels[index];
        }
    }
}

namespace Zenlelio.Micro.Scripting.ProcessingSettings
{
    public class ShiftChannelSetting : Zenlelio.Micro.Scripting.ProcessingSettings.ChannelSettingBase
    {
        private System.Nullable<double> shiftX = null;

        private System.Nullable<double> shiftY = null;

        private System.Nullable<double> shift3rd = null;

        public double ShiftX
        {
            internal get
            {
                return shiftX.Value;
            }

            set
            {
                SetParameterModified("ShiftX");
                this.shiftX = value;
            }
        }

        public double ShiftY
        {
            internal get
            {
                return shiftY.Value;
            }

            set
            {
                SetParameterModified("ShiftY");
                this.shiftY = value;
            }
        }

        public double Shift3rd
        {
            internal get
            {
                return shift3rd.Value;
            }

            set
            {
                SetParameterModified("Shift3rd");
                this.shift3rd = value;
            }
        }
    }

    /// <summary>
    /// Processing settings for the Shift function.
    /// </summary>
    public interface IShiftSetting
    {
        /// <summary>
        /// Gets the processing settings of a channel.
        /// </summary>
        /// <param name="index">The zero based channel number.</param>
        ShiftChannelSetting GetChannel(int index);
    }

    // COM API attributes
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    // end COM API attributes
    [System.CodeDom.Compiler.GeneratedCode("T4 Text Templates", "")]
    public class ShiftSetting : Zenlelio.Micro.Scripting.ProcessingSettings.ThirdDimensionSetting<Zenlelio.Micro.Scripting.ProcessingSettings.ShiftChannelSetting>
    , IShiftSetting
    {
        ShiftChannelSetting IShiftSetting.GetChannel(int index)
        {
            return Channels[index];
        }
    }
}

namespace Zenlelio.Micro.Scripting.ProcessingSettings
{
    public class SigmaChannelSetting : Zenlelio.Micro.Scripting.ProcessingSettings.ChannelSettingBase
    {
        private System.Nullable<int> kernelSizeX = null;

        private System.Nullable<int> kernelSizeY = null;

        private System.Nullable<int> kernelSize3rd = null;

        private System.Nullable<double> sigmaValue = null;

        public int KernelSizeX
        {
            internal get
            {
                return kernelSizeX.Value;
            }

            set
            {
                SetParameterModified("KernelSizeX");
                this.kernelSizeX = value;
            }
        }

        public int KernelSizeY
        {
            internal get
            {
                return kernelSizeY.Value;
            }

            set
            {
                SetParameterModified("KernelSizeY");
                this.kernelSizeY = value;
            }
        }

        public int KernelSize3rd
        {
            internal get
            {
                return kernelSize3rd.Value;
            }

            set
            {
                SetParameterModified("KernelSize3rd");
                this.kernelSize3rd = value;
            }
        }

        public double SigmaValue
        {
            internal get
            {
                return sigmaValue.Value;
            }

            set
            {
                SetParameterModified("SigmaValue");
                this.sigmaValue = value;
            }
        }
    }

    /// <summary>
    /// Processing settings for the Sigma function.
    /// </summary>
    public interface ISigmaSetting
    {
        /// <summary>
        /// Gets the processing settings of a channel.
        /// </summary>
        /// <param name="index">The zero based channel number.</param>
        SigmaChannelSetting GetChannel(int index);
    }

    // COM API attributes
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    // end COM API attributes
    [System.CodeDom.Compiler.GeneratedCode("T4 Text Templates", "")]
    public class SigmaSetting : Zenlelio.Micro.Scripting.ProcessingSettings.ThirdDimensionSetting<Zenlelio.Micro.Scripting.ProcessingSettings.SigmaChannelSetting>
    , ISigmaSetting
    {
        SigmaChannelSetting ISigmaSetting.GetChannel(int index)
        {
            return Channels[index];
        }
    }
}
