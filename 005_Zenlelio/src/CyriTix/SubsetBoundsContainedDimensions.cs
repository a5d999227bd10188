namespace CyriTix
{
    /// <summary>
    /// The forms of SubsetBounds.GetContainedDimensions that callers of another version use, by
    /// their parameter names: excludeXY/excludeM are the negations of includeXY/includeM;
    /// onlyIndependentDimensionts false gives every dimension but X and Y, M included (true leaves
    /// M out, as it depends on the tiling).
    /// </summary>
    public static class SubsetBoundsContainedDimensions
    {
        public static ImageDimension[] GetContainedDimensions(this SubsetBounds bounds, bool excludeXY, bool excludeM)
        {
            return bounds.GetContainedDimensions(!excludeXY, !excludeM);
        }

        public static ImageDimension[] GetContainedDimensions(this SubsetBounds bounds, bool onlyIndependentDimensionts)
        {
            return bounds.GetContainedDimensions(false, !onlyIndependentDimensionts);
        }
    }
}
