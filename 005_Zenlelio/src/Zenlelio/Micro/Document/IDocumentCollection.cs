/*
 * Contract for a non-generic list of DocumentBase items with a current item, whose change raises
 * WeakCurrentChanged, plus ways to create, copy, open and find documents by file name and to
 * search data and template files into DocumentInfoCollection results.
 */
using System;
using System.Collections;

namespace Zenlelio.Micro.Document;

public interface IDocumentCollection : IList, ICollection, IEnumerable
{
	event EventHandler WeakCurrentChanged;

	DocumentBase CurrentItem { get; set; }

	string DocumentType { get; }

	string SubFolder { get; }

	/// <inheritdoc cref="IList.Add"/>
	void Add(DocumentBase newItem);

	DocumentBase CreateNewItem();

	DocumentBase CreateNewItemCopy(DocumentBase document);

	DocumentInfoCollection FindDataFiles(FindFileModes modes);

	/// <summary>
	/// This overload fills a collection the caller passes in instead of returning a new one.
	/// </summary>
	void FindDataFiles(FindFileModes modes, DocumentInfoCollection collectionToUpdate);

	DocumentInfoCollection FindTemplateFiles(FindFileModes modes);

	DocumentInfoCollection FindTemplateFiles(FindFileModes modes, SpecialFolder[] specialFolders);

	void FindTemplateFiles(FindFileModes modes, DocumentInfoCollection collectionToUpdate);

	void FindTemplateFiles(FindFileModes modes, DocumentInfoCollection collectionToUpdate, SpecialFolder[] specialFolders);

	string[] GetLoadFileExtensions();

	string[] GetSaveFileExtensions();

	DocumentBase Open(string fileName);

	/// <summary>
	/// fullRefreshOfDocuments defaults to false when the caller omits it.
	/// </summary>
	void RefreshFromFileInfos(DocumentInfoCollection infos, bool fullRefreshOfDocuments = false);

	DocumentBase TryFindItemByFileName(string fileName);
}
