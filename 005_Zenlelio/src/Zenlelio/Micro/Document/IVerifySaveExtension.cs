namespace Zenlelio.Micro.Document;

/// <summary>
/// Lets a document veto a save extension.
/// </summary>
public interface IVerifySaveExtension
{
	/// <summary>
	/// Return true if extension is valid for saving
	/// </summary>
	bool VerifySaveExtension(DocumentBase document, string extension);
}
