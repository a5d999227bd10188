/*
 * Copies metadata in both directions between a document and its asset metadata. UpdateFromDocument
 * fills file and general document keys and lets each synchronizer plug-in that supports the
 * document's type add its own. It then sets the author from the logged-in user and stamps times.
 * UpdateDocumentFromMetadata copies back only the keys present, then runs the same plug-ins the
 * other way. Plug-ins are fetched anew on each call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Security;

namespace Zenlelio.Micro.Document;

/// <summary>
/// Update asset metadata from a document.
/// If a plugin exists that supports the document type and derives from IDocumentMetadataSynchronizerPlugIn, it will perform the docunment to metadata update.
/// </summary>
public static class DocumentAssetMetadataExtensions
{
    public static void UpdateFromDocument(this AssetMetadata metadata, DocumentBase document)
    {
        UpdateFileMetadata(metadata, document.FileInfo);
        UpdateGeneralDocumentMetadata(metadata, document.GetDocumentMetadata());
        // Plug-ins run after the general keys, so they can overwrite any of them.
        IEnumerable<IDocumentMetadataSynchronizerPlugIn> metadataSynchronizerPlugIns = GetMetadataSynchronizerPlugIns();

        foreach (IDocumentMetadataSynchronizerPlugIn plugin in metadataSynchronizerPlugIns)
        {
            if (plugin.SupportsDocumentType(document.GetType()))
            {
                plugin.UpdateMetadataFromDocument(metadata, document);
            }
        }

        ISimpleUser? simpleUser = null;
        var simpleUserManagementService = ApplicationServiceProvider.Instance?.TryGetService<ISimpleUserManagementService>();
        if (simpleUserManagementService != null)
        {
            simpleUser = simpleUserManagementService.GetLoggedInUser();
        }

        // This step runs after the plug-ins and replaces their author values. With no user service
        // or no logged-in user, the author keys set from the document just above are removed
        // again.
        if (simpleUser != null)
        {
            metadata.SetValue("Document.Author", simpleUser.Id.ToString());
            metadata.SetValue("Document.AuthorDisplayName", simpleUser.Name);
        }
        else
        {
            metadata.Remove("File.Author");
            metadata.Remove("Document.Author");
            metadata.Remove("Document.AuthorDisplayName");
        }
        // Creation time is set once and kept on later updates, while the last write time is
        // refreshed on every call; both use local time.
        if (!metadata.ContainsKey("Document.CreationTime"))
        {
            metadata.SetValue("Document.CreationTime", DateTime.Now);
        }
        metadata.SetValue("Document.LastWriteTime", DateTime.Now);
    }

    public static void UpdateDocumentFromMetadata(this AssetMetadata metadata, DocumentBase document)
    {
        InformationDocumentMetadata informationDocumentMetadata = document.GetDocumentMetadata();
        // Only keys present in the metadata are copied, so a missing key leaves the document's
        // value unchanged. Rating is written by UpdateFromDocument but not read back here.
        if (metadata.ContainsKey("Document.Author"))
        {
            informationDocumentMetadata.Author = metadata.GetValue("Document.Author", string.Empty);
        }
        if (metadata.ContainsKey("Document.Title"))
        {
            informationDocumentMetadata.Title = metadata.GetValue("Document.Title", string.Empty);
        }
        if (metadata.ContainsKey("Document.Keywords"))
        {
            informationDocumentMetadata.Keywords = metadata.GetValue("Document.Keywords", string.Empty);
        }
        if (metadata.ContainsKey("Document.Name"))
        {
            informationDocumentMetadata.Name = metadata.GetValue("Document.Name", string.Empty);
        }
        if (metadata.ContainsKey("Document.UserName"))
        {
            informationDocumentMetadata.UserName = metadata.GetValue("Document.UserName", string.Empty);
        }
        if (metadata.ContainsKey("Document.Comment"))
        {
            informationDocumentMetadata.Comment = metadata.GetValue("Document.Comment", string.Empty);
        }
        if (metadata.ContainsKey("Document.Description"))
        {
            informationDocumentMetadata.Description = metadata.GetValue("Document.Description", string.Empty);
        }
        IEnumerable<IDocumentMetadataSynchronizerPlugIn> metadataSynchronizerPlugIns = GetMetadataSynchronizerPlugIns();
        foreach (IDocumentMetadataSynchronizerPlugIn metadataSynchronizerPlugin in metadataSynchronizerPlugIns)
        {
            if (metadataSynchronizerPlugin.SupportsDocumentType(document.GetType()))
            {
                metadataSynchronizerPlugin.UpdateDocumentFromMetadata(document, metadata);
            }
        }
    }

    private static IEnumerable<IDocumentMetadataSynchronizerPlugIn> GetMetadataSynchronizerPlugIns()
    {
        IPlugInProvider service = ApplicationServiceProvider.Instance.GetService<IPlugInProvider>();
        // InitializePlugIns fills this list, and an empty result simply means no plug-in runs.
        var result = new List<IDocumentMetadataSynchronizerPlugIn>();
        service.InitializePlugIns(typeof(IDocumentMetadataSynchronizerPlugIn), result);
        return result;
    }

    private static void UpdateFileMetadata(this AssetMetadata metadata, FileInfo? fileInfo)
    {
        // Documents without file information contribute no File.* keys.
        if (fileInfo == null)
        {
            return;
        }

        metadata["File.CreationTime"] = fileInfo.CreationTime;
        metadata["File.LastWriteTime"] = fileInfo.LastWriteTime;
        metadata["File.Size"] = fileInfo.Length;
        metadata["File.Name"] = fileInfo.Name;
    }

    private static void UpdateGeneralDocumentMetadata(this AssetMetadata metadata,
        InformationDocumentMetadata? documentMetadata)
    {
        // A document without general metadata leaves these keys untouched.
        if (documentMetadata == null)
        {
            return;
        }

        metadata["Document.Title"] = documentMetadata.Title;
        metadata["Document.Description"] = documentMetadata.Description;
        metadata["Document.Rating"] = documentMetadata.Rating;
        metadata["Document.Keywords"] = documentMetadata.Keywords;
        metadata["Document.Author"] = documentMetadata.Author;
        metadata["Document.Comment"] = documentMetadata.Comment;
        // The document author is written under both a Document and a File key.
        metadata["File.Author"] = documentMetadata.Author;
    }
}
