namespace Zenlelio.Micro.Interfaces
{
    /// <summary>
    /// Marks a service that the <see cref="ApplicationServiceProvider"/> registers and hands out.
    /// </summary>
    public interface IService
    {
    }
}
