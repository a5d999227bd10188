namespace Zenlelio.Micro.Scripting.Enumerations
{
    /// <summary>
    /// How the measurement of an image is carried out.
    /// </summary>
    public enum ZenMeasurementMode
    {
        Fast,
    }
}
