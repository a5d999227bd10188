/*
 * Presents a main file and its numbered sibling files, named like scan(2).zis, as one set kept in
 * a concurrent dictionary keyed by part number. Create stores the name, allocation sizes and
 * flags, closes and clears any open parts, and opens part 0 through EnsureFile, which also finds
 * and opens existing siblings; other parts open on demand. Directory, metadata reading, thumbnail,
 * preview and named attachment calls go to part 0, while handle-based calls route by the FilePart
 * stored on the handle. GetSubBlockHandles, GetAttachmentHandles and the append methods set that
 * FilePart. Create or Open must run first, since EnsureFile builds names from the stored file
 * name.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Media.Imaging;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Win32;
using SystemIO = System.IO;
using Zenlelio.Micro;

#endregion Imports

namespace CyriTix.Codecs
{
	public class ZisRawFileSet : IZisRawFileSet
	{
		#region Member variables

		/// <summary>
		/// Allocation sizes and flags given to Create, reused for every part EnsureFile opens.
		/// </summary>
		private int subBlockDirectoryAllocationSize;
		private int attachmentDirectoryAllocationSize;
		private int metadataAllocationSize;
		private string fileName;
		private ZisRawFileCreationFlags creationFlags;
		/// <summary>
		/// Open parts keyed by part number; 0 is the main file, and sibling numbers come from the
		/// (n) in their names.
		/// </summary>
		private System.Collections.Concurrent.ConcurrentDictionary<int,ZisRawFile> fileParts = new System.Collections.Concurrent.ConcurrentDictionary<int, ZisRawFile>();

		#endregion Member variables

		public CodecCapabilities Capabilities => CodecCapabilities.CanAppendSubBlocksInplace
		                                         | CodecCapabilities.CanUpdateMetadataInplace
		                                         | CodecCapabilities.SupportsFileMapping;

		/// <summary>
		/// Gets the file access mutex.
		/// </summary>
		public Mutex FileAccessMutex => EnsureFile(0).FileAccessMutex;

		public bool CacheAttachmentData { get; set; }

		/// <summary>
		/// Gets the sub block directory.
		/// </summary>
		public SubBlockDirectorySegment SubBlockDirectorySegment => EnsureFile(0).SubBlockDirectorySegment;

		/// <summary>
		/// Gets the attachment directory.
		/// </summary>
		public AttachmentDirectorySegment AttachmentDirectorySegment => EnsureFile(0).AttachmentDirectorySegment;

		/// <summary>
		/// Gets the metadata segment.
		/// </summary>
		public MetadataSegment MetadataSegment => EnsureFile(0).MetadataSegment;

		/// <summary>
		/// Resets this instance.
		/// </summary>
		public void Reset()
		{
			EnsureFile(0).Reset();
		}

		/// <summary>
		/// Yields the open files in the dictionary's enumeration order, which need not follow part
		/// numbers.
		/// </summary>
		private IEnumerable<ZisRawFile> FileParts
		{
			get
			{
				foreach (var filePart in this.fileParts)
				{
					ZisRawFile filePartFile = filePart.Value;
					yield return filePartFile;
				}
			}
		}

		/// <summary>
		/// Opens a ZISRAW file set. MainFile is the name of the file name containing the directories (usually the first created file). The other files are
		/// found by  replacing the filename in MainFile with a star to account for the '(fileno)' in the name.
		/// </summary>
		/// <param name="fileName">Name of the file.</param>
		public void Open(string fileName)
		{
			// Opening is Create with zero allocation sizes and the ReadOnly flag.
			Create(fileName, 0, 0, 0, ZisRawFileCreationFlags.ReadOnly);
		}

		public void OpenExisting(IntPtr[] handles, string[] filenames, bool reset)
		{
			throw new NotSupportedException();
		}

		public void Create(string fileName, int subBlockDirectoryAllocationSize, int attachmentDirectoryAllocationSize, int metadataAllocationSize, ZisRawFileCreationFlags creationFlags)
		{
			this.fileName = fileName;
			this.subBlockDirectoryAllocationSize = subBlockDirectoryAllocationSize;
			this.attachmentDirectoryAllocationSize = attachmentDirectoryAllocationSize;
			this.metadataAllocationSize = metadataAllocationSize;
			this.creationFlags = creationFlags;
			// Parts from an earlier Create are closed and dropped before part 0 is opened again.
			foreach (var file in FileParts)
			{
				file.Close();
			}

			this.fileParts.Clear();
			EnsureFile(0);
		}

		public void Flush()
		{
			foreach (var file in FileParts)
			{
				file.Flush();
			}
		}

		/// <summary>
		/// Closes this instance.
		/// </summary>
		public void Close()
		{
			// The first open file the enumeration yields is kept in lastFile and closed after all
			// the others. With Truncate set, its metadata is read once and copied into each other
			// writable part before that part closes; empty metadata is not copied.
			ZisRawFile lastFile = null;
			string metadata = null;
			int i = 0;
			foreach (var file in FileParts)
			{
				if (!file.IsClosed)
				{
					if (i == 0)
					{
						lastFile = file;
					}
					else
					{
						if ((this.creationFlags & ZisRawFileCreationFlags.Truncate) != 0
						    && lastFile != null)
						{
							if (metadata == null)
							{
								metadata = lastFile.ReadMetadata();
							}

							if (file.CanWrite && !string.IsNullOrEmpty(metadata))
							{
								file.WriteMetadata(metadata);
							}
						}

						file.Close();
					}

					i++;
				}
			}

			lastFile?.Close();
		}

		public void Dispose()
		{
			this.Close();
		}

		public void Delete()
		{
			foreach (var file in FileParts)
			{
				file.Delete();
			}
		}

		/// <summary>
		/// Collects handles from every part and stamps each sub block segment and its directory
		/// entry with that part's number, so later per-handle calls route to the part that holds
		/// them.
		/// </summary>
		public object[] GetSubBlockHandles()
		{
			List<object> handles = new List<object>();
			foreach (var filePart in fileParts)
			{
				int filePartNum = filePart.Key;
				ZisRawFile filePartFile = filePart.Value;
				object[] partHandles = filePartFile.GetSubBlockHandles();
				foreach (object partHandle in partHandles)
				{
					SubBlockSegment subBlock = partHandle as SubBlockSegment;
					if (subBlock != null)
					{
						subBlock.FilePart = filePartNum;
						subBlock.DirectoryEntry.FilePart = filePartNum;
					}
				}

				handles.AddRange(partHandles);
			}

			return handles.ToArray();
		}

		public object[] GetAttachmentHandles()
		{
			List<object> handles = new List<object>();
			foreach (var filePart in fileParts)
			{
				int filePartNum = filePart.Key;
				ZisRawFile filePartFile = filePart.Value;
				object[] partHandles = filePartFile.GetAttachmentHandles();
				foreach (object partHandle in partHandles)
				{
					// Same stamping as for sub blocks, applied to the segment only.
					AttachmentSegment attSegment = partHandle as AttachmentSegment;
					if (attSegment != null)
					{
						attSegment.FilePart = filePartNum;
					}
				}

				handles.AddRange(partHandles);
			}

			return handles.ToArray();
		}

		public string CreateAttachmentForBinaryData(BinaryData attachment, int filePart)
		{
			// As in AppendSubBlock, the inner file is told part 0.
			return EnsureFile(filePart).CreateAttachmentForBinaryData(attachment, filePart: 0);
		}

		/// <summary>
		/// Metadata is written to every open part, not only to the main file.
		/// </summary>
		public void WriteMetadata(IXPersistable metadata)
		{
			foreach (var file in FileParts)
			{
				file.WriteMetadata(metadata);
			}
		}

		public void WriteMetadata(string xml)
		{
			foreach (var file in FileParts)
			{
				file.WriteMetadata(xml);
			}
		}

		public string ReadMetadata()
		{
			return EnsureFile(0).ReadMetadata();
		}

		public object AppendSubBlock(ImageSubBlock subBlock, int filePart, ZisRawCompression compression)
		{
			return AppendSubBlock(subBlock, filePart, compression, false, 100);
		}

		public object AppendSubBlock(ImageSubBlock subBlock, int filePart, ZisRawCompression compression, bool alreadyEncoded)
		{
			return AppendSubBlock(subBlock, filePart, compression, alreadyEncoded, 100);
		}

		public object AppendSubBlock(ImageSubBlock subBlock, int filePart, ZisRawCompression compression, bool alreadyEncoded, int quality)
		{
			// As with attachments, the inner file sees itself as part 0; the handle then records
			// the real part number so per-handle calls route to the right file.
			return WithFilePart(EnsureFile(filePart).AppendSubBlock(subBlock, filePart: 0, compression, alreadyEncoded, quality), filePart);
		}

		public object AppendSubBlockData(IntPtr data, long dataSize, PixelType pixelType, SubsetBounds bounds, SubsetBounds pixelBounds, string metadata, BinaryData attachment, ZisRawCompression compression, int filePart)
		{
			// Unlike AppendSubBlock, the real part number is passed to the inner file and is also
			// stamped on the returned handle.
			return WithFilePart(EnsureFile(filePart).AppendSubBlockData(data, dataSize, pixelType, bounds, pixelBounds, metadata, attachment, compression, filePart), filePart);
		}

		/// <summary>
		/// Records the real part number on a sub block handle of a part's file.
		/// </summary>
		private static object WithFilePart(object handle, int filePart)
		{
			// Handles that aren't a SubBlockSegment are returned unchanged.
			SubBlockSegment segment = handle as SubBlockSegment;
			if (segment != null)
			{
				segment.FilePart = filePart;
			}

			return handle;
		}

		public void InitializeSubBlock(object subBlockHandle, ImageSubBlock subBlock)
		{
			// Handle-based calls cast to SubBlockSegment, so a handle of another type throws
			// InvalidCastException; its FilePart then picks the part file, or opens it.
			SubBlockSegment segment = (SubBlockSegment) subBlockHandle;
			EnsureFile(segment.FilePart)
				.InitializeSubBlock(subBlockHandle, subBlock);
		}

		public void ReadSubBlockMetadata(object subBlockHandle, ImageSubBlock subBlock)
		{
			SubBlockSegment segment = (SubBlockSegment) subBlockHandle;
			EnsureFile(segment.FilePart)
				.ReadSubBlockMetadata(subBlockHandle, subBlock);
		}

		public bool TryAttachToMappedFile(object subBlockHandle, ImageSubBlock subBlock)
		{
			SubBlockSegment segment = (SubBlockSegment) subBlockHandle;
			return EnsureFile(segment.FilePart)
				.TryAttachToMappedFile(subBlockHandle, subBlock);
		}

		public void ReadSubBlockPixels(object subBlockHandle, ImageSubBlock subBlock, object decoderData, bool keepEncoded)
		{
			SubBlockSegment segment = (SubBlockSegment) subBlockHandle;
			EnsureFile(segment.FilePart)
				.ReadSubBlockPixels(subBlockHandle, subBlock, decoderData, keepEncoded);
		}

		public void WriteSubBlock(object subBlockHandle, ImageSubBlock subBlock, ZisRawCompression compression)
		{
			SubBlockSegment segment = (SubBlockSegment) subBlockHandle;
			EnsureFile(segment.FilePart)
				.WriteSubBlock(subBlockHandle, subBlock, compression);
		}

		public void WriteSubBlockData(object subBlockHandle, SubsetBounds bounds, SubsetBounds pixelBounds, PixelType pixelType, ZisRawCompression compression, string metadata,
		                              long dataFileOffset, IntPtr data, long dataSize, long attachmentFileOffset, IntPtr attachments, int attachmentSize)
		{
			SubBlockSegment segment = (SubBlockSegment) subBlockHandle;
			EnsureFile(segment.FilePart)
				.WriteSubBlockData(subBlockHandle, bounds, pixelBounds, pixelType, compression, metadata, dataFileOffset, data, dataSize, attachmentFileOffset, attachments, attachmentSize);
		}

		public BinaryData ReadAttachment(object attachmentHandle)
		{
			// Attachment handles route the same way through AttachmentSegment.FilePart.
			AttachmentSegment segment = (AttachmentSegment) attachmentHandle;
			return EnsureFile(segment.FilePart)
				.ReadAttachment(attachmentHandle);
		}

		public void WriteAttachment(object attachmentHandle, BinaryData attachment)
		{
			AttachmentSegment segment = (AttachmentSegment) attachmentHandle;
			EnsureFile(segment.FilePart)
				.WriteAttachment(attachmentHandle, attachment);
		}

		public BinaryData ReadAttachment(string attachmentName)
		{
			return EnsureFile(0)
				.ReadAttachment(attachmentName);
		}

		public void WriteAttachment(BinaryData attachment)
		{
			EnsureFile(0).WriteAttachment(attachment);
		}

		/// <summary>
		/// Writes the thumbnail to the file.
		/// </summary>
		public void WriteThumbnail(BitmapSource bitmap)
		{
			EnsureFile(0)
				.WriteThumbnail(bitmap);
		}

		public BitmapSource ReadThumbnail()
		{
			return EnsureFile(0)
				.ReadThumbnail();
		}

		public void WritePreview(BitmapSource bitmap)
		{
			EnsureFile(0)
				.WritePreview(bitmap);
		}

		public BitmapSource ReadPreview()
		{
			return EnsureFile(0)
				.ReadPreview();
		}

		public object CreateSubBlockHandle(ImageSubBlock subBlock, int filePart, ZisRawCompression compression)
		{
			// Here the real part number reaches the inner file.
			return EnsureFile(filePart)
				.CreateSubBlockHandle(subBlock, filePart, compression);
		}

		public object CreateAttachmentHandle(string name, string contentFileType, int filePart)
		{
			return EnsureFile(filePart)
				.CreateAttachmentHandle(name, contentFileType, filePart);
		}

		public void TemporarilyCloseFilePart(int filePart)
		{
			// The part's own file is asked to close its part 0, which is that file itself.
			EnsureFile(filePart)
				.TemporarilyCloseFilePart(0);
		}

		public IEnumerable<SubsetBounds> EnumerateSubBlockBounds(int filePart)
		{
			// Bounds come from each entry's directory entry, for the requested part only.
			return EnsureFile(filePart)
				.SubBlockDirectorySegment.Entries.Select((SubBlockSegment entry) => entry.DirectoryEntry.GetBounds());
		}

		/// <summary>
		/// Ensures the file.
		/// </summary>
		[System.Diagnostics.DebuggerStepThrough]
		private ZisRawFile EnsureFile(int filePart)
		{
			// Returns a part that is already open; otherwise opens or creates it and registers it,
			// and for part 0 also scans for siblings.
			if (this.fileParts.ContainsKey(filePart))
			{
				return this.fileParts[filePart];
			}

			// A relative name is made absolute once and stored, so every later part name uses the
			// same directory.
			if (!Path.IsPathRooted(this.fileName))
			{
				this.fileName = Path.GetFullPath(fileName);
			}

			ZisRawFile file = new ZisRawFile();
			string currentFileName = this.fileName;
			string dir = Path.GetDirectoryName(this.fileName);
			string ext = Path.GetExtension(this.fileName);
			string filenameWithoutExt = Path.GetFileNameWithoutExtension(this.fileName);
			if (filePart > 0)
			{
				// Example: with main file dir\scan.zis, part 2 becomes dir\scan(2).zis.
				currentFileName = $@"{dir}\{filenameWithoutExt}({filePart}){ext}";
			}

			file.Create(currentFileName, this.subBlockDirectoryAllocationSize, this.attachmentDirectoryAllocationSize, this.metadataAllocationSize, this.creationFlags);
			// A new part records part 0's file GUID as its primary GUID and writes its own number
			// into its header.
			if (filePart > 0
			    && this.fileParts.Count > 0)
			{
				file.FileHeaderSegment.PrimaryFileGuid = this.fileParts[0].FileHeaderSegment.FileGuid;
				file.FileHeaderSegment.FilePart = filePart;
			}

			// Registered before the sibling scan, so the scan's entries are added alongside it.
			this.fileParts[filePart] = file;

			// The scan runs only for part 0, only without UseMasterFileOnly, and only when the
			// main name doesn't itself end with ')'.
			if (!this.creationFlags.HasFlag(ZisRawFileCreationFlags.UseMasterFileOnly) && filePart == 0 && !filenameWithoutExt.EndsWith(")"))
			{
				string findPattern = $"{filenameWithoutExt}(*){ext}";
				// For scan.zis the pattern is scan(*).zis; every match is opened with the same
				// allocation sizes and flags.
				string[] files = Directory.GetFiles(dir, findPattern);
				foreach (string currFileName in files)
				{
					ZisRawFile tmpFile = new ZisRawFile();
					tmpFile.Create(currFileName, this.subBlockDirectoryAllocationSize, this.attachmentDirectoryAllocationSize, this.metadataAllocationSize, this.creationFlags);
					// The part number is the text between the last '(' and the last ")."; for
					// "scan(3).zis" that is "3". Names whose text there does not parse as a
					// non-zero int are opened, not registered, and closed again.
					int firstParen = currFileName.LastIndexOf('(') + 1;
					int lastParen = currFileName.LastIndexOf(").", StringComparison.Ordinal) - 1;

					if (lastParen >= firstParen)
					{
						int tmpFp = 1;
						string tmpSp = currFileName.Substring(firstParen, lastParen - firstParen + 1);
						if (int.TryParse(tmpSp, out tmpFp) && tmpFp != 0)
						{
							// A match whose number is already registered replaces the earlier
							// entry in the dictionary.
							this.fileParts[tmpFp] = tmpFile;
						}
						else
						{
							tmpFile.Close();
						}
					}
					else
					{
						tmpFile.Close();
					}
				}
			}

			return file;
		}
	}
}
