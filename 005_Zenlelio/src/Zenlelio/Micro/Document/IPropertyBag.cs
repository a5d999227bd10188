/*
 * Writable property bag adding set, remove and clear to the read-only lookup.
 */
namespace Zenlelio.Micro.Document;

public interface IPropertyBag : IReadOnlyPropertyBag
{
	void SetProperty(string key, object value);

	bool RemoveProperty(string key);

	void Clear();
}
