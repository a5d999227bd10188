/*
 * Plug-in contract that copies data between AssetMetadata and a DocumentBase both ways; each
 * update method takes its target first.
 */
using System;

namespace Zenlelio.Micro.Document;

public interface IDocumentMetadataSynchronizerPlugIn
{
	bool SupportsDocumentType(Type documentType);

	void UpdateMetadataFromDocument(AssetMetadata attachedMetadata, DocumentBase document);

	void UpdateDocumentFromMetadata(DocumentBase document, AssetMetadata attachedMetadata);
}
