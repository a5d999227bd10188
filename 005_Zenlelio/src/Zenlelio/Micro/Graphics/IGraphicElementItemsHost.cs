namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// Marks the items control that holds the element hosts (<see cref="IGraphicElementHost"/>) of one graphic layer.
    /// </summary>
    public interface IGraphicElementItemsHost
    {
    }
}
