namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// Owner contexts of the handles that an element built of two lines (an angle) owns itself:
    /// <see cref="Both"/> (0, the handle over the whole element) moves both lines.
    /// </summary>
    public enum LineID
    {
        Both = 0
    }
}
