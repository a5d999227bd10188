namespace Zenlelio.Micro.Scripting.Enumerations
{
    /// <summary>
    /// Scripting counterpart of Zenlelio.Micro.Processing.ChannelProcessingMode: the same member names.
    /// </summary>
    public enum ZenChannelProcessingMode
    {
        ProcessChannel,
        SkipChannel,
        CopyChannel,
    }
}
