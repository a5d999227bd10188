using System.Diagnostics.CodeAnalysis;

namespace Zenlelio.Micro.Storage;

/// <summary>
///     Optional interface of <see cref="IStorageItem" />, allowing moving the item
///     in a possibly efficient, implementation specific way.
///     If not implemented by storage implementation, the <see cref="IStorageItem.OverWriteMove" />method of
///     <see cref="IStorageItem" />
///     will be used to move the item around instead.
/// </summary>
public interface IStorageItemWithNativeMove : IStorageItem
{
    /// <summary>
    ///     Checks whether this item can be moved natively to the desired destination
    ///     using storage specific means
    /// </summary>
    /// <param name="destination">The desired destination of the item.</param>
    /// <returns></returns>
    bool CanMoveNatively(IStorageItemWithNativeMove destination);

    /// <summary>
    ///     Moves this item natively to the given destination using storage specific means. This can be potentially faster than
    ///     using <see cref="IStorageItem.OverWriteMove" />.
    ///     After the operation, the source item is not there anymore and the destination item
    ///     contains what was previously found in the source item and it is not exposed and closed.
    ///     If not <see cref="CanMoveNatively" />, use <see cref="IStorageItem.OverWriteMove" />.
    /// </summary>
    /// <param name="destination">The desired destination of the item.</param>
    void MoveNatively([DisallowNull] IStorageItemWithNativeMove destination);
}
