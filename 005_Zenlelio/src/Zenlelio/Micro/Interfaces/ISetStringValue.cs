/*
 * Write-only string Value, the counterpart of IGetStringValue's read-only one.
 */
namespace Zenlelio.Micro.Interfaces;

public interface ISetStringValue
{
	string Value { set; }
}
