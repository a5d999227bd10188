using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Zenlelio.Micro.Reflection;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Extensions.Logging;
using System.Windows;
using System.Windows.Media.Imaging;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.SharedPatterns.Collections;
using static Zenlelio.Micro.Utilities.ByKeyEqualityComparer;

namespace Zenlelio.Micro.Document
{
    /// <summary>
    /// Represents a resource offered by an AssetProvider.
    /// </summary>
    /// <remarks>
    /// Instances of Asset are short-lived representations of resources offered by AssetProviders.
    /// The AssetProviders themselves should live longer than any Assets obtained from them, however.
    /// </remarks>
    [DebuggerDisplay("{Name}  {Uri}")]
	public sealed class Asset
	{
		private static readonly ILogger Logger = new Logger(typeof(Asset));
		private AssetMetadata? metadata;
		private BitmapSource? preview;
		private BitmapSource? thumbnail;
		private bool triedAndFailedToLoadThumbnail;

		/// <summary>
		/// Normalizes the uri reference.
		/// </summary>
		/// <param name="provider">The provider.</param>
		/// <param name="uri">A URI reference.</param>
		public Asset([DisallowNull] AssetProvider provider, string uri)
		{
			CheckArgument.ThrowIfNull(provider, nameof(provider));
			Provider = provider;
			Uri = UriHelper.MakeNormalizedUriPath(uri);
		}

		/// <summary>
		/// Normalizes the uri reference.
		/// </summary>
		/// <param name="provider">The provider.</param>
		/// <param name="uri">A URI reference.</param>
		/// <param name="metadata">Asset metadata.</param>
		public Asset(AssetProvider provider, string uri, AssetMetadata metadata)
			: this(provider, uri)
		{
			this.metadata = metadata;
		}

		/// <summary>
		/// Gets the attachments.
		/// </summary>
		/// <value>The attachments.</value>
		public IEnumerable<String> AttachmentsStrings
		{
			get
			{
				// The attachment list is filled in lazily on first access and stored in the
				// metadata, so later calls return the stored list without scanning the folder
				// again.
				if (!Metadata.ContainsKey(AssetMetadata.AttachmentsId))
				{
					if (UriExtension == ".czjob") {
						CreateAttachmentsFromFolderContent();
					}
					else {
						// Siblings whose names start with this asset's name count as attachments,
						// for example "a.czi.thumb.png" for "a.czi". The asset itself and its
						// ".metadata" and ".downloaded" companions are left out.
						var attachments = (from a in Provider.EnumerateAssets(null, UriFolder)
										   where
											a.UriName.StartsWith(UriName)
											&& (a.UriName != UriName)
											&& (a.UriName != UriName + AssetMetadata.FileExtension)
											&& (a.UriName != UriName + ".downloaded")
										   select a).ToList();
						// Attachments are stored relative to this asset's folder, the same form
						// that MakeRelativeUriString turns back into a URI.
						Metadata.AddAttachments(attachments.Select(
							a => UriHelper.GetRelativeUri(a.Uri, UriFolder)).ToArray());
					}
				}

				return Metadata.GetAttachmentsList();
			}
		}

		/// <summary>
		/// Gets the contents of the remote file.  Huge files will crash this method.
		/// </summary>
		/// <value>The content in the file.</value>
		public string? ContentDebugString
		{
			get
			{
				using (var stream = GetContent())
				{
					if (stream == null)
						return "n/a";

					using (var reader = new StreamReader(stream))
					{
						// Only the first 100 characters are read; trailing NUL padding from a
						// shorter stream is trimmed away.
						char[] textArray = new char[100];
						reader.ReadBlock(textArray, 0, textArray.Length);
						return new string(textArray).TrimEnd('\0');
					}
				}
			}
		}

		/// <summary>
		/// Gets the file name.
		/// </summary>
		/// <value>The file name.</value>
		[MaybeNull]
		public string? FileName => Provider.GetLocalFileName(this);

		/// <summary>
		/// Gets a value indicating whether this instance has meta data.
		/// </summary>
		/// <value><c>true</c> if this instance has meta data; otherwise, <c>false</c>.</value>
		public bool HasMetadata => (metadata != null) && (metadata.Count > 0);

		/// <summary>
		/// Gets a value indicating whether this instance is read only.
		/// </summary>
		/// <value><c>true</c> if this instance is read only; otherwise, <c>false</c>.</value>
		public bool IsReadOnly => Provider.IsReadOnly;

		/// <summary>
		/// Gets the meta data of the Asset.
		/// </summary>
		/// <value>The meta data.</value>
		public AssetMetadata Metadata
		{
			get
			{
				// The empty metadata object is assigned before LoadMetadata runs, so the provider
				// fills this instance and a nested Metadata access cannot recurse.
				if (metadata == null)
				{
					metadata = new AssetMetadata();
					Provider.LoadMetadata(this);
				}
				return metadata;
			}
		}

		/// <summary>
		/// Gets the name of the resource without the extension.
		/// </summary>
		/// <value>The name of this instance.</value>
		public string Name
		{
			get
			{
				string res = Uri;
				// The extension is searched for from the end, ignoring case, and removed only when
				// it is not at position 0; the leaf name is then taken from what is left.
				var pos = res.LastIndexOf(UriExtension, StringComparison.CurrentCultureIgnoreCase);
				if (pos > 0)
					res = res.Substring(0, pos);

				return UriHelper.GetLeafName(res);
			}
		}

		/// <summary>
		/// Gets the provider.
		/// </summary>
		/// <value>The provider.</value>
		public AssetProvider Provider { get; private set; }

		/// <summary>
		/// Gets the URI.
		/// </summary>
		/// <value>The URI.</value>
		public string Uri { get; private set; }

		/// <summary>
		/// Gets the URI extension.
		/// </summary>
		/// <value>The URI extension.</value>
		public string UriExtension
		{
			get
			{
				// handle the case of asset addressing primitives that are "folders"
				var extensionDot = Uri.LastIndexOf('.');
				// A dot at position 0, or no dot at all, yields an empty extension. The result is
				// lower-cased, so comparisons against ".czjob" do not depend on case.
				if (extensionDot > 0)
				{
					return Uri.Substring(extensionDot).ToLowerInvariant();
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// Gets the folder name. Everything before the last "/" of the Uri.
		/// </summary>
		/// <value>The name of the folder.</value>
		public string UriFolder => UriHelper.GetParentFolderUri(Uri);

		/// <summary>
		/// Gets the name of the URI. The leaf portion of the Uri.
		/// </summary>
		/// <value>The name of the URI.</value>
		public string UriName => UriHelper.GetLeafName(Uri);

		/// <summary>
		/// Gets the name of the URI root folder.
		/// </summary>
		/// <value>The name of the URI root folder.</value>
		public string UriRootFolder
		{
			get
			{
				int index = Uri.IndexOf('/');
				// Includes the trailing slash, for example "root/a/b.czi" gives "root/". A URI
				// with no slash, or one that starts with a slash, gives an empty string.
				return index > 0 ? Uri.Substring(0, index + 1) : string.Empty;
			}
		}

		/// <summary>
		/// Reload the meta data of the Asset.
		/// </summary>
		public void ReloadMetadata()
		{
			// Existing entries are discarded rather than merged, so unsaved metadata changes are
			// lost.
			metadata = new AssetMetadata();
			Provider.LoadMetadata(this);
		}

		/// <summary>
		/// Copies to the target provider. The attachments are copied as well.
		/// </summary>
		/// <param name="target">The target.</param>
		public Asset CopyTo(AssetProvider target)
		{
			var res = CopyToWithoutAttachments(target);
			// Attachments keep their original folder-relative paths under this asset's own folder
			// in the target.
			CopyAttachments(target, UriFolder);
			return res;
		}

		/// <summary>
		/// Copies the content, metadata, and attachments of the current instance.
		/// </summary>
		/// <param name="target">The target.</param>
		/// <param name="newFolderUri">The new folder URI.</param>
		public Asset CopyTo(AssetProvider target, string newFolderUri)
		{
			var res = CopyToWithoutAttachments(target, newFolderUri);
			CopyAttachments(target, newFolderUri);
			return res;
		}

		/// <summary>
		/// Copies the specified target.
		/// </summary>
		/// <param name="target">The target.</param>
		/// <param name="newFolderUri">The new folder URI.</param>
		/// <param name="predicate">The predicate to match attachements.</param>
		public Asset CopyTo(AssetProvider target, string newFolderUri, Func<Asset, bool>? predicate)
		{
			var returnValue = CopyToWithoutAttachments(target, newFolderUri);

			foreach (var attachment in EnumerateAttachments())
			{
				// A null predicate copies every attachment.
				if (predicate?.Invoke(attachment) ?? true)
					attachment.CopyTo(target, newFolderUri, UriHelper.GetRelativeUri(attachment.Uri, UriFolder));
			}

			return returnValue;
		}

		/// <summary>
		/// Copies the current instance and its attachements.
		/// </summary>
		/// <param name="target">The target.</param>
		/// <param name="newFolderUri">The new folder URI.</param>
		/// <param name="newFileName">The new file name.</param>
		public Asset CopyTo(AssetProvider target, string newFolderUri, string newFileName)
		{
			var returnValue = CopyToWithoutAttachments(target, newFolderUri, newFileName);
			// Attachments named after this asset get the new file name as prefix, so the copy's
			// thumbnail and preview names follow the rename.
			CopyAttachments(target, returnValue, returnValue.UriFolder, returnValue.UriName);

			return returnValue;
		}

		/// <summary>
		/// Copies the current instance without its attachements.
		/// </summary>
		/// <param name="target">The target.</param>
		public Asset CopyToWithoutAttachments(AssetProvider target)
		{
            var returnValue = new Asset(target, this.Uri);
			// Metadata is merged before the content is copied because SaveContent writes File.Size
			// into the target metadata; SaveMetadata then persists both.
			returnValue.Metadata.Merge(this.Metadata, true);
			InternalCopyContent(returnValue);
			returnValue.SaveMetadata();
			return returnValue;
		}

		/// <summary>
		/// Copies the current instance without its attachements.
		/// </summary>
		/// <param name="target">The target.</param>
		/// <param name="newFolderUri">The new folder URI.</param>
		public Asset CopyToWithoutAttachments(AssetProvider target, string newFolderUri)
		{
			return CopyToWithoutAttachments(target, newFolderUri, this.UriName);
		}

		/// <summary>
		/// Copies the current instance without its attachements.
		/// </summary>
		/// <param name="target">The target.</param>
		/// <param name="newFolderUri">The new folder URI.</param>
		/// <param name="newFileName">The new file name.</param>
		public Asset CopyToWithoutAttachments(AssetProvider target, string newFolderUri, string newFileName, CancellationToken cancellationToken = default)
		{
			var returnValue = new Asset(target, UriHelper.CombineUris(newFolderUri, newFileName));
			returnValue.Metadata.Merge(this.Metadata, true);
			InternalCopyContent(returnValue, cancellationToken);
			// After cancellation the content may be partially written, but the metadata is not
			// saved.
			if (!cancellationToken.IsCancellationRequested)
				returnValue.SaveMetadata();
			return returnValue;
		}

		/// <summary>
		/// Moves the current instance without its attachements.
		/// </summary>
		/// <param name="target">The target.</param>
		/// <param name="newFolderUri">The new folder URI.</param>
		/// <param name="newFileName">The new file name.</param>
		public Asset MoveToWithoutAttachments(AssetProvider target, string newFolderUri, string newFileName, CancellationToken cancellationToken = default)
		{
            var returnValue = new Asset(target, UriHelper.CombineUris(newFolderUri, newFileName));
			returnValue.Metadata.Merge(this.Metadata, true);

			// The move is performed by the target provider, which receives both the source and the
			// new asset.
			returnValue.Provider.MoveAsset(this, returnValue, cancellationToken);
			if (!cancellationToken.IsCancellationRequested)
				returnValue.SaveMetadata();

			return returnValue;
		}

		/// <summary>
		/// Create attachments from folder content.
		/// </summary>
		public void CreateAttachmentsFromFolderContent()
		{
			Provider.CreateAttachmentsFromFolderContent(this);
		}

		/// <summary>
		/// Copies the content to a temporary file.
		/// </summary>
		/// <returns>temporary file name, if successful; empty string, if not</returns>
		public string CreateTemporaryFile()
		{
			var temp = Path.GetTempPath();
			// TickCount is added to the name so that repeated calls for the same asset are
			// unlikely to collide in the temp folder.
			var name = Path.Combine(temp, $"{UriName}_{Environment.TickCount}{UriExtension}");
			if (!CopyTo(name))
				return string.Empty;
			return name;
		}

		/// <summary>
		/// Copies the current instance to the specified file name.
		/// </summary>
		/// <param name="targetPath">The target path.</param>
		/// <returns>True if the content exists and was copied.</returns>
		public bool CopyTo(string targetPath)
		{
			using (var stream = GetContent())
			{
				if (stream == null)
					return false;

				var tp = Path.GetDirectoryName(targetPath);
				if (!string.IsNullOrEmpty(tp))
				{
					// The target directory is created on demand; an existing file at targetPath is
					// overwritten by File.Create.
					Directory.CreateDirectory(tp);
				}

				using (var filestream = File.Create(targetPath))
				{
					stream.CopyTo(filestream);
				}
			}

            return true;
		}

		/// <summary>
		/// Deletes the current instance and any attachments.
		/// </summary>
		public void Delete()
		{
			// The walk includes this asset and nested attachments; entries with an empty URI are
			// skipped. The asset itself is deleted again after the loop.
			foreach (var attachment in SelfAndAttachments().Where(a => !string.IsNullOrEmpty(a.Uri)))
			{
				Provider.DeleteAsset(attachment);
			}

			Provider.DeleteAsset(this);
		}

		/// <summary>
		/// Downloads content from the Asset to target.
		///
		/// This method contains implicit assumptions on how it is used that actually limit a resulting copy operation
		/// (similar to a File.Copy + recursion over attachments instead of possible future upload of AssetProviders).
		/// </summary>
		/// <param name="targetDirectory">The target directory.</param>
		/// <returns>Download destination path with a name correctly restored from Uri.</returns>
		/// <remarks>
		/// - ignores AssetProvider root folder if Uri is absolute;
		///
		/// - expects all Assets to be in the same folder;
		///
		/// - implicit recursion over Metadata.Attachments;
		///
		/// </remarks>
		public string FastDownloadToDirectory(string targetDirectory) => InternalDownloadToDirectory(targetDirectory, this.UriFolder, true);

		/// <summary>
		/// Downloads asset content and the asset folder content to the current document target location.
		/// The asset Uri is used as the relative path in which the asset and its folder content is placed.
		/// </summary>
		/// <param name="ownerDocument">The document and target location for the download.</param>
		/// <returns>A full path of the downloaded content.</returns>
        /// <remarks>
		/// - ignores AssetProvider root folder if Uri is absolute;
		///
		/// - expects all Assets to be in the same folder;
		///
		/// - implicit recursion over Metadata.Attachments;
		///
		/// </remarks>
		public string? DownloadToDocumentLocation(DocumentBase ownerDocument)
		{
			if (ownerDocument?.FileInfo != null)
				return InternalDownloadToDirectory(ownerDocument.FileInfo.DirectoryName!, null, false);

			return null;
		}

		/// <summary>
		/// Downloads content from the Asset to target.
		/// </summary>
		/// <param name="targetPath">The target path.</param>
		public void DownloadToFile(string targetPath)
		{
			DownloadToFile(targetPath, true);
		}

		/// <summary>
		/// Downloads content from the Asset to target.
		/// </summary>
		/// <param name="targetPath">The target path.</param>
		/// <param name="saveMetadata">A value indicating whether the metadata is to be saved.</param>
		public void DownloadToFile(string targetPath, bool saveMetadata)
		{
			try
			{
				targetPath = Path.GetFullPath(targetPath);
			}
			catch (PathTooLongException ex)
			{
				// Including targetPath in the message
				var msg = $"{ex.Message} ({targetPath})";
				// The exception is rethrown with the offending path in its message so the log
				// shows which path was too long.
				var newEx = new PathTooLongException(msg, ex);
				throw newEx;
			}


			var provider = Provider;
			using (var stream = provider.GetContent(this))
			{
				if (stream == null)
				{
					Logger.WarnFormat("{0}: Asset content not found: {1}", nameof(DownloadToFile), this);
					return;
				}

				var path = Path.GetDirectoryName(targetPath);
				if (path != null)
				{
					Directory.CreateDirectory(path);
				}

				// When the provider already serves the very file at targetPath, copying would
				// truncate the source, so the method returns without writing.
				if (stream is FileStream fileStream && fileStream.Name == targetPath)
				{
					return;
				}

				using (FileStream filestream = File.Create(targetPath))
				{
					stream.CopyTo(filestream);
				}

				if (saveMetadata)
				{
                    // Metadata is written beside the downloaded file by the default provider,
                    // independent of this asset's provider.
                    var provider2 = new DefaultMetadataProvider();
					provider2.SaveMetadata(Metadata, targetPath);
				}
			}
		}

		/// <summary>
		/// Enumerates the attachments.
		/// </summary>
		/// <value>
		/// The attachments.
		/// </value>
		/// <exception cref="System.ArgumentNullException">attachments</exception>
		public IEnumerable<Asset> EnumerateAttachments() => AttachmentsStrings.Select(GetAttachment);

		/// <summary>
		/// Gets the attachment.
		/// </summary>
		/// <value>The attachment.</value>
		/// <exception cref="System.ArgumentNullException">attachment</exception>
		[return: NotNull]
		public Asset GetAttachment([DisallowNull] string attachmentString)
		{
			if (attachmentString == null)
			{
				throw new ArgumentNullException(nameof(attachmentString));
			}

			// Attachment strings are relative to this asset's folder; surrounding whitespace is
			// trimmed.
			return new Asset(Provider, MakeRelativeUriString(attachmentString.Trim()));
		}

		/// <summary>
		/// Gets the self and attachments.
		/// </summary>
		/// <value>The self and attachments.</value>
		public IEnumerable<Asset> SelfAndAttachments()
		{
			// Breadth-first walk over the attachment graph. The URI-only, case-insensitive set
			// ends the walk on cycles and duplicates. Its enumeration order is not guaranteed to
			// match the visit order.
			var wip = new Queue<Asset>();
			wip.Enqueue(this);
			var added = new HashSet<Asset>(AssetEqualityComparer.UriOnly);

			do
			{
				var cur = wip.Dequeue();

				if (added.Add(cur))
				{
					foreach (var attachment in cur.EnumerateAttachments())
					{
						wip.Enqueue(attachment);
					}
				}
			}
			while (wip.Count > 0);

			return added;
		}

		/// <summary>
		/// Returns a value indicating whether this instance has content.
		/// </summary>
		public bool ContentExists()
		{
			using (var stream = GetContent())
			{
				return stream != null;
			}
		}

		/// <summary>
		/// Returns the contents of the remote asset.
		/// </summary>
		public Stream? GetContent()
		{
			return Provider.GetContent(this);
		}

		/// <summary>
		/// Returns the bitmap in the remote asset.
		/// </summary>
		public BitmapSource? GetContentBitmap()
		{
			using (var stream = GetContent())
				return GetBitmap(stream);
		}

		/// <summary>
		/// Returns the contents of the remote asset as a string.
		/// </summary>
		public string GetContentString()
		{
			using (var stream = GetContent())
			{
				// A missing content stream makes the StreamReader constructor throw
				// ArgumentNullException instead of returning an empty string.
				using (var reader = new StreamReader(stream))
				{
					return reader.ReadToEnd();
				}
			}
		}

		/// <summary>
		/// Loads the bitmap pointed on by the specified metadata.
		/// </summary>
		/// <param name="id">The main metadata id to look for.</param>
		/// <param name="fallbackId">The fallback metadata id to use if value is missing in main.</param>
		public BitmapSource? LoadBitmap(string id, string fallbackId)
		{
			// fallbackId is used as the default value, not as a second key: when id is absent, the
			// fallback string itself is taken as the bitmap file name.
			string pngName = Metadata.GetValue(id, fallbackId);
			string pngRelativeUri = MakeRelativeUriString(pngName);
			var pngAsset = new Asset(Provider, pngRelativeUri);
			return pngAsset.GetContentBitmap();
		}

		/// <summary>
		/// Loads the png previously stored by the asset provider from the location pointed on by the metadata.
		/// </summary>
		public BitmapSource? LoadPreview()
		{
			if (preview != null)
				return preview;

			string name = "preview.png";
			// Job assets use a fixed "preview.png" in their folder; every other asset uses
			// "<name>.preview.png".
			if (UriExtension != ".czjob")
			{
				name = UriName + ".preview.png";
			}

			preview = LoadBitmap("Preview", name);
			return preview;
		}

		/// <summary>
		/// Clears the negative caching.
		/// </summary>
		public BitmapSource? ReloadThumbnail()
		{
			// Clears the negative cache first so that a thumbnail created since the last failed
			// attempt can be found.
			triedAndFailedToLoadThumbnail = false;
			return LoadThumbnailFromFileSystem();
		}

		/// <summary>
		/// Loads the png previously stored by the asset provider from the location pointed on by the metadata.
		/// </summary>
		public BitmapSource? LoadThumbnail()
		{
			if (thumbnail != null)
				return thumbnail;

			return LoadThumbnailFromFileSystem();
		}

		/// <summary>
		/// Deletes the thumbnail.
		/// </summary>
		public void DeleteThumbnail()
		{
			if (this.Metadata.TryGetValue(AssetMetadata.ThumbnailId, out var value))
			{
				var thumbnailName = (string)value;
				var thumbnail = GetAttachment(thumbnailName);
				// The key and the attachment entry are removed before the file is deleted, so the
				// metadata no longer points at a thumbnail that is gone.
				this.Metadata.Remove(AssetMetadata.ThumbnailId);
				this.Metadata.RemoveAttachment(thumbnailName);
				thumbnail.Delete();
			}
			thumbnail = null;
			triedAndFailedToLoadThumbnail = false;
		}

		/// <summary>
		/// Deletes the preview.
		/// </summary>
		public void DeletePreview()
		{
			if (this.Metadata.TryGetValue(AssetMetadata.PreviewId, out var value))
			{
				var previewName = (string)value;
				var preview = GetAttachment(previewName);
				this.Metadata.Remove(AssetMetadata.PreviewId);
				this.Metadata.RemoveAttachment(previewName);
				preview.Delete();
			}
			preview = null;
		}

		/// <summary>
		/// Saves the thumbnail.
		/// </summary>
		/// <param name="stream">The stream.</param>
		public void SetThumbnail([MaybeNull] Stream stream)
		{
			// The old thumbnail is removed first, so its file and metadata entries are not left
			// behind when the new name differs.
			DeleteThumbnail();

			var thumbnailExtension = ".thumb.png";

			var thumbnailName = this.UriName + thumbnailExtension;
			var thumbnailRelativeUri = this.Uri + thumbnailExtension;

			var thumbnailAsset = new Asset(this.Provider, thumbnailRelativeUri);
			thumbnailAsset.SaveContent(stream);

			// The thumbnail is stored next to the asset as "<uri>.thumb.png", and metadata refers
			// to it by leaf name only.
			this.Metadata[AssetMetadata.ThumbnailId] = thumbnailName;
			this.Metadata.AddAttachments(thumbnailName);
		}

		/// <summary>
		/// Renames the specified new URI.
		/// </summary>
		/// <param name="newUri">The new URI.</param>
		public void Rename(string newUri)
		{
			// Only the in-memory URI changes; nothing is moved or renamed in the provider.
			Uri = newUri;
		}

		/// <summary>
		/// Saves the content of the Asset.
		/// </summary>
		/// <param name="stream">The stream.</param>
		public void SaveContent(Stream? stream, CancellationToken cancellationToken = default)
		{
			try
			{
				// File.Size is recorded only when the stream can report a length; otherwise a
				// warning is logged and the value stays as it was.
				if (stream != null)
					this.Metadata["File.Size"] = stream.Length;		// update metadata to contain the correct File.Size attribute
			}
			catch (NotSupportedException)
			{
				Logger.Warn($"{nameof(SaveContent)}(): Asset stream doesn't support Length, File.Size metadata value is not updated. Stream type: {stream!.GetType()}");
			}
			Provider.SaveAsset(this, stream, cancellationToken);
		}

		/// <summary>
		/// Saves the metadata.
		/// </summary>
		public void SaveMetadata()
		{
			// Metadata is only written when at least one entry exists.
			if (HasMetadata)
			{
				Provider.SaveMetadata(this);
			}
		}

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents this instance.
		/// </summary>
		/// <returns>A <see cref="System.String"/> that represents this instance.</returns>
		public override string ToString()
		{
			return FormattableString.Invariant($"{GetType().Name} {{ {Provider}:{Uri} }}");
		}

		/// <summary>
		/// Loads a bitmap from stream.
		/// </summary>
		/// <param name="stream">The metadata stream.</param>
		private static BitmapSource? GetBitmap(Stream? stream)
		{
			BitmapSource? res = null;
			if (stream != null)
			{
				// we need to dump the slow stream
				using (Stream tempStream = new MemoryStream())
				{
					stream.CopyTo(tempStream);
					tempStream.Position = 0;

					var decoder = BitmapDecoder.Create(tempStream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);

					res = decoder.Frames.FirstOrDefault();
					// Freezing makes the bitmap usable from threads other than the one that loaded
					// it.
					if (res != null)
						res.Freeze();
				}
			}
			return res;
		}

		static string GetLocalPath(string targetPath, string uri)
		{
			// The trailing separator makes targetPath act as a directory, so the relative URI is
			// resolved inside it instead of replacing its last segment.
			var baseUri = new Uri($@"{targetPath}{Path.DirectorySeparatorChar}");
			var relativeUri = new Uri(uri, UriKind.Relative);

			var absoluteUri = new Uri(baseUri, relativeUri);
			return absoluteUri.LocalPath;
		}

		/// <summary>
		/// Loads the thumbnail from the file system (using metadata parameters).
		/// </summary>
		private BitmapSource? LoadThumbnailFromFileSystem()
		{
            var name = "thumb.png";
			if (UriExtension != ".czjob")
			{
				name = UriName + ".thumb.png";
			}

			if (!triedAndFailedToLoadThumbnail)
				thumbnail = LoadBitmap("Thumbnail", name);
			if (thumbnail == null)
				triedAndFailedToLoadThumbnail = true;  // cache negative results
			return thumbnail;
		}

		private string? InternalDownloadToDirectory(string targetDirectory, string? parentUri, bool fastAttachmentEnumeration)
		{
			targetDirectory = Path.GetFullPath(targetDirectory);
			var relativeUri = this.Uri;

			if (!string.IsNullOrEmpty(parentUri))
			{
				// Every occurrence of parentUri is removed, not just a leading one, so the path
				// below the parent folder is what remains.
				relativeUri = relativeUri.Replace(parentUri, string.Empty);
			}

			var downloadPath = GetLocalPath(targetDirectory, relativeUri);
			var path = Path.GetFullPath(Path.Combine(targetDirectory, downloadPath));

			var directoryRoot = targetDirectory.EndsWith(Path.DirectorySeparatorChar.ToString()) || targetDirectory.EndsWith(Path.AltDirectorySeparatorChar.ToString())
				? targetDirectory
				: targetDirectory + Path.DirectorySeparatorChar;
			// Rejects URIs containing ".." or absolute parts that would resolve outside
			// targetDirectory. The comparison ignores case, as Windows paths do.
			if (!path.StartsWith(directoryRoot, StringComparison.OrdinalIgnoreCase))
			{
				throw new InvalidOperationException($"Asset '{this.Uri}' resolves to a path outside of the target directory '{targetDirectory}'.");
			}

			DownloadToFile(path);

			if (fastAttachmentEnumeration)
			{
				// Fast mode trusts the stored attachment list and does not scan the folder.
				List<string> attachments = this.Metadata.GetAttachmentsList();

				if (!attachments.IsNullOrEmpty())
				{
					foreach (var item in attachments)
				{
					var attachmentAsset = new Asset(this.Provider, this.MakeRelativeUriString(item.Trim()));
					attachmentAsset.InternalDownloadToDirectory(targetDirectory, parentUri, fastAttachmentEnumeration);
					}
				}
			}
			else
			{
				// we`re using full enumeration, it may change metadata during enumeration
				foreach (var attachment in this.EnumerateAttachments())
				{
					attachment.InternalDownloadToDirectory(targetDirectory, parentUri, fastAttachmentEnumeration);
				}

				// Metadata is already in Xml format in the download. If there are any
				// changes to the metadata, they can be saved again with SaveMetadata()
			}

			return path;
		}

		private string MakeRelativeUriString(string name)
		{
			// Plain concatenation; it relies on UriFolder ending with a separator whenever it is
			// not empty.
			return UriFolder + name;
		}

		private void CopyAttachments(AssetProvider target, string targetFolderUri)
		{
			foreach (var attachment in EnumerateAttachments())
			{
				attachment.CopyTo(target, targetFolderUri, UriHelper.GetRelativeUri(attachment.Uri, UriFolder));
			}
		}

		private void CopyAttachments(AssetProvider target, Asset targetBaseAsset, string targetFolderUri, string newFileName)
		{
			foreach (var attachment in EnumerateAttachments())
			{
				// Skips entries that are the asset itself, and any attachment sharing the main
				// file's extension.
				if (attachment.UriName == this.UriName || attachment.UriExtension == this.UriExtension)
					continue;

				if (!attachment.UriName.StartsWith(this.UriName) || (this.UriName == newFileName))
				{
					attachment.CopyTo(target, targetFolderUri, UriHelper.GetRelativeUri(attachment.Uri, UriFolder));
				}
				else
				{
					// The suffix after the old name is kept, for example "old.czi.thumb.png" with
					// new name "new.czi" becomes "new.czi.thumb.png".
					string postFix = attachment.UriName.Remove(0, this.UriName.Length);

					var nameChange = newFileName + postFix;

					// remove old attachment so metadata strings won't point to non-existing attachments
					targetBaseAsset.Metadata.RemoveAttachment(attachment.Uri.Substring(this.UriFolder.Length));

					targetBaseAsset.Metadata.AddAttachments(nameChange);

					// For a non-png base asset the thumbnail and preview keys are repointed to the
					// renamed files.
					if (!targetBaseAsset.Uri.EndsWith(".png"))
					{
						targetBaseAsset.Metadata.SetValue(AssetMetadata.ThumbnailId, newFileName + ".thumb.png");
						targetBaseAsset.Metadata.SetValue(AssetMetadata.PreviewId, newFileName + ".preview.png");
					}

					attachment.CopyTo(target, targetFolderUri, UriHelper.GetRelativeUri(nameChange, this.UriFolder));
				}
			}
		}


		/// <summary>
		/// Copies the content, but not the child assets of this instance to a target provider.
		/// </summary>
		/// <param name="targetAsset">The target.</param>
		private void InternalCopyContent(Asset targetAsset, CancellationToken cancellationToken = default)
		{
			using (var stream = GetContent())
			{
				targetAsset.SaveContent(stream, cancellationToken);
			}
		}
	}
}
