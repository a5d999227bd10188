namespace Zenlelio.Micro.Interface
{
    /// <summary>
    /// An element of the UI configuration that is read from a configuration node (the same contract
    /// as <see cref="IZisConfigure"/>, under the name the newer configuration classes use).
    /// </summary>
    public interface IObbevikConfigure : IZisConfigure
    {
    }
}
