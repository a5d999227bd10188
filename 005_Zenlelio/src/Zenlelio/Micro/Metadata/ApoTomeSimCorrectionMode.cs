namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// The correction applied to ApoTome (SIM) phase images, stored as an integer in the decoder
    /// parameters of a converted ZVI SIM image ("SimCorrectionMode" of "ApoTomeProcessing").
    /// </summary>
    public enum ApoTomeSimCorrectionMode
    {
        WidefieldAdjust,
    }
}
