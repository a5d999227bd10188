namespace Zenlelio.Micro.ImageJPlugin
{
    /// <summary>
    /// describes how the input of a executeable image is to be converted
    /// </summary>
    public enum ImagejConversionStrategy
    {
        /// <summary>automatic</summary>
        Automatic = 0,

        /// <summary>always convert</summary>
        Always = 1,

        /// <summary>keep format</summary>
        Keep = 2
    }
}
