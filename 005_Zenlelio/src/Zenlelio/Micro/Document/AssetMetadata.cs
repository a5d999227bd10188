using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using Zenlelio.Micro.SharedPatterns.Collections;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Document
{
    /// <summary>
    /// Provides a <see cref="Dictionary{String, Object}"/> based metadata container with extension methods for value retrieval.
    /// </summary>
    /// <remarks>
    /// Important information in the metadata include the attachment "|" deliminated attachment URI strings, the path to
    /// the preview, and the path for the thumbnail. To identify these easily, everything IMPORTANT in the metadata dictionary
    /// must use one of the constant keys in this class.
    ///
    /// <para>
    /// This should technically be based on object, with a secondary metadata class inheriting it with string keys/values only,
    /// used for multiplatform metadata exchange. The extra logic required to maintain this boundary has not yet been added however,
    /// and as such this object does not support instantiation of nested Dictionaries (with differing Key/Value types). As such,
    /// only allow primitive C#, .NET, and Zenlelio framework structures to be added to this dictionary, as nested dictionaries of those
    /// types cannot be round tripped through the multiplatform exchange process currently.
    /// </para>
    /// </remarks>
	public sealed class AssetMetadata : Dictionary<string, object>, IXPersistable
	{
        /// <summary>
        /// Keys that the asset code reads directly; changing them breaks existing metadata files.
        /// </summary>
        public const string AttachmentsId = "Attachments";
        public const string FileExtension = ".metadata";
        public const string PreviewId = "Preview";
        public const string ThumbnailId = "Thumbnail";
        public const string XmlElementName = "Metadata";

        /// <summary>
        /// The separator cannot occur inside a stored attachment name, since names are split on it.
        /// </summary>
        const char AttachmentsSeparator = '|';

        /// <summary>
        /// All dependent attachments. For example the thumbnail for an image file.
        /// Sample: some.xyz|thumbnail.bmp <br/>
        /// Additional: all standard attachments for images xyz|.thumb.png|.preview.png <br/>
        /// </summary>
        /// <value>The attachments.</value>
        public List<string> GetAttachmentsList()
        {
            return GetValues(AttachmentsId);
        }

        /// <summary>
        /// Adds the attachments.
        /// </summary>
        /// <param name="attachments">The attachments.</param>
        public void AddAttachments(params string[] attachments)
        {
            var list = GetAttachmentsList();

            if (list == null)
            {
                list = new List<string>();
            }

            foreach (var item in attachments)
            {
                // Duplicates are ignored with an ordinal, case-sensitive comparison.
                if (!list.Contains(item))
                {
                    list.Add(item);
                }
            }

            SetAttachments(list.ToArray());
        }

        /// <summary>
        /// Removes all attachments.
        /// </summary>
        public void RemoveAllAttachments()
        {
            SetValue(AttachmentsId, string.Empty);
        }

        /// <summary>
        /// Removes the attachment.
        /// </summary>
        /// <param name="attachment">The attachment.</param>
        public void RemoveAttachment(string attachment)
        {
            var list = GetAttachmentsList();
            // Missing entries are ignored, so removing one twice is harmless.
            if (list?.Contains(attachment) != true)
            {
                return;
            }

            list.Remove(attachment);
            SetAttachments(list.ToArray());
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>The value if the key is present; otherwise default.</returns>
        public object? GetValue(string key)
        {
            // A missing key returns null, which the typed overloads turn into their default value.
            TryGetValue(key, out var value);
            return value;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="defaultValue">Default value.</param>
        /// <returns>
        /// The value if the key is present; otherwise default.
        /// </returns>
        public int GetValue(string key, int defaultValue)
		{
            return GetValue(key).ObjectToInt32(defaultValue);
		}

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="defaultValue">Default value.</param>
        /// <returns>
        /// The value if the key is present; otherwise default.
        /// </returns>
        public string GetValue(string key, string defaultValue)
		{
            return GetValue(key).ObjectToInvariantString(defaultValue);
		}

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="defaultValue">Default value.</param>
        /// <returns>
        /// The value if the key is present; otherwise default.
        /// </returns>
        public long GetValue(string key, long defaultValue)
		{
            return GetValue(key).ObjectToInt64(defaultValue);
		}

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="defaultValue">Default value.</param>
        /// <returns>
        /// The value if the key is present; otherwise default.
        /// </returns>
        public double GetValue(string key, double defaultValue)
		{
            return GetValue(key).ObjectToDouble(defaultValue);
		}

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="defaultValue">Default value.</param>
        /// <returns>
        /// The value if the key is present; otherwise default.
        /// </returns>
        public bool GetValue(string key, bool defaultValue)
		{
            return GetValue(key).ObjectToBoolean(defaultValue);
		}

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="defaultValue">Default value.</param>
        /// <returns>
        /// The value if the key is present; otherwise default.
        /// </returns>
        public DateTime GetValue(string key, DateTime defaultValue)
		{
            return GetValue(key).ObjectToDateTime(defaultValue);
		}

        /// <summary>
        /// Gets the values.
        /// </summary>
        /// <value>The values.</value>
        public List<string> GetValues(string key)
        {
            var attachmentsJoined = GetValue(key, string.Empty);
            var list = new List<string>();
            if (string.IsNullOrEmpty(attachmentsJoined))
            {
                return list;
            }
            // Blank items are removed, and spaces, quotes and newlines are trimmed, for example
            // "a.png| \"b.png\"" gives ["a.png", "b.png"].
            list = attachmentsJoined.Split(AttachmentsSeparator).ToList();
            list.Remove(string.IsNullOrWhiteSpace);
            list = list.Select(att => att.Trim(' ', '"', '\n')).ToList();
            return list;
        }

        /// <summary>
        /// Loads from XML.
        /// </summary>
        /// <param name="st">The storage.</param>
        public void LoadFromXml(IXStorage st) {
            foreach (var element in st.GetElements()) {
                // in newer archives, tag and key may differ, so we should had supported new tagging notation, as early binary compatibility is not required any more
                string key;
                object? value;
                // "Property" elements carry key, value and type as attributes and the value is
                // converted back to its type. Any other element is read with its tag as the key
                // and its text as a string value.
                if (element.Name == "Property") {
                    key = element.GetAttributeValue("key", string.Empty);
                    value = element.GetAttributeValue("value", null);
                    var type = element.GetAttributeValue("type", string.Empty);
                    value = MetadataTypeConverter.ConvertIfNecessary(value, key, type);
                }
                else {
                    key = element.Name;
                    value = element.Value;
                }
                // Later elements with the same key overwrite earlier ones.
                this[key] = value;
            }
        }

        /// <summary>
		/// Merges another dictionary into current
		/// </summary>
        /// <param name="other">dictionary to Merge into "this"</param>
        ///
		/// <param name="allowOverwrite">if true, allows overwriting existing key entries in -current-</param>
        public void Merge(IDictionary<string, object> other, bool allowOverwrite)
        {
            foreach ( var pair in other ) {
                if ( allowOverwrite || !ContainsKey(pair.Key) ) {
                    this[pair.Key] = pair.Value;
                }
            }
        }

        /// <summary>
        /// Saves to XML.
        /// </summary>
        /// <param name="st">The storage.</param>
        public void SaveToXml(IXStorage st)
        {
            foreach (var item in this)
            {
                var metaElement = st.AddElement("Property");
                metaElement.SetAttributeValue("key", item.Key);
                metaElement.SetAttributeValue("value", item.Value);
                // The type is written only for values that are not strings, so that LoadFromXml
                // can convert them back; strings need no conversion.
                if (item.Value != null && !(item.Value is string)) {
                    metaElement.SetAttributeValue("type", item.Value.GetType().FullName!);
                }
            }
        }

        /// <summary>
        /// Sets the attachments.
        /// </summary>
        /// <param name="attachments">The attachments.</param>
        public void SetAttachments(params string[] attachments)
        {
            SetValues(AttachmentsId, attachments);
        }

        /// <summary>
        /// Sets the values.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="values">The values as an array. Null values are not allowed.</param>
        public void SetValues(string key, object[] values)
        {
            // Values are joined with '|', for example ["a","b"] becomes "a|b". An empty array
            // stores an empty string, which reads back as no attachments.
            string valueJoined = string.Join(AttachmentsSeparator.ToString(), values);
            SetValue(key, valueJoined);
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public void SetValue(string key, object? value)
        {
            this[key] = value;
        }

        /// <summary>
        /// Updates the specified file name with the current metadata.
        /// </summary>
		/// <param name="fileName">The <b>metadata file name</b> or the <b>asset file name</b> to update</param>
		/// <param name="allowOverwrite">if true, allows overwriting existing key entries in the metadata file</param>
        /// <param name="updateFile">indicates whether to write the metadata back to the provided file name</param>
        /// <returns>The merged metadata file</returns>
        public AssetMetadata Update(string fileName, bool allowOverwrite, bool updateFile)
        {
            // A writable file-based provider rooted at the file's folder is created only to reach
            // that file's metadata, which is loaded before this instance is merged into it.
            var provider = new FileBasedAssetProvider("unused", Path.GetDirectoryName(fileName)!, isReadOnly: false);
            var asset = new Asset(provider, Path.GetFileName(fileName));
            asset.Metadata.Merge(this, allowOverwrite);
            if (updateFile)
            {
                asset.SaveMetadata();
            }

            return asset.Metadata;
        }

        /// <summary>
        /// Overrides metadata file that corresponds to provided storage item.
        /// </summary>
        /// <param name="storageItem">The storage item to save metadata file for</param>
        public void SaveAsAttachedMetadata(IStorageItem storageItem)
        {
            // The metadata file sits next to the item with ".metadata" appended to the full name,
            // for example "a.czi.metadata".
            var xmlStorageItem = storageItem.Container.GetItem(storageItem.Name + FileExtension);
            this.SaveToXmlFile(XmlElementName, xmlStorageItem);
        }
	}
}
