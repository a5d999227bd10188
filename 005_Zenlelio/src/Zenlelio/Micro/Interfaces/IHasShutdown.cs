/*
 * A single parameterless Shutdown method with no return value.
 */
namespace Zenlelio.Micro.Interfaces;

public interface IHasShutdown
{
	void Shutdown();
}
