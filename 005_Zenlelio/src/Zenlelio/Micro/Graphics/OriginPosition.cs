namespace Zenlelio.Micro.Graphics
{
    public enum OriginPosition
    {
        /// <summary>
        /// Tells whether a position is taken from the top-left corner or the center.
        /// </summary>
        TopLeft,
        Center,
        // Names that callers of another version use
        UpperLeft = 2,
    }
}
