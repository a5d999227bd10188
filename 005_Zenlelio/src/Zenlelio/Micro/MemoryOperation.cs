namespace Zenlelio.Micro;

/// <summary>
/// Operation executed on a chunk of a memory unit.
/// </summary>
/// <param name="parameter">User supplied parameter.</param>
/// <param name="buffer">Pointer to the chunk.</param>
/// <param name="bufferSize">Size of the chunk in bytes.</param>
public delegate void MemoryOperation(object parameter, nint buffer, int bufferSize);
