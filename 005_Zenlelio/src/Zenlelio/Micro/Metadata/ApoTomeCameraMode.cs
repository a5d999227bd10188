namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// The camera mode of an ApoTome (SIM) acquisition ("ProcessingMode" of the SIM processing
    /// metadata).
    /// </summary>
    public enum ApoTomeCameraMode
    {
        None,
        Widefield,
        LowNoise,
    }
}
