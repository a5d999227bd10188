namespace Zenlelio.Micro.Storage;

/// <summary>
///     Optional interface of <see cref="IStorageComponent" />, allowing deleting such that it could be restored
///     using <see cref="IStorageComponent.SoftwareUndoDelete" />
///     or <see cref="IStorageComponent.HardwareUndoDelete" /> respectively.
/// </summary>
public interface IStorageComponentWithRestorableDelete : IStorageComponent
{
    /// <summary>
    ///     Delete the components, such that it could be restored again using <see cref="IStorageComponent.SoftwareUndoDelete" />
    ///     or <see cref="IStorageComponent.HardwareUndoDelete" />.
    /// </summary>
    void DeleteRestorable();
}
