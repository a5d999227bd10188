namespace Zenlelio.Micro.Storage;

/// <summary>
///     The configurable modes for opening a stream. Depending on
///     <see cref="StreamOpenMode" />, <see cref="T:Zenlelio.Micro.Storage.IStreamAccessMode" />
///     flags are possible, but not
///     all. (The ones that will definitely work are checked in the unit tests.)
/// </summary>
public enum StreamOpenMode
{
    /// <summary>
    ///     Access the stream readonly and in unknown ownership.
    /// </summary>
    ReadOnly,

    /// <summary>
    ///     Create a new stream and fail if it already exists.
    /// </summary>
    CreateNew,

    /// <summary>
    ///     Open the stream, but fail if it does not exist.
    /// </summary>
    OpenExisting,

    /// <summary>
    ///     Open the stream or create it if it does not exist
    /// </summary>
    OpenOrCreate,

    /// <summary>
    ///     Create the stream, overwriting the stream if it does already exist.
    /// </summary>
    CreateOrOverwrite
}
