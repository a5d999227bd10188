namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// The fusion method of the extended depth of focus. The value is the index of the method in
    /// MultiMethodEdf's method array (wavelets, max contrast, maximum projection, max variance, stack
    /// alignment); EdfFilter creates the matching transform and stores the name in its XML.
    /// </summary>
    public enum ExtendedFocusMethod
    {
        Wavelets,
        Contrast,
        Maximum,
        Variance,
        // Named by the slide scanner's fluorescence defaults (another version): variance EDF of the aligned stack
        StackAlignment
    }
}
