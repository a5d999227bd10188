/*
 * Exposes the object that acts as the target of a command.
 */
namespace Zenlelio.Micro.Interfaces
{
    public interface ICommandTarget
    {
        object GetTarget();
    }
}
