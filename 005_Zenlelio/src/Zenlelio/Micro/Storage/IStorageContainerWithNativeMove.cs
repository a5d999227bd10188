using System.Diagnostics.CodeAnalysis;

namespace Zenlelio.Micro.Storage;

/// <summary>
///     Optional interface of <see cref="IStorageContainer" />, allowing moving the container
///     in a possibly efficient, implementation specific way.
///     If not implemented by storage implementation, the <see cref="IStorageContainer.OverWriteMove" /> method of
///     <see cref="IStorageContainer" /> will be used to move components around instead.
/// </summary>
public interface IStorageContainerWithNativeMove : IStorageContainer
{
    /// <summary>
    ///     Checks whether is is possible to <see cref="MoveNatively" />
    ///     the contents of this container into a given destination container
    /// </summary>
    /// <param name="destination">The destination container.</param>
    /// <returns></returns>
    bool CanMoveNatively(IStorageContainerWithNativeMove destination);

    /// <summary>
    ///     Moves the components (items and containers) of the current container natively to the destination, which is
    ///     potentially faster than using <see cref="IStorageContainer.OverWriteMove" />.
    ///     If not possible, all components will be moved overwriting using <see cref="IStorageContainer.OverWriteMove" />.
    ///     After the operation, the source container
    ///     will be empty of components and will be deleted if not configured differently
    ///     and the destination container will contain all formerly contained items.
    ///     If not <see cref="CanMoveNatively" /> use <see cref="IStorageContainer.OverWriteMove" /> instead.
    /// </summary>
    /// <param name="destination">The destination container.</param>
    void MoveNatively([DisallowNull] IStorageContainerWithNativeMove destination);
}
