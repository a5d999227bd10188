namespace Zenlelio.Micro.Diagnostics
{
    /// <summary>
    /// The level of detail of a <see cref="TimingSection"/>, given as its id.
    /// </summary>
    public enum TimingLevel
    {
        Details,
        Minimum
    }
}
