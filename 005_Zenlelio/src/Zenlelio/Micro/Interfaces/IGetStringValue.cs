/*
 * Read-only string Value; ISetStringValue is its write-only counterpart.
 */
namespace Zenlelio.Micro.Interfaces;

public interface IGetStringValue
{
	string Value { get; }
}
