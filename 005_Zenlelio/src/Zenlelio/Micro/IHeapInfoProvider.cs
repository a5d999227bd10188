using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro;

/// <summary>
/// service with this interface offers heap information.
/// </summary>
public interface IHeapInfoProvider : IService
{
    /// <summary>
    /// Query the current heap information.
    /// </summary>
    /// <returns>current heap info.</returns>
    public HeapInfoRecord GetHeapInfo();
}
