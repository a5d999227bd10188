/*
 * Anything that can be run through one parameterless Execute call.
 */
namespace Zenlelio.Micro.Interfaces
{
    public interface IExecutable
    {
        void Execute( );
    }
}
