namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// Values are explicit because they may be stored or compared as integers.
    /// </summary>
    public enum ChangeDirection
    {
        Ascending = 0,
        Descending = 1,
        // Names that callers of another version use
        LeftToRight = 2,
        RightToLeft = 3,
        TopToBottom = 4,
        BottomToTop = 5,
    }
}
