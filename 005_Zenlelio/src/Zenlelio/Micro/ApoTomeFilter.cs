namespace Zenlelio.Micro
{
    /// <summary>
    /// The grating filter of the ApoTome processing. Its name is the key that ApoTomeSimConvert
    /// looks up in the "ApoTomeFilter" resource lists (filter size and components), and the value
    /// that ZVI SIM metadata stores by name; Off means that no grating filter is applied.
    /// </summary>
    public enum ApoTomeFilter
    {
        Off
    }
}
