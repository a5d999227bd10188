namespace Zenlelio.Micro.Interface
{
    /// <summary>
    /// A keyed wrapper of generic data that the UI binds to.
    /// </summary>
    public interface IZisDataHolder
    {
    }
}
