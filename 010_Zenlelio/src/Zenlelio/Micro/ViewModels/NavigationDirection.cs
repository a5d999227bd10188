namespace Zenlelio.Micro.ViewModels
{
    /// <summary>
    /// The direction in which a navigator handle moves the stage; the values 1 to 4 are the handles'
    /// owner contexts.
    /// </summary>
    public enum NavigationDirection
    {
        None = 0,
        Left = 1,
        Right = 2,
        Up = 3,
        Down = 4
    }
}
