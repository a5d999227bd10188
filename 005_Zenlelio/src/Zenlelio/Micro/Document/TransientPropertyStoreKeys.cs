namespace Zenlelio.Micro.Document;

/// <summary>
/// Keys for properties held only for the lifetime of an instance.
/// </summary>
public static class TransientPropertyStoreKeys
{
	/// <summary>
	/// Specifies the unique ID that the IDocument instance communciated with using the Portfolio Document Protocol.
	/// Use only with transient instances, like *.czexp! If added to any other instance, the server will be unable to
	/// manage these instances correctly, possibly leading to a file lock in the Portfolio on save and closure of the ZEN client.
	/// </summary>
	public const string ZenStorageDocumentId = "ZenStorageDocumentId";
}
