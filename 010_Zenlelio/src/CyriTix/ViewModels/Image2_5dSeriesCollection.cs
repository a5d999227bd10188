/*
 * Holds the five fixed 2.5D render series (two turn-arounds, start/stop, position list and over
 * time) as a read-only list, and ties them to the series documents saved as .czsht files in a
 * shared folder. Selecting a series filters the document view to documents of the same kind and
 * subscribes to that series' property changes to track edits. Selecting a document copies its
 * stored series into the matching fixed series through an XML round trip, then clears the modified
 * flag. New, Save, SaveAs and Export store a Clone of the selected series. Each command checks its
 * Can* property and returns without doing anything when that property is false.
 */
using Zenlelio.Micro;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Data;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace CyriTix.ViewModels
{
    using Zenlelio.Micro.Application;

    using View;

    [SuppressMessage( "Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "The document manager takes care of this..." )]
    [XmlRoot( "RenderSeries", Namespace = "http://www.zenlelio.de/micro/imaging/view/2_5d/2011" )]
    public class Image2_5dSeriesCollection
        :
        ReadOnlyCollection<Image2_5dSeries>,
        IXmlSerializableElement,
        IXmlSerializable,
        IXPersistable,
        INotifyPropertyChanged
    {
        internal const string XmlElementName = "RenderSeries";

        /// <summary>
        /// Regex character class of the characters New replaces with a space before it uses a
        /// series name as a file name; for example the name "Start/Stop" becomes the file "Start
        /// Stop.czsht".
        /// </summary>
        private const string FilenameForbidden = "[/\\\\,:;\\+=<>\\[\\]\\|]";

        private const string SeriesXmlNamespace = "http://www.zenlelio.de/micro/imaging/view/2_5d/2011";

        #region fields

        /// <summary>
        /// Shared document collection for the series folder; it is set once in the constructor and
        /// is never null.
        /// </summary>
        private readonly Image2_5dSeriesDocumentCollection documents;

        /// <summary>
        /// Backing field of SelectedSeries; it is null only until the getter first defaults it to
        /// TurnAroundX.
        /// </summary>
        private Image2_5dSeries selectedSeries;
        /// <summary>
        /// Last rotation series that was selected; it stays set while another kind of series is
        /// selected, so CurrentRotationSeries still reports that plane.
        /// </summary>
        private Image2_5dRotationSeries rotationSeries;
        private Image2_5dSeriesDocument document;
        /// <summary>
        /// Created lazily by DocumentsView; its filter is replaced every time the selected series
        /// changes.
        /// </summary>
        private CollectionViewSource documentsView;

        #endregion fields

        #region constructors

        /// <summary>
        /// Uses the document collection registered with the application document manager for render
        /// 2.5D series, or a new empty one when no collection of that type is registered, and loads
        /// it from disk.
        /// </summary>
        public Image2_5dSeriesCollection()
            : this( ApplicationDocumentManager.Instance.Categories[ DocumentCategories.Render2_5dSeries ] as Image2_5dSeriesDocumentCollection ?? new Image2_5dSeriesDocumentCollection() )
        {
            // Refresh throws IOException when the series folder is missing; the collection is then
            // left as it was.
            try
            {
                this.Documents.Refresh();
            }
            catch ( IOException )
            {
                // do nothing if the directory does not exist
            }
        }

        /// <summary>
        /// The base list always receives the five series from CreateContent, and the typed
        /// accessors below depend on that order.
        /// </summary>
        protected Image2_5dSeriesCollection( Image2_5dSeriesDocumentCollection documents )
            :
            base( CreateContent() )
        {
            // Null is rejected here, so every later member can use Documents without a null check.
            if ( documents == null )
            {
                throw new ArgumentNullException( "documents" );
            }
            this.documents = documents;
        }

        #endregion constructors

        #region events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion events

        #region properties

        /// <summary>
        /// Indices 0 to 4 below match the order in CreateContent; reordering that list changes
        /// which series each accessor returns and makes these casts throw.
        /// </summary>
        public Image2_5dRotationSeries TurnAroundX
        {
            get { return (Image2_5dRotationSeries)this[0]; }
        }

        public Image2_5dRotationSeries TurnAroundZ
        {
            get { return (Image2_5dRotationSeries)this[1]; }
        }

        public Image2_5dStartStopSeries StartStop
        {
            get { return (Image2_5dStartStopSeries)this[2]; }
        }

        public Image2_5dPositionListSeries PositionList
        {
            get { return (Image2_5dPositionListSeries)this[3]; }
        }

        public Image2_5dOverTimeSeries OverTime
        {
            get { return (Image2_5dOverTimeSeries)this[4]; }
        }

        public Image2_5dSeries SelectedSeries
        {
            get
            {
                // Defaults through the setter rather than the field, so the first read also
                // subscribes to the series' changes and filters the document view.
                if ( this.selectedSeries == null )
                {
                    this.SelectedSeries = this.TurnAroundX;
                }
                return this.selectedSeries;
            }
            set
            {
                Image2_5dSeries oldValue = this.selectedSeries;
                Image2_5dSeries newValue = value;

                // Assigning the series that is already selected does nothing, so the change
                // handler is never attached twice.
                if ( oldValue != newValue )
                {
                    this.selectedSeries = newValue;
                    this.OnPropertyChanged( "SelectedSeries" );

                    // CurrentRotationSeries is updated before OnSelectedSeriesChanged runs,
                    // because FilterDocumentsView chooses the rotation filter only when
                    // SelectedSeries equals CurrentRotationSeries.
                    var rotationSeries = newValue as Image2_5dRotationSeries;
                    if ( rotationSeries != null )
                    {
                        this.CurrentRotationSeries = rotationSeries;
                    }

                    this.OnSelectedSeriesChanged( oldValue, newValue );
                }
            }
        }

        public Image2_5dSeriesDocument SelectedDocument
        {
            get { return this.document; }
            set
            {
                Image2_5dSeriesDocument oldValue = this.SelectedDocument;
                Image2_5dSeriesDocument newValue = value;

                if ( oldValue != newValue )
                {
                    // CanNew depends on SelectedSeries, which OnSelectedDocumentChanged may
                    // switch, so its value is captured before the change and compared afterwards.
                    var oldCanNew = this.CanNew;

                    this.document = newValue;

                    // Runs before the SelectedDocument notification, so listeners already see the
                    // series loaded from the new document.
                    this.OnSelectedDocumentChanged( oldValue, newValue );
                    this.OnPropertyChanged( "SelectedDocument" );

                    // XOR is true only when exactly one of the two values is true, so CanNew is
                    // raised only when it actually flipped.
                    if ( this.CanNew ^ oldCanNew )
                    {
                        this.OnPropertyChanged( "CanNew" );
                    }
                }
            }
        }

        public Image2_5dSeriesDocumentCollection Documents
        {
            get { return this.documents; }
        }

        public ICollectionView DocumentsView
        {
            get
            {
                if ( this.documentsView == null )
                {
                    // The field is assigned before FilterDocumentsView runs, because that method
                    // reads DocumentsView itself; calling it first would enter this branch again.
                    this.documentsView = new CollectionViewSource { Source = this.Documents };
                    this.FilterDocumentsView();
                }
                return this.documentsView.View;
            }
        }

        public Image2_5dRotationSeries CurrentRotationSeries
        {
            // Falls back to TurnAroundX until a rotation series has been selected; the value
            // changes only through the SelectedSeries setter.
            get { return this.rotationSeries ?? this.TurnAroundX; }
            private set
            {
                Image2_5dRotationSeries oldValue = this.CurrentRotationSeries;
                Image2_5dRotationSeries newValue = value;

                if ( oldValue != newValue )
                {
                    this.rotationSeries = newValue;
                    this.OnPropertyChanged( "CurrentRotationSeries" );
                }
            }
        }

        public bool CanDelete
        {
            get { return this.SelectedDocument != null; }
        }

        public bool CanNew
        {
            get { return this.SelectedSeries != null && this.Documents.FolderExists; }
        }

        public bool CanSave
        {
            // Saving in place needs a selected document that already has a file, a selected
            // series, edits made since the document was selected, and an existing folder.
            get { return this.SelectedDocument != null && this.SelectedDocument.FileInfo != null && this.SelectedSeries != null && this.IsSelectedDocumentModified && this.Documents.FolderExists; }
        }

        public bool CanSaveAs
        {
            get { return this.SelectedSeries != null && this.Documents.FolderExists; }
        }

        public bool CanImport
        {
            get { return this.Documents.FolderExists; }
        }

        public bool CanExport
        {
            get { return this.SelectedSeries != null; }
        }

        [SuppressMessage( "Microsoft.Performance", "CA1821:RemoveEmptyFinalizers", Justification = "Thats sense and nonsense for me..." )]
        private bool IsSelectedDocumentModified { get; set; }

        #endregion properties

        #region methods

        public Image2_5dRotationSeries GetRotationSeries( ImagePlane plane )
        {
            // Maps the plane to its orthogonal axis and then selects the turn-around series for
            // that axis.
            return this.GetRotationSeries( plane.GetOrthogonalAxis() );
        }

        public Image2_5dRotationSeries GetRotationSeries( ImageDimension axis )
        {
            // X gives TurnAroundX, Y and Z both give TurnAroundZ, and any other value throws
            // ArgumentException.
            switch ( axis )
            {
                case ImageDimension.X:
                    return this.TurnAroundX;
                case ImageDimension.Y:
                    return this.TurnAroundZ;
                case ImageDimension.Z:
                    return this.TurnAroundZ;
                default:
                    throw new ArgumentException( "Axis must be one of X, Y, Z.", "axis" );
            }
        }

        public void WriteElement( XmlWriter writer )
        {
            if ( writer == null )
            {
                throw new ArgumentNullException( "writer" );
            }

            // Opens a RenderSeries element in the series namespace, lets WriteXml fill it and then
            // closes it; a null writer throws.
            writer.WriteStartElement( XmlElementName, SeriesXmlNamespace );
            this.WriteXml( writer );
            writer.WriteEndElement();
        }

        XmlSchema IXmlSerializable.GetSchema()
        {
            // Returns null, which is the usual IXmlSerializable result when no schema is supplied
            // this way.
            return null;
        }

        public void ReadXml( XmlReader reader )
        {
            if ( reader == null )
            {
                throw new ArgumentNullException( "reader" );
            }

            // The element name is remembered so the loop stops at the matching end tag; an empty
            // element is consumed and changes nothing.
            var end = reader.Name;
            if ( reader.IsEmptyElement )
            {
                reader.Read();
                return;
            }

            reader.Read();
            reader.MoveToContent();
            while ( reader.Name != end && !reader.EOF )
            {
                // A rotation entry is applied only when its InvariantPlane attribute parses to XY,
                // XZ or ZY; it goes through GetRotationSeries, so it ends up in TurnAroundX or
                // TurnAroundZ depending on the plane's orthogonal axis.
                if ( reader.IsStartElement( "RotationSeries", SeriesXmlNamespace ) )
                {
                    var planeText = reader.GetAttribute( "InvariantPlane" );
                    ImagePlane plane;
                    if ( planeText != null && Enum.TryParse( planeText, out plane ) )
                    {
                        switch ( plane )
                        {
                            case ImagePlane.XY:
                            case ImagePlane.XZ:
                            case ImagePlane.YZ:
                                this.GetRotationSeries( plane ).ReadXml( reader );
                                break;
                            default:
                                // Entries that cannot be used are skipped whole with ReadOuterXml,
                                // so the loop always moves past them.
                                reader.ReadOuterXml();
                                break;
                        }
                    }
                    else
                    {
                        reader.ReadOuterXml();
                    }
                }
                else if ( reader.IsStartElement( "PositionListSeries", SeriesXmlNamespace ) )
                {
                    this.PositionList.ReadXml( reader );
                }
                else
                {
                    // Every other child element is skipped whole, and the series it belongs to is
                    // left unchanged.
                    reader.ReadOuterXml();
                }

                // Skips whitespace and comments so that the Name check sees the next element or
                // the end tag.
                reader.MoveToContent();
            }
            reader.ReadEndElement();
        }

        public void WriteXml( XmlWriter writer )
        {
            if ( writer == null )
            {
                throw new ArgumentNullException( "writer" );
            }

            // Each of the five series writes its own element, in list order.
            foreach ( var series in this )
            {
                series.WriteElement( writer );
            }
        }

        public void LoadFromXml( Zenlelio.Micro.IXStorage st )
        {
            // Passes the storage element to the element-based reader; it must be an XElement.
            this.ReadFromElement( st.StorageElement as System.Xml.Linq.XElement );
        }

        public void SaveToXml( Zenlelio.Micro.IXStorage st )
        {
            this.WriteToElement( st.StorageElement as System.Xml.Linq.XElement );
        }

        public bool CanRename( object newName )
        {
            // False when no document is selected; otherwise the selected document decides.
            return this.SelectedDocument != null && this.SelectedDocument.CanRename( newName );
        }

        public void Rename( string newName )
        {
            // Does nothing when CanRename is false.
            if ( this.CanRename( newName ) )
            {
                this.SelectedDocument.Rename( newName );
            }
        }

        public void Delete()
        {
            // The entry is removed from the list only when the document reports that its own
            // Delete succeeded; the selection is cleared first, which also resets the modified
            // flag.
            if ( this.CanDelete && this.SelectedDocument.Delete() )
            {
                var toDelete = this.SelectedDocument;
                this.SelectedDocument = null;
                this.Documents.Remove( toDelete );
            }
        }

        public void New()
        {
            var series = this.SelectedSeries;
            if ( !this.CanNew )
            {
                return;
            }

            // The file name comes from the series' string form, with forbidden characters replaced
            // by spaces.
            var name = series.ToString();
            name = Regex.Replace( name, FilenameForbidden, " " );

            var folder = this.Documents.Folder;
            var path = Path.Combine( folder, name + ".czsht" );
            // Adds a counter until the name is free: if Foo.czsht exists, Foo 1.czsht is tried
            // next, then Foo 2.czsht, and so on.
            var i = 1;
            while ( File.Exists( path ) )
            {
                path = Path.Combine( folder, name + " " + i + ".czsht" );
                ++i;
            }

            // The path is rooted, so SaveAs uses it as given.
            this.SaveAs( path );
        }

        public void Save()
        {
            if ( this.CanSave )
            {
                // Stores a clone rather than the live series, so later edits do not reach the
                // document until the next save.
                this.SelectedDocument.Series = this.SelectedSeries.Clone();
                this.SelectedDocument.SaveAs( this.SelectedDocument.FileInfo.FullName );
                this.SelectedDocument.Open( this.SelectedDocument.FileInfo.FullName );
            }
        }

        public void SaveAs( string name )
        {
            // A name that is empty or only whitespace also throws ArgumentNullException, even
            // though it is not null.
            if ( string.IsNullOrWhiteSpace( name ) )
            {
                throw new ArgumentNullException( "name" );
            }

            if ( !this.CanSaveAs )
            {
                return;
            }

            var fileName = name;
            // A name without a root is placed in the series folder with the .czsht extension, so
            // "Zoom in" becomes "<folder>\Zoom in.czsht"; rooted paths are kept as given.
            if ( !Path.IsPathRooted( fileName ) )
            {
                fileName = Path.Combine( this.Documents.Folder, fileName + ".czsht" );
            }
            fileName = Path.GetFullPath( fileName );
            // Both sides are normalised with GetFullPath, so an existing document matches even
            // when its path is written differently; a matching document is overwritten rather than
            // added a second time.
            var document = this.Documents.FirstOrDefault( d => d.FileInfo != null && d.FileInfo.FullName != null && Path.GetFullPath( d.FileInfo.FullName ) == fileName );
            var isNew = document == null;
            if ( isNew )
            {
                document = new Image2_5dSeriesDocument( this.SelectedSeries.Clone() );
            }
            else
            {
                document.Series = this.SelectedSeries.Clone();
            }
            // The document is saved and opened before it is added, so it joins the collection only
            // after its file has been written.
            document.SaveAs( fileName );
            document.Open( fileName );
            if ( isNew )
            {
                this.Documents.Add( document );
            }
            // Selecting it copies its series back into the fixed series and clears the modified
            // flag.
            this.SelectedDocument = document;
        }

        public void Import()
        {
            if ( !this.CanImport )
            {
                return;
            }

            var imported = Image2_5dSeriesDocument.Import( this.Documents.Folder );
            // A null result, a missing series or a missing file means nothing was imported, and
            // the selection stays as it was.
            if ( ( imported == null ) || ( imported.Series == null ) || ( imported.FileInfo == null ) )
            {
                return;
            }

            // Reloads the folder and selects the collection's own entry for the imported path, not
            // the object that Import returned.
            this.Documents.Refresh();
            this.SelectedDocument = this.Documents.FirstOrDefault( d => d.FileInfo != null && d.FileInfo.FullName != null && Path.GetFullPath( d.FileInfo.FullName ) == Path.GetFullPath( imported.FileInfo.FullName ) );
        }

        public void Export()
        {
            if ( !this.CanExport )
            {
                return;
            }

            // A selected document is saved first, which writes only when CanSave holds; otherwise
            // a new document holding a clone is written to a temporary file before it is exported.
            var document = this.SelectedDocument;
            string tmpExportFileName = null;
            if ( document != null )
            {
                this.Save();
            }
            else
            {
                document = new Image2_5dSeriesDocument {Series = this.SelectedSeries.Clone()};
                tmpExportFileName = Path.GetTempFileName();
                document.SaveAs( tmpExportFileName );
            }
            try
            {
                document.Export();
            }
            finally
            {
                if ( tmpExportFileName != null )
                {
                    File.Delete( tmpExportFileName );
                }
            }
        }

        protected virtual void OnSelectedDocumentChanged( Image2_5dSeriesDocument oldValue, Image2_5dSeriesDocument newValue )
        {
            // When the new document is null or has no series, no series is selected and only the
            // modified flag is reset.
            if ( newValue != null && newValue.Series != null )
            {
                var updateSeries = false;
                var importedSeries = newValue.Series;

                // The type of the document's series decides which fixed series is selected; a
                // rotation series goes to the turn-around series for its axis.
                if ( newValue.Series is Image2_5dPositionListSeries )
                {
                    this.SelectedSeries = this.PositionList;
                    updateSeries = true;
                }
                else if ( newValue.Series is Image2_5dStartStopSeries )
                {
                    this.SelectedSeries = this.StartStop;
                    updateSeries = true;
                }
                else if ( newValue.Series is Image2_5dOverTimeSeries )
                {
                    this.SelectedSeries = this.OverTime;
                    updateSeries = true;
                }
                else if ( newValue.Series is Image2_5dRotationSeries )
                {
                    var series = (Image2_5dRotationSeries)newValue.Series;
                    this.SelectedSeries = this.GetRotationSeries( series.Axis );
                    updateSeries = true;
                }

                var selectedSeries = this.SelectedSeries;
                // The stored settings are copied only when a series was matched and the document's
                // series is not the same object as the selected one.
                if ( updateSeries && importedSeries != null && selectedSeries != null && importedSeries != selectedSeries )
                {
                    // Copies through XML; the Name attribute is removed so the fixed series keeps
                    // its own name.
                    var doc = importedSeries.CreateDocument();
                    var attr = doc.Root.Attribute( "Name" );
                    if ( attr != null )
                    {
                        attr.Remove();
                    }
                    using ( var reader = doc.CreateReader() )
                    {
                        reader.MoveToContent();
                        selectedSeries.ReadXml( reader );
                    }
                }
            }
            // Reset last, because reading into the selected series raises its property changes,
            // and these set the flag through OnSelectedSeriesPropertyChanged.
            this.IsSelectedDocumentModified = false;
        }

        protected virtual void OnSelectedSeriesChanged( Image2_5dSeries oldValue, Image2_5dSeries newValue )
        {
            // Reloads and refilters the documents for the new series, then moves the change
            // subscription from the old series to the new one.
            this.FilterDocumentsView();

            if ( oldValue != null )
            {
                oldValue.PropertyChanged -= this.OnSelectedSeriesPropertyChanged;
            }

            if ( newValue != null )
            {
                newValue.PropertyChanged += this.OnSelectedSeriesPropertyChanged;
            }
        }

        protected void OnPropertyChanged( string propertyName )
        {
            if ( this.PropertyChanged != null )
            {
                this.PropertyChanged( this, new PropertyChangedEventArgs( propertyName ) );
            }
        }

        private static IList<Image2_5dSeries> CreateContent()
        {
            // The five fixed series; TurnAroundX through OverTime read them by their position in
            // this list.
            return new List<Image2_5dSeries>
            {
                new Image2_5dRotationSeries( "TurnAroundX", ImageDimension.X ),
                new Image2_5dRotationSeries( "TurnAroundZ", ImageDimension.Z ),
                new Image2_5dStartStopSeries( "Start/Stop" ),
                new Image2_5dPositionListSeries( "PositionList" ),
                new Image2_5dOverTimeSeries( "OverTime" ),
            };
        }

        private static bool IsRotationSeries( ImagePlane invariantPlane, object document )
        {
            // Filter predicate: it returns true only for a document whose series is a rotation
            // series with the given invariant plane.
            var result = false;
            var doc = document as Image2_5dSeriesDocument;
            if ( document != null )
            {
                var series = doc.Series as Image2_5dRotationSeries;
                result = series != null && series.InvariantPlane == invariantPlane;
            }
            return result;
        }

        private void OnSelectedSeriesPropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            this.IsSelectedDocumentModified = true;
        }

        private void FilterDocumentsView()
        {
            // Refreshes the documents from disk first; if the folder is missing, they are left as
            // they were.
            try
            {
                this.Documents.Refresh();
            }
            catch ( IOException )
            {
                // do nothing if the underlying directory does not exist
            }

            var view = this.DocumentsView;
            if ( this.SelectedSeries == null )
            {
                view.Filter = null;
            }
            else if ( this.SelectedSeries == this.PositionList )
            {
                // Each type filter keeps only the documents whose series has the same type as the
                // selected fixed series.
                view.Filter = series => { var doc = series as Image2_5dSeriesDocument; return doc != null && doc.Series is Image2_5dPositionListSeries; };
            }
            else if ( this.SelectedSeries == this.StartStop )
            {
                view.Filter = series => { var doc = series as Image2_5dSeriesDocument; return doc != null && doc.Series is Image2_5dStartStopSeries; };
            }
            else if ( this.SelectedSeries == this.OverTime )
            {
                view.Filter = series => { var doc = series as Image2_5dSeriesDocument; return doc != null && doc.Series is Image2_5dOverTimeSeries; };
            }
            else if ( this.SelectedSeries == this.CurrentRotationSeries )
            {
                // The lambda reads CurrentRotationSeries each time it runs, so it always filters
                // by the current rotation plane.
                view.Filter = series => IsRotationSeries( this.CurrentRotationSeries.InvariantPlane, series );
            }
        }

        #endregion methods
    }
}
