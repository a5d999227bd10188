namespace Zenlelio.Micro;

/// <summary>
/// Interface for memory unit
/// </summary>
public interface IMemoryUnit
{
    /// <summary>
    /// Gets the size of unit.
    /// </summary>
    public abstract long CurrentSize { get; }
    
    /// <summary>
    /// This may differ from CurrentSize, but the shown code does not define how.
    /// </summary>
    public abstract long CurrentPhysicalSize { get; }

    /// <summary>
    /// Gets a value indicating whether it can grow.
    /// </summary>
    public abstract bool CanGrow { get; }

    /// <summary>
    /// The growthSize parameter is an int while initialSize is a long, so single growth steps are
    /// limited to int range.
    /// </summary>
    public abstract void Create(
        string name,
        long initialSize,
        int growthSize,
        string fileName,
        MemoryCreationModes modes);

    /// <summary>
    /// The operation runs per chunk, with at most chunkSize bytes each, over count bytes starting
    /// at offset.
    /// </summary>
    public abstract bool DoMemoryOperation(
        MemoryOperation op,
        object parameter,
        long offset,
        long count,
        int chunkSize,
        MemoryAccessFlags accessFlags);

    /// <summary>
    /// Writes buffered by earlier operations are pushed out here.
    /// </summary>
    public abstract void Flush();
}

/// <summary>
/// Interface for disk based memory unit
/// </summary>
public interface IDiskBasedMemoryUnit : IMemoryUnit
{
    /// <summary>
    /// Gets the name of file.
    /// </summary>
    public abstract string FileName { get; }
}
