using System;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Utilities;
using System.Windows.Media.Imaging;
using Zenlelio.Micro.Reflection;
using System.ComponentModel;
using System.Windows;
using System.IO;
using Zenlelio.Micro;

namespace CyriTix
{
    ///<summary>
    /// Document for multi images 
    ///</summary>
    [Document(SavePathOptionKey = "ImagePath")]
	public class MultiImageDocument : DocumentBase, IXPersistable
    {
		#region Public Fields

		public static readonly string Extension = ".czspl";
		#endregion

        #region Private Fields

        private static int untitledImageCount;
        private static BitmapImage thumbnailBitmap;

		private ArrangedDocumentCollection arrangedDocuments;
		private bool isModificationLocked;
        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="MultiImageDocument"/> class.
        /// </summary>
        public MultiImageDocument()
            : base("MultiImage")
        {
        }

        #endregion

        #region Public Properties

		/// <summary>
		/// Gets or sets the arranged documents.
		/// </summary>
		/// <value>The arranged documents.</value>
		public ArrangedDocumentCollection ArrangedDocuments
        {
			get
			{
				if (arrangedDocuments == null)
				{
					InternalSetArrangedDocuments(new ArrangedDocumentCollection());
				}
				return arrangedDocuments;
			}
			set
			{
				if (arrangedDocuments != value)
				{
					InternalSetArrangedDocuments(value);
					OnPropertyChanged("ArrangedDocuments");
				}
			}
        }

        #endregion


		#region Public/internal Methods

		/// <summary>
		/// Adds the file type infos.
		/// </summary>
		public static void AddFileTypeInfos()
		{
			string imageLoadFilter = @"Image files";

			FileTypeInfoPool.AddInfo(new FileTypeInfo("czspl", "Zenlelio Multi Image Files", typeof(MultiImageDocument), imageLoadFilter, FileTypeUsage.LoadAndSave, typeof(MultiImageDocument)));
		}

		/// <summary>
		/// Adds the document.
		/// </summary>
		/// <param name="document">The document.</param>
		public void AddDocument(ImageDocument document)
		{
			this.ArrangedDocuments.Add(document);
		}


		/// <summary>
		/// Sets the default name for category.
		/// </summary>
		/// <param name="namingCategory">The naming category.</param>
		/// <param name="additionalToken">The additional token.</param>
		public void SetDefaultNameForCategory(string namingCategory, string additionalToken)
		{
			// Names come from the indexed naming category when it exists; otherwise a process-wide
			// counter gives Untitled1, Untitled2 and so on.
			if (ApplicationInfo.Instance.IndexedNames.Contains(namingCategory))
			{
				this.Name = ApplicationInfo.Instance.IndexedNames[namingCategory].CreateNewName(additionalToken, string.Empty);
			}
			else
			{
				untitledImageCount++;
				this.Name = "Untitled" + untitledImageCount.ToString();
			}
		}

		#endregion


		#region IXPersistable Members

		/// <summary>
		/// Saves the document to an XML file.
		/// </summary>
		/// <param name="st"></param>
		public void SaveToXml(IXStorage st)
		{
			st.SaveElementData("ArrangedDocuments", this.ArrangedDocuments);
		}


        /// <summary>
        /// Loads the document from an XML file.
        /// </summary>
        /// <param name="st"></param>
        public void LoadFromXml(IXStorage st)
        {
            st.LoadElementData("ArrangedDocuments", this.ArrangedDocuments);
        }

        #endregion

		#region DocumentBase

		/// <summary>
		/// Determines whether the document can be saved with the specified file name.
		/// </summary>
		/// <param name="fileName">The file name.</param>
		/// <returns>true if the document can saved as the specified file; false otherwise.</returns>
		protected override bool CanSaveAsCore(string fileName)
		{
			return string.Compare(Path.GetExtension(fileName), Extension, StringComparison.OrdinalIgnoreCase) == 0;
		}


		/// <summary>
		/// Opens the internal data source specified with _fileName_. Derived classes must override this abstract method.
		/// The file is - if possible - opened with a shared read lock, i.e. other applications can also open the file
		/// for reading. The file handle is kept open as long as the document is not closed. Access this with the FileInfo property of the DocumentBase.
		/// </summary>
		/// <param name="fileName">The file that should be opened.</param>
		/// <param name="readOnly">Hint the document to open in read-only mode. If this is set to true and the concrete document type is not able to open a document in read-only mode, an NotSupportedException is raised.</param>
		/// <param name="loadOnDemand">Hint the document that it needs no open the document completely at this point. A subclass can use this hint to only retrieve some values (such as size and resolution) instead of the complete data. This may not be implemented by all subclasses.</param>
		protected override void OpenCore(string fileName, bool readOnly, bool loadOnDemand)
		{
			try
			{
                // Blocks the modified flag while loading, since adding the loaded items raises
                // modification notices. The finally clears the lock even when loading throws.
                isModificationLocked = true;
				XPersistableExtensions.LoadFromXmlFile<MultiImageDocument>(this, fileName);
			}
			finally
			{
                isModificationLocked = false;
			}
		}

		/// <summary>
		/// called by Save(), Derived classes must override this abstract method.
		/// </summary>
		/// <param name="fileName"> </param>
		/// <param name="saveCopy"></param>
		protected override void SaveCore(string fileName, bool saveCopy)
		{
			this.SaveToXmlFile("MultiImageDocument", fileName);
		}

		/// <summary>
		/// Gets the thumbnail for this object.
		/// </summary>
		/// <returns>The thumbnail.</returns>
		protected override object GetThumbnailCore()
		{
			// One bitmap is shared by all instances and created on first use.
			if (thumbnailBitmap == null)
			{
				thumbnailBitmap = new BitmapImage(new Uri("pack://application:,,,/Zenlelio.Micro;component/Imaging/_multiImage/czspl.png"));
			}

			return thumbnailBitmap;
		}

		/// <summary>
		/// Releases the unmanaged resource and optionally release the managed resources
		/// </summary>
		/// <param name="disposing">
		///     true to release both managed and unmanaged resources;
		///     false to releases only unmanaged resources.
		/// </param>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			// Unhooks the change handler so the collection no longer holds a reference to this
			// document.
			InternalSetArrangedDocuments(null);
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// Internals the set arranged documents.
		/// </summary>
		/// <param name="arrangedDocuments">The arranged documents.</param>
		private void InternalSetArrangedDocuments(ArrangedDocumentCollection arrangedDocuments)
		{
			if (this.arrangedDocuments != null)
			{
				this.arrangedDocuments.PropertyChanged -= ArrangedDocumentsPropertyChanged;
			}
			this.arrangedDocuments = arrangedDocuments;
			if (this.arrangedDocuments != null)
			{
				this.arrangedDocuments.PropertyChanged += ArrangedDocumentsPropertyChanged;
			}
		}

		/// <summary>
		/// Arranged documents property changed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
		private void ArrangedDocumentsPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only ModificationId changes dirty the document; other property notices of the
			// collection are ignored.
			if (e.PropertyName == "ModificationId")
			{
				SetIsModified(true);
			}
		}

		/// <summary>
		/// Sets the is modified.
		/// </summary>
		/// <param name="isModified">if set to <c>true</c> [is modified].</param>
		private void SetIsModified(bool isModified)
		{
			if (!isModificationLocked)
			{
				IsModified = isModified;
			}
		}
		#endregion

	}
}
