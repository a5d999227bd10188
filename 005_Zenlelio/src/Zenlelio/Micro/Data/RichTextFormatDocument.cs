using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Threading;
using System.Windows.Documents;
using Zenlelio.Micro.Document;
using System.Windows;
using Zenlelio.Micro.Controls;
using System.Windows.Threading;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Data
{
	/// <summary>
	/// Represents a document than can be serialized/deserialized
	/// using the <see cref="System.Windows.Documents.FlowDocument"/> and a string property.
	/// </summary>
	[Serializable]
    [System.Diagnostics.DebuggerDisplay("[RichTextFormatDocument] Name={Name} ID={ID} | Disposed: {IsDisposed} (<- must be false!)")]
    public class RichTextFormatDocument : DocumentBase, System.Runtime.Serialization.ISerializable
	{
		private string text = string.Empty;
		private FlowDocument rtfFlowDocument = new FlowDocument();
		/// <summary>
		/// Shared by every instance, so fallback names keep counting across documents: the first
		/// untitled document gets Untitled1, the next Untitled2, and so on.
		/// </summary>
		private static int untitledRTFCount = 0;
		private bool isOpened = false;
		private bool enableEvents;

		/// <summary>
		/// Initializes a new instance of <see cref="RichTextFormatDocument"/> class.
		/// </summary>
		public RichTextFormatDocument() : base("RichTextFormatDocument")
		{
            ObjectObserver.Instance.Register(this);
			this.enableEvents = true;
			SetDocumentType( "RichTextFormat" );
			// A new document counts as modified until it is opened or saved.
			IsModified = true;
		}

		/// <summary>
		/// Gets the template path.
		/// </summary>
		/// <value>The template path.</value>
		public static string TemplatePath
		{
			get
			{
				string path = ApplicationEnvironment.Instance.GetFolderPath( SpecialFolder.ProgramTemplates );
				return path;
			}
		}

		/// <summary>
		/// Gets or sets the RTF flow document.
		/// </summary>
		/// <value>The RTF flow document.</value>
		public FlowDocument RTFFlowDocument { get { return this.rtfFlowDocument; } set { this.rtfFlowDocument = value; } }

		/// <summary>
		/// Text.
		/// </summary>
		public string Text
		{
			get
			{
				return this.text;
			}
			set
			{
				if ( this.text != value )
				{
					this.text = value;
					OnPropertyChanged( "Text" );
				}
			}
		}

		/// <summary>
		/// Is opened.
		/// </summary>
		public bool IsOpened
		{
			get
			{
				return this.isOpened;
			}
			set
			{
				if ( this.isOpened != value )
				{
					this.isOpened = value;
					OnPropertyChanged( "IsOpened" );
				}
			}
		}

		/// <summary>
		/// Gets or sets the ID.
		/// </summary>
		/// <value>The ID.</value>
		public int ID { get; set; }

		/// <summary>
		/// Gets a value indicating whether this instance is enabled events.
		/// </summary>
		/// <value><c>true</c> if this instance is enabled events; otherwise, <c>false</c>.</value>
		public bool IsEnabledEvents
		{
			get
			{
				return enableEvents;
			}
		}

		/// <summary>
		/// Gets the key.
		/// </summary>
		/// <value>The key.</value>
		internal string Key
		{
			get
			{
				// The key is the ID as text, so two documents with the same ID share a key.
				return ID.ToString();
			}
		}

		/// <summary>
		/// Adds the file type infos.
		/// </summary>
		public static new void AddFileTypeInfos()
		{
			// add file info for LoadAndSave
			FileTypeInfoPool.AddInfo( new FileTypeInfo( "rtf", "Rich Text Format", typeof( RichTextFormatDocument ), FileTypeGroups.Data, FileTypeUsage.LoadAndSave ) );
			FileTypeInfoPool.AddInfo( new FileTypeInfo( "txt", "Text Files",       typeof( RichTextFormatDocument ), FileTypeGroups.Data, FileTypeUsage.LoadAndSave ) );
		}

		/// <summary>
		/// This method is required by the GAT but not implented
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public virtual void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
		}


		/// <summary>
		/// Enable events
		/// </summary>
		/// <param name="enable"></param>
		/// <param name="prevEnable"></param>
		/// <returns></returns>
		public bool EnableEvents( bool enable, ref bool prevEnable )
		{
			// The previous state goes back through prevEnable so the caller can restore it
			// afterwards. The method always returns true.
			prevEnable = enableEvents;
			enableEvents = enable;
			OnPropertyChanged("EnableEvents");
			return true;
		}

		/// <summary>
		/// Copies this instance.
		/// </summary>
		/// <returns></returns>
		public RichTextFormatDocument Copy()
		{
			RichTextFormatDocument copy = new RichTextFormatDocument();

			// This copies the reference, not the content, so the copy and the source share one
			// FlowDocument and edits to one show in the other.
			copy.RTFFlowDocument = RTFFlowDocument;
			copy.Text = Text;
			copy.IsOpened = IsOpened;

			return copy;
		}

        public void SetDefaultNameForCategory(string namingCategory, string additionalToken, string originalName)
        {
            var pool = ApplicationInfo.Instance.IndexedNames;
            if (pool.Contains(namingCategory))
            {
                string newName = pool[namingCategory].CreateNewName(additionalToken, originalName);
                Name = newName;
            }
            else
            {
                // Used only when the naming pool has no entry for the category.
                untitledRTFCount++;
                Name = "Untitled" + untitledRTFCount.ToString();
            }
        }

        #region Base implementation

		/// <summary>
		/// Determines whether the document can be opened, based on a specified <paramref name="uriString"/>.
		/// </summary>
		/// <param name="uriString">A file location or other URI-based string for which to test opening the document.</param>
		/// <returns>True, if the document can be opened from the location specified by <paramref name="uriString"/>; otherwise false = "do not open".</returns>
		protected override bool CanOpenCore(string uriString)
		{
			string extension = System.IO.Path.GetExtension(uriString);
			if (String.Compare(extension, ".rtf", true) == 0) return true;
			if (String.Compare(extension, ".txt", true) == 0) return true;

			return false;
		}

		/// <summary>
		/// Opens this instance.
		/// </summary>
		/// <param name="uriString">The URI string.</param>
		/// <param name="readOnly">if set to <c>true</c> [read only].</param>
		/// <param name="loadOnDemand">if set to <c>true</c> [load on demand].</param>
		protected override void OpenCore(string uriString, bool readOnly, bool loadOnDemand)
		{
			// File info is recorded before the extension checks, so it is set even for extensions
			// neither branch handles.
			SetFileInfo(new FileInfo(uriString));

			// The extension check ignores case. Any extension other than .rtf or .txt skips both
			// branches and only raises the data-changed event below.
			if ( String.Compare( System.IO.Path.GetExtension( uriString ), ".rtf", true ) == 0 )
			{
				// befor open
				OnOpening( new DocumentOpenEventArgs( ResolveUri( uriString ), false ) );

				try
				{
					// open document
                    Text = File.ReadAllText( uriString );
					// This runs only after the read succeeds, so if the read throws, IsOpened
					// keeps its earlier value.
					IsOpened = true;

					// initialize ressources
					RTFFlowDocument = new FlowDocument();

					// read rtf
					var rtfTextRange = new TextRange(RTFFlowDocument.ContentStart, RTFFlowDocument.ContentEnd);
                    // Encoding.Default is the system ANSI code page, so the RTF parser gets bytes
                    // in that encoding whatever encoding ReadAllText detected.
                    using ( Stream stream = new MemoryStream( System.Text.Encoding.Default.GetBytes( Text ) ) )
					{
						rtfTextRange.Load(stream, DataFormats.Rtf);
						using ( MemoryStream xstream = new MemoryStream() )
						{
							rtfTextRange.Save( xstream, DataFormats.Xaml );
						}
					}
				}
				catch (Exception ex)
				{
					// Errors are shown to the user and not rethrown, so OnOpened is still raised
					// after a failed load.
					MessageBox.Show( ex.Message );
				}

				OnOpened( new DocumentOpenEventArgs( ResolveUri( uriString ), false ) );
			}

			if ( String.Compare( Path.GetExtension( uriString ), ".txt", true ) == 0 )
			{
				// befor open
				OnOpening( new DocumentOpenEventArgs( ResolveUri( uriString ), false ) );

				try
				{
					// open document
                    Text = File.ReadAllText(uriString);
					IsOpened = true;

					// Only CRLF pairs are replaced; a lone LF or CR is left unchanged.
					Text = Text.Replace("\r\n", "\\par ");

					// initialize ressources
					RTFFlowDocument = new FlowDocument();

					// read text
					var textRange = new TextRange(RTFFlowDocument.ContentStart, RTFFlowDocument.ContentEnd);

                    using ( var stream = new MemoryStream( System.Text.Encoding.Default.GetBytes( Text ) ) )
					{
						textRange.Load( stream, DataFormats.Rtf );
						using ( MemoryStream xstream = new MemoryStream() )
						{
							textRange.Save( xstream, DataFormats.Text );
						}
					}
				}
				catch ( Exception ex )
				{
					MessageBox.Show( ex.Message );
				}

				OnOpened( new DocumentOpenEventArgs( ResolveUri( uriString ), false ) );
			}
            // Raised on every open, whichever branch ran and whether or not loading failed.
            RaiseDataChanged();
		}

		/// <summary>
		/// Calls specific implementation depending on the file type and settings.
		/// </summary>
		/// <param name="fileName">Name of the file.</param>
		/// <param name="saveCopy">if set to <c>true</c> [save copy].</param>
		protected override void SaveCore(string fileName, bool saveCopy)
		{
			string ext = Path.GetExtension(fileName);
			// A name with no extension is saved as RTF, so "notes" becomes "notes.rtf" and the
			// file info records that name.
			if (String.IsNullOrEmpty(ext))
			{
				ext = ".rtf";
				fileName += ext;
			}

			if (String.Equals(ext, ".rtf", StringComparison.OrdinalIgnoreCase))
				rtfFlowDocument.Dispatcher.Invoke(new ThreadStart(delegate
				{
					using (FileStream fileStream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
					{
						TextRange rtfTextRange = new TextRange(rtfFlowDocument.ContentStart, rtfFlowDocument.ContentEnd);
						rtfTextRange.Save(fileStream, DataFormats.Rtf);
					}
				}));

			if (String.Equals(ext, ".txt", StringComparison.OrdinalIgnoreCase))
				rtfFlowDocument.Dispatcher.Invoke(new ThreadStart(delegate
				{
                    // This modal warning appears on every .txt save and blocks until dismissed,
                    // before the file is written.
                    ExtendedMessageBox.Show("The applied rich text formatting will be lost!", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);

					using (FileStream fileStream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
					{
						TextRange txtTextRange = new TextRange(rtfFlowDocument.ContentStart, rtfFlowDocument.ContentEnd);
						txtTextRange.Save(fileStream, DataFormats.Text);
					}
				}));

			// Runs even when the extension was neither .rtf nor .txt and nothing was written.
			SetFileInfo( new FileInfo( fileName ) );
		}

		/// <summary>
		/// Called when the document is being closed.
		/// </summary>
		/// <param name="e">Extended arguments.</param>
		protected override void OnClosing(DocumentCloseEventArgs e)
		{
			base.OnClosing(e);
		}

		/// <summary>
		/// Returns the thumbnail of the document to display in the document center.
		/// Need to be override by derivated class.
		/// </summary>
		/// <returns></returns>
		protected override object GetThumbnailCore()
		{
			var image = new Zenlelio.Micro.Resources.Icons.OpenImagesTable();
			image.VerticalAlignment = VerticalAlignment.Center;
			image.HorizontalAlignment = HorizontalAlignment.Center;
			image.Width = 59;
			image.Height = 40;

			var codePreviewPanel = new StackPanel();
			codePreviewPanel.Children.Add(image);
            var canvas = new Canvas();
			canvas.Width = 200;
			canvas.Height = 130;
			canvas.Children.Add(codePreviewPanel);
			// The bitmap size below comes from ActualWidth and ActualHeight after this arrange
			// pass. Those values are device-independent units, used directly as the pixel count at
			// 300 dpi.
			canvas.Arrange(new Rect(0, 0, 1, 1));

			var thumbnail = new RenderTargetBitmap((int)canvas.ActualWidth, (int)canvas.ActualHeight, 300.0, 300.0, System.Windows.Media.PixelFormats.Pbgra32);
			thumbnail.Render(canvas);

			return thumbnail;
		}

		/// <summary>
		/// Called when [data changed].
		/// </summary>
		/// <param name="e">The <see cref="Zenlelio.Micro.Document.DataChangedEventArgs"/> instance containing the event data.</param>
		protected override void OnDataChanged(DataChangedEventArgs e)
		{
			// While events are disabled, data-changed notifications are dropped, not queued.
			if ( enableEvents )
				base.OnDataChanged(e);
		}

		/// <summary>
		/// Dispose managed and unmanaged ressources.
		/// When the <paramref name="disposing"/>, otherwise called directly or indirectly by user code,
		/// is true both managed and unmanaged resources can be disposed.
		/// When the <paramref name="disposing"/> is false only unmanaged resources can be disposed.
		/// </summary>
		/// <param name="disposing">if true dispose both managed and unmanaged resources</param>
		protected override void Dispose(bool disposing)
		{
            if (!IsDisposed)
            {
                // Skipped if already disposed, so repeated Dispose calls only reach the base.
                rtfFlowDocument = null;
            }

            base.Dispose(disposing);
		}

        #endregion Base implementation

    }
}
