namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// Values are explicit because they may be stored or compared as integers.
    /// </summary>
    public enum ChangeDirection
    {
        Ascending = 0,
        Descending = 1
    }
}
