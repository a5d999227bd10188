namespace Zenlelio.Micro;

/// <summary>
/// Interface for progress info
/// </summary>
public interface IGetProgressInfo
{
    /// <summary>
    /// Determine current progress info
    /// </summary>
    ProgressInfo GetProgressInfo();
}
