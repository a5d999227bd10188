namespace Zenlelio.Micro.Scripting.Enumerations
{
    /// <summary>
    /// Scripting counterpart of CyriTix.PixelType: the same member names.
    /// </summary>
    public enum ZenPixelType
    {
        Gray8 = 0,
        Gray16 = 1,
        Gray32Float = 2,
        Bgr24 = 3,
        Bgr48 = 4,
        Bgr96Float = 8,
        Bgra32 = 9,
        Gray64ComplexFloat = 10,
        Bgr192ComplexFloat = 11,
    }
}
