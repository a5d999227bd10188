namespace Zenlelio.Micro.Document;

// Note: Would've liked to implement IReadOnlyDictionary<string, object> here, but will not work to derive from this interface in IDocument.
public interface IReadOnlyPropertyBag
{
	/// <summary>
	/// Returns false and leaves value unset when the key is absent.
	/// </summary>
	bool TryGetProperty(string key, out object value);
}
