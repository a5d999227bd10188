/*
 * Describes one file type by its extension, description, group, usage, document type and optional
 * codec type, all fixed at construction. VerifySaveExtension asks the document, or else a
 * temporary codec instance, whether saving with this extension is allowed, and allows it when
 * neither can check.
 */
using System;
using System.Diagnostics;

namespace Zenlelio.Micro.Document;

[DebuggerDisplay("{DocumentType.Name} {Group} {Extension} {Usage}")]
public class FileTypeInfo
{
	private string extension;
	private string description;
	private string group;
	private System.Type documentType;
	private System.Type? codecType;
	private FileTypeUsage usage;

	public FileTypeInfo(string extension,
						string description,
						System.Type documentType,
						string group,
						FileTypeUsage usage,
						System.Type? codecType = null)
   {
	  this.extension = extension;
	  this.description = description;
	  this.documentType = documentType;
	  this.group = group;
	  this.usage = usage;
	  this.codecType = codecType;
   }

   public System.Type DocumentType => documentType;

   public System.Type? CodecType => codecType;

   public string Group => group;

   public string Extension => extension;

   public string Description => description;

   public FileTypeUsage Usage => usage;

   public int SortIndex { get; set; }

   /// <summary>
   /// Joins extension and group with an underscore, so ".txt" in group "Data files" gives
   /// ".txt_Data files".
   /// </summary>
   public string Key
   {
	  get { return Extension + "_" + Group; }		 // key should be uniqueue (input is case insensitive)
   }

   public bool VerifySaveExtension(DocumentBase document) {
	  IVerifySaveExtension? codec = document as IVerifySaveExtension;
	  object? accessory = null;
	  try {
		 if (codec is null) {
			if (CodecType is null) {
			   return true;
			}
			// If this new instance implements IDisposable, the finally block disposes it, even
			// when the check throws.
			accessory = Activator.CreateInstance(CodecType);
			codec = accessory as IVerifySaveExtension;
		 }
		 if (codec != null) {
			return codec.VerifySaveExtension(document, Extension);
		 }
	  } finally {
		 if (accessory != null) {
			(accessory as IDisposable)?.Dispose();
		 }
	  }
	  // Reached when the codec type's instance does not implement IVerifySaveExtension.
	  return true;
   }
}
