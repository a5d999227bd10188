using System.IO;

namespace Zenlelio.Micro.Document
{
	/// <summary>
	/// Represents a document which can be stored in a <see cref="IXStorage" /> instance.
	/// </summary>
	public abstract class StorageDocument : DocumentBase
	{
		/// <summary>
		/// Content may be null. Every operation then refuses or does nothing.
		/// </summary>
		protected StorageDocument(IXStorage content, string documentType)
			: base(documentType)
		{
			this.Content = content;
		}

		/// <summary>
		/// Gets or sets the content.
		/// </summary>
		public IXStorage Content
		{
			get; set;
		}

		/// <summary>
		/// Determines whether this instance can open the specified filename.
		/// </summary>
		/// <param name="fileName">The file name.</param>
		/// <returns><c>true</c> if this instance can open the specified file name; otherwise, <c>false</c>.</returns>
		protected override bool CanOpenCore(string fileName)
		{
			// A document without content can never open a file, whatever the base class allows.
			if (Content == null)
				return false;
			return base.CanOpenCore(fileName);
		}
		/// <summary>
		/// Returns True if Document can be saved; otherwise False.
		/// </summary>
		/// <returns>
		/// True if Document can be saved; otherwise False.
		/// </returns>
		protected override bool CanSaveCore()
		{
			if (Content == null)
				return false;
			return base.CanSaveCore();
		}
		/// <summary>
		/// Determines whether this instance [can save as] the specified filename.
		/// </summary>
		/// <param name="filename">The filename.</param>
		/// <returns>
		///   <c>true</c> if this instance [can save as] the specified filename; otherwise, <c>false</c>.
		/// </returns>
		protected override bool CanSaveAsCore(string filename)
		{
			if (Content == null)
				return false;
			return base.CanSaveAsCore(filename);
		}
		/// <summary>
		/// Implements the actual save operation.
		/// </summary>
		/// <param name="fileName">Name of the file.</param>
		/// <param name="saveCopy">if set to <c>true</c> [save copy].</param>
		protected override void SaveCore(string fileName, bool saveCopy)
		{
			if (this.Content != null)
			{
				var directoryName = Path.GetDirectoryName(fileName);
				// GetDirectoryName returns null for a root or a bare null path. The folder is
				// created first so that the first save into a new folder succeeds.
				if (directoryName != null && !Directory.Exists(directoryName))
				{
					Directory.CreateDirectory(directoryName);
				}

				this.Content.SaveFormatted(fileName);
			}
		}

		/// <summary>
		/// Implements the actual open logic.
		/// </summary>
		/// <param name="fileName">Name of the file.</param>
		/// <param name="readOnly">if set to <c>true</c> the document is opened in read-only mode.</param>
		/// <param name="loadOnDemand">if set to <c>true</c> the document will be loaded on demand.</param>
		protected override void OpenCore(string fileName, bool readOnly, bool loadOnDemand)
		{
			if (Content != null)
			{
				// With no content, opening leaves the document unchanged.
				Content.Load(fileName);
			}
		}
	}
}
