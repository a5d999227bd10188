/*
 * Holds five fixed render series (three axis rotations, a start/stop blend and a position list),
 * which are reached by index, and tracks which series is selected and which saved document backs
 * it. Selecting a document copies that document's series into the matching built-in slot through
 * an XML round trip. Selecting a series refilters the document view to documents of the same kind
 * and subscribes to the series' changes, so that edits mark the document modified. The Can*
 * properties gate the document commands, which write files through SaveAs using a cloned series.
 * The fixed resolution is pushed to every series whenever the size or its on/off flag changes.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Collections;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Media3D;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Zenlelio.Micro;
using Zenlelio.Micro.GUI;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Application;
using CyriTix.View;


namespace CyriTix.ViewModels
{
	/// <summary>
	/// Represents the collection of view series available for 3D image rendering.
	/// </summary>
	[XmlRoot(Namespace = "http://www.zenlelio.de/micro/imaging/view/3D/2011", ElementName = XmlElementName)]
	public class Render3dSeriesCollection : ReadOnlyCollection<Render3dSeries>, IXmlSerializableElement, IXmlSerializable, IXPersistable, INotifyPropertyChanged
	{
		/// <summary>
		/// Shared by the XmlRoot attribute and WriteElement, so both use the same element name.
		/// </summary>
		internal const string XmlElementName = "RenderSeries";
		/// <summary>
		/// Never null once constructed, because the protected constructor rejects null.
		/// </summary>
		private readonly Render3dSeriesDocumentCollection documents;
		/// <summary>
		/// Null only until SelectedSeries is first read; the getter then selects TurnAroundX
		/// through the setter.
		/// </summary>
		private Render3dSeries selectedSeries;
		/// <summary>
		/// Holds the last rotation series that was selected; while it is null,
		/// CurrentRotationSeries falls back to TurnAroundX.
		/// </summary>
		private Render3dRotationSeries rotationSeries;
		private Render3dSeriesDocument document;
		/// <summary>
		/// Created lazily by DocumentsView on its first access.
		/// </summary>
		private CollectionViewSource documentsView;
		private bool hasFixedResolution;
		/// <summary>
		/// Kept even while HasFixedResolution is false, so switching the flag back on restores the
		/// last size instead of a default.
		/// </summary>
		private Size fixedResolution = new Size(720, 576);


		/// <summary>
		/// Initializes a new instance of the <see cref="Render3dSeriesCollection"/> class.
		/// </summary>
		public Render3dSeriesCollection() :
			this((Zenlelio.Micro.ApplicationDocumentManager.Instance.Categories[Zenlelio.Micro.Application.DocumentCategories.Render3dSeries] as Render3dSeriesDocumentCollection) ?? new Render3dSeriesDocumentCollection())
		{
			try
			{
				// Only IOException is caught here; any other exception from Refresh leaves the
				// constructor.
				Documents.Refresh();
			}
			catch (IOException)
			{
				// The folder may be unavailable or not present or anything else. No need to scream now,
				// because it will scream later in one of the "Save" or "SaveAs" methods.
			}
		}


		/// <summary>
		/// Initializes a new instance of the <see cref="Render3dSeriesCollection"/> class.
		/// </summary>
		protected Render3dSeriesCollection(Render3dSeriesDocumentCollection documents) :
			base(CreateContent())
		{
			// base(CreateContent()) has already built the five series before this check, so the
			// index-based properties below are valid from construction.
			if (documents == null)
				throw new ArgumentNullException("documents");
			this.documents = documents;
		}


		#region Properties

		/// <summary>
		/// Gets the <see cref="Render3dSeries"/> which is used to define options for turning around the X axis.
		/// </summary>
		/// <value>The <see cref="Render3dSeries"/> which is used to define options for turning around the X axis.</value>
		[NotNull]
		public Render3dRotationSeries TurnAroundX
		{
			// Indexes 0 to 4 follow the order of the list in CreateContent; reordering that list
			// makes these casts throw InvalidCastException.
			get { return (Render3dRotationSeries)this[0]; }
		}


		/// <summary>
		/// Gets the <see cref="Render3dSeries"/> which is used to define options for turning around the Y axis.
		/// </summary>
		/// <value>The <see cref="Render3dSeries"/> which is used to define options for turning around the Y axis.</value>
		[NotNull]
		public Render3dRotationSeries TurnAroundY
		{
			get { return (Render3dRotationSeries)this[1]; }
		}


		/// <summary>
		/// Gets the <see cref="Render3dSeries"/> which is used to define options for turning around the Z axis.
		/// </summary>
		/// <value>The <see cref="Render3dSeries"/> which is used to define options for turning around the Z axis.</value>
		[NotNull]
		public Render3dRotationSeries TurnAroundZ
		{
			get { return (Render3dRotationSeries)this[2]; }
		}


		/// <summary>
		/// Gets the <see cref="Render3dSeries"/> which is used to define options for a start/stop view series.
		/// </summary>
		/// <value>The <see cref="Render3dSeries"/> which is used to define options for a start/stop view series.</value>
		[NotNull]
		public Render3dStartStopSeries StartStop
		{
			get { return (Render3dStartStopSeries)this[3]; }
		}


		/// <summary>
		/// Gets the <see cref="Render3dSeries"/> which is used to define options for a position list view series.
		/// </summary>
		/// <value>The <see cref="Render3dSeries"/> which is used to define options for a position list view series.</value>
		[NotNull]
		public Render3dPositionListSeries PositionList
		{
			get { return (Render3dPositionListSeries)this[4]; }
		}


		/// <summary>
		/// Gets or sets the rotation series to use.
		/// </summary>
		/// <value>The rotation series to use.</value>
		[NotNull]
		public Render3dSeries SelectedSeries
		{
			get
			{
				// The lazy default goes through the setter, so even the first read raises the
				// change notification, updates CurrentRotationSeries and subscribes to the series;
				// the getter therefore never returns null.
				if (selectedSeries == null)
					SelectedSeries = TurnAroundX;
				return selectedSeries;
			}
			set
			{
				Render3dSeries oldValue = selectedSeries;
				Render3dSeries newValue = value;
				// This is a reference comparison, so assigning the already selected series does
				// nothing.
				if (oldValue != newValue)
				{
					selectedSeries = newValue;
					OnPropertyChanged("SelectedSeries");

					// Selecting StartStop or PositionList leaves CurrentRotationSeries at the last
					// rotation series chosen.
					Render3dRotationSeries rotationSeries = newValue as Render3dRotationSeries;
					if (rotationSeries != null)
						CurrentRotationSeries = rotationSeries;

					// This runs after CurrentRotationSeries is updated, because
					// FilterDocumentsView compares SelectedSeries with it to pick the rotation
					// filter.
					OnSelectedSeriesChanged(oldValue, newValue);
				}
			}
		}
		/// <summary>
		/// Gets or sets the currently selected <see cref="Render3dSeriesDocument"/>.
		/// </summary>
		/// <value>The currently selected <see cref="Render3dSeriesDocument"/>, or <b>null</b>, if no <see cref="Render3dSeriesDocument"/> is currently selected.</value>
		[CanBeNull]
		public Render3dSeriesDocument SelectedDocument
		{
			get
			{
				return document;
			}
			set
			{
				Render3dSeriesDocument oldValue = SelectedDocument;
				Render3dSeriesDocument newValue = value;
				if (oldValue != newValue)
				{
					// CanNew is captured before the change because OnSelectedDocumentChanged may
					// switch SelectedSeries; CanNew is raised only if its value differs
					// afterwards.
					bool nowCanNew = CanNew;

					document = newValue;
					// This runs before the SelectedDocument notification, so listeners already see
					// the copied series values and the cleared modified flag.
					OnSelectedDocumentChanged(oldValue, newValue);
					OnPropertyChanged("SelectedDocument");
					if (CanNew != nowCanNew)
						OnPropertyChanged("CanNew");
				}
			}
		}


		/// <summary>
		/// Gets the <see cref="Render3dSeries"/> which are available.
		/// </summary>
		/// <value>The <see cref="Render3dSeries"/> which are available.</value>
		[NotNull]
		public Render3dSeriesDocumentCollection Documents
		{
			get { return documents; }
		}


		/// <summary>
		/// Gets a filtered view of the <see cref="Documents"/>.
		/// </summary>
		/// <value>A collection view for the <see cref="Documents"/>.</value>
		public ICollectionView DocumentsView
		{
			get
			{
				// documentsView is assigned before FilterDocumentsView runs, because that method
				// reads DocumentsView again and would otherwise recurse.
				if (documentsView == null)
				{
					documentsView = new CollectionViewSource();
					documentsView.Source = Documents;
					FilterDocumentsView();
				}
				return documentsView.View;
			}
		}


		/// <summary>
		/// Gets or sets the currently visible rotation series.
		/// </summary>
		/// <value>The currently visible rotation series.</value>
		[NotNull]
		public Render3dRotationSeries CurrentRotationSeries
		{
			get
			{
				// Never null; TurnAroundX is returned until a rotation series has been selected.
				return rotationSeries ?? TurnAroundX;
			}
			// This setter is only called from the SelectedSeries setter.
			private set
			{
				Render3dRotationSeries oldValue = CurrentRotationSeries;
				Render3dRotationSeries newValue = value;
				if (oldValue != newValue)
				{
					rotationSeries = newValue;
					OnPropertyChanged("CurrentRotationSeries");
				}
			}
		}


		/// <summary>
		/// Gets or sets the fixed width to render with.
		/// </summary>
		/// <value>The fixed width to render with.</value>
		public double FixedWidth
		{
			get
			{
				return fixedResolution.Width;
			}
			set
			{
				double oldValue = FixedWidth;
				double newValue = value;
				if (oldValue != newValue)
				{
					// Size is a value type, so a new one is built that keeps the other dimension;
					// a negative value makes the Size constructor throw ArgumentException.
					fixedResolution = new Size(newValue, FixedHeight);
					OnPropertyChanged("FixedWidth");
					// Pushes the new size to every series, but only as a non-null value while
					// HasFixedResolution is true.
					UpdateSeriesResolution();
				}
			}
		}


		/// <summary>
		/// Gets or sets the fixed height to render with.
		/// </summary>
		/// <value>The fixed height to render with.</value>
		public double FixedHeight
		{
			get
			{
				return fixedResolution.Height;
			}
			set
			{
				double oldValue = FixedHeight;
				double newValue = value;
				if (oldValue != newValue)
				{
					fixedResolution = new Size(FixedWidth, newValue);
					OnPropertyChanged("FixedHeight");
					UpdateSeriesResolution();
				}
			}
		}


		/// <summary>
		/// Gets or sets a value indicating whether the <see cref="Render3dSeries"/> should be rendered with the given fixed width and height.
		/// </summary>
		/// <value><b>true</b> if the <see cref="Render3dSeries"/> should be rendered with the given fixed width and height; otherwise, <b>false</b>.</value>
		public bool HasFixedResolution
		{
			get
			{
				return hasFixedResolution;
			}
			set
			{
				bool oldValue = HasFixedResolution;
				bool newValue = value;
				if (oldValue != newValue)
				{
					hasFixedResolution = newValue;
					OnPropertyChanged("HasFixedResolution");
					// Turning the flag off pushes null to every series; turning it on pushes the
					// stored size.
					UpdateSeriesResolution();
				}
			}
		}


		/// <summary>
		/// Gets a value indicating whether the selected <see cref="Render3dSeriesDocument"/> can be deleted.
		/// </summary>
		/// <value><b>true</b> if the selected <see cref="Render3dSeriesDocument"/> can be deleted; otherwise, <b>false</b>.</value>
		public bool CanDelete
		{
			get
			{
				// Only the selection is checked here; Delete still needs the document's own Delete
				// to succeed before anything is removed.
				return SelectedDocument != null;
			}
		}


		/// <summary>
		/// Gets a value indicating whether a new <see cref="Render3dSeries"/> can be created from the currently selected
		/// <see cref="Render3dSeries"/> in the <see cref="Documents"/> folder.
		/// </summary>
		/// <value>
		/// <b>true</b> if a new <see cref="Render3dSeriesDocument"/> can be created from the currently selected
		/// <see cref="Render3dSeries"/> in the folder; otherwise, <b>false</b>.
		/// </value>
		public bool CanNew
		{
			get
			{
				return SelectedSeries != null && Documents.FolderExists;
			}
		}


		/// <summary>
		/// Gets a value indicating whether the current <see cref="Render3dSeries"/> can be saved.
		/// </summary>
		/// <value><b>true</b> if the current <see cref="Render3dSeries"/> can be saved; otherwise, <b>false</b>.</value>
		public bool CanSave
		{
			get
			{
				// Requires a document already backed by a file and edits made since it was
				// selected; the FileInfo path is reused as the target.
				return SelectedDocument != null && SelectedDocument.FileInfo != null && SelectedSeries != null && IsSelectedDocumentModified && Documents.FolderExists;
			}
		}


		/// <summary>
		/// Gets a value indicating whether the current <see cref="Render3dSeries"/> can be saved at a new location.
		/// </summary>
		/// <value><b>true</b> if the current <see cref="Render3dSeries"/> can be saved at a new location; otherwise, <b>false</b>.</value>
		public bool CanSaveAs
		{
			get
			{
				// No selected document is needed, because SaveAs can create a new document.
				return SelectedSeries != null && Documents.FolderExists;
			}
		}


		/// <summary>
		/// Gets a value indicating whether a <see cref="Render3dSeries"/> can be imported from file system.
		/// </summary>
		/// <value><b>true</b> if a <see cref="Render3dSeries"/> can be imported; otherwise, <b>false</b>.</value>
		public bool CanImport
		{
			get
			{
				return Documents.FolderExists;
			}
		}


		/// <summary>
		/// Gets a value indicating whether a <see cref="Render3dSeries"/> can be exported.
		/// </summary>
		/// <value><b>true</b> if a <see cref="Render3dSeries"/> can be exported; otherwise, <b>false</b>.</value>
		public bool CanExport
		{
			get
			{
				return SelectedSeries != null;
			}
		}


		/// <summary>
		/// Set by OnSelectedSeriesPropertyChanged for any change except FixedResolution, and
		/// cleared every time the selected document changes.
		/// </summary>
		private bool IsSelectedDocumentModified
		{
			get;
			set;
		}
		#endregion Properties


		#region Methods
		/// <summary>
		/// Returns the corresponding rotation series based on the invariant plane.
		/// </summary>
		/// <param name="plane">The invariant plane.</param>
		/// <returns>The rotation series.</returns>
		[NotNull]
		public Render3dRotationSeries GetRotationSeries(ImagePlane plane)
		{
			// Maps the plane to its orthogonal axis and delegates; an axis other than X, Y or Z
			// throws ArgumentException there.
			return GetRotationSeries(Render3dExtensions.GetOrthogonalAxis(plane));
		}


		/// <summary>
		/// Returns the corresponding rotation series based on the rotation axis.
		/// </summary>
		/// <param name="axis">The rotation axis.</param>
		/// <returns>The rotation series.</returns>
		[NotNull]
		public Render3dRotationSeries GetRotationSeries(ImageDimension axis)
		{
			switch (axis)
			{
				case ImageDimension.X:
					return TurnAroundX;
				case ImageDimension.Y:
					return TurnAroundY;
				case ImageDimension.Z:
					return TurnAroundZ;
				default:
					throw new ArgumentException(@"Axis must be one of X, Y, Z.", "axis");
			}
		}


		/// <summary>
		/// Writes the current object to the specified <see cref="XmlWriter"/>.
		/// </summary>
		/// <param name="writer">The <see cref="XmlWriter"/>.</param>
		public void WriteElement(XmlWriter writer)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");
			writer.WriteStartElement(XmlElementName, "http://www.zenlelio.de/micro/imaging/view/3D/2011");
			WriteXml(writer);
			writer.WriteEndElement();
		}


		/// <summary>
		/// Returning null is allowed by IXmlSerializable, which means no schema is supplied.
		/// </summary>
		XmlSchema IXmlSerializable.GetSchema()
		{
			return null;
		}


		/// <summary>
		/// Reads an object from the specified <see cref="XmlReader"/> and metamorphoses the current objects state into the state provided by the reader.
		/// </summary>
		/// <param name="reader">The <see cref="XmlReader"/>.</param>
		public void ReadXml(XmlReader reader)
		{
			if (reader == null)
				throw new ArgumentNullException("reader");
			// The name of the current element, used by the loop below to recognise that element's
			// end tag.
			string name = reader.Name;


			// ATTRIBUTE: Resolution
			// Not required attribute.
			string fixedResolutionValue = reader.GetAttribute("Resolution");
			// The text is parsed with the invariant SizeConverter, so "720,576" becomes Size(720,
			// 576). A missing attribute leaves HasFixedResolution as it was instead of turning it
			// off.
			if (!string.IsNullOrWhiteSpace(fixedResolutionValue))
			{
				SizeConverter convert = new SizeConverter();
				// The field is assigned directly, so no FixedWidth or FixedHeight notification is
				// raised here.
				fixedResolution = (Size)convert.ConvertFromInvariantString(fixedResolutionValue);
				HasFixedResolution = true;
			}


			// Abort if is empty.
			if (reader.IsEmptyElement)
			{
				// Consumes the empty element so the caller continues after it.
				reader.Read();
				return;
			}


			// APPROACH CHILD NODES
			reader.Read();
			reader.MoveToContent();
			// Loops until the reader reaches the end tag with the starting name or the input ends;
			// every branch must advance the reader, or the loop never ends.
			while (reader.Name != name && !reader.EOF)
			{
				if (reader.IsStartElement("RotationSeries", "http://www.zenlelio.de/micro/imaging/view/3D/2011"))
				{
					// PARSE ATTRIBUTE: InvariantPlane
					// Required attribute; more specific it is the identifier.
					string invariantPlaneValue = reader.GetAttribute("InvariantPlane");
					ImagePlane invariantPlane;
					// Enum.TryParse also accepts numeric text, even for values without a named
					// member, so the switch still limits reading to the three defined planes.
					if (invariantPlaneValue != null && Enum.TryParse(invariantPlaneValue, out invariantPlane))
					{
						switch (invariantPlane)
						{
							case ImagePlane.XY:
							case ImagePlane.XZ:
							case ImagePlane.YZ:
								// The element is read into the existing rotation series slot, so
								// the three instances and bindings to them are kept.
								GetRotationSeries(invariantPlane).ReadXml(reader);
								break;
							default:
								reader.ReadOuterXml();
								break;
						}
					}
					else
					{
						reader.ReadOuterXml();
					}
				}
				else if (reader.IsStartElement("PositionListSeries", "http://www.zenlelio.de/micro/imaging/view/3D/2011"))
				{
					PositionList.ReadXml(reader);
				}
				else if (reader.IsStartElement(Render3dStartStopSeries.XmlElementName, "http://www.zenlelio.de/micro/imaging/view/3D/2011"))
				{
					StartStop.ReadXml(reader);
				}
				else
				{
					// Any other element is skipped with all its children.
					reader.ReadOuterXml();
				}
				// Skips whitespace and comments so that the loop condition and IsStartElement see
				// the next element or end tag.
				reader.MoveToContent();
			}
			// Consumes the end tag of the outer element.
			reader.ReadEndElement();
		}


		/// <summary>
		/// Writes the current object to the specified <see cref="XmlWriter"/>.
		/// </summary>
		/// <param name="writer">The <see cref="XmlWriter"/>.</param>
		public void WriteXml(XmlWriter writer)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");
			// The attribute is written only while the flag is on, which matches ReadXml turning
			// the flag on only when it finds the attribute.
			if (HasFixedResolution)
			{
				writer.WriteAttributeString("Resolution", new SizeConverter().ConvertToInvariantString(fixedResolution));
			}
			// Series are written in their fixed index order, each inside its own element from
			// WriteElement.
			foreach (Render3dSeries s in this)
			{
				s.WriteElement(writer);
			}
		}


		/// <summary>
		/// Loads the state of this object from a storage.
		/// </summary>
		/// <param name="st">The storage.</param>
		public void LoadFromXml(IXStorage st)
		{
			this.ReadFromElement(st.StorageElement as XElement);
		}


		/// <summary>
		/// Saves the state of this object to a storage.
		/// </summary>
		/// <param name="st">The storage.</param>
		public void SaveToXml(IXStorage st)
		{
			this.WriteToElement(st.StorageElement as XElement);
		}
		#endregion Methods


		#region Document Handling
		/// <summary>
		/// Determines whether <see cref="SelectedDocument"/> can be renamed using the specified new name.
		/// </summary>
		/// <param name="newName">The new name.</param>
		/// <returns><b>true</b> if <see cref="SelectedDocument"/> can be renamed; otherwise, <b>false</b>.</returns>
		public bool CanRename(object newName)
		{
			// Takes an object so it can be used directly as a command predicate; the decision is
			// left to the document.
			return SelectedDocument != null && SelectedDocument.CanRename(newName);
		}


		/// <summary>
		/// Renames the <see cref="SelectedDocument"/> using the specified new name.
		/// </summary>
		/// <param name="newName">The new name.</param>
		public void Rename(string newName)
		{
			// When renaming is not allowed, nothing happens and no exception is raised.
			if (CanRename(newName))
				SelectedDocument.Rename(newName);
		}


		/// <summary>
		/// Deletes the <see cref="SelectedDocument"/>.
		/// </summary>
		public void Delete()
		{
			// The file is deleted first; only if that succeeds is the selection cleared and the
			// entry removed from Documents.
			if (CanDelete && SelectedDocument.Delete())
			{
				Render3dSeriesDocument current = SelectedDocument;
				// Clearing the selection before removal runs OnSelectedDocumentChanged with null,
				// which resets the modified flag while the document is still listed.
				SelectedDocument = null;
				Documents.Remove(current);
			}
		}


		/// <summary>
		/// Creates a new <see cref="Render3dSeriesDocument"/> from the <see cref="SelectedSeries"/> and saves it in a file at the folder defined <see cref="Documents"/>.
		/// </summary>
		public void New()
		{
			Render3dSeries series = SelectedSeries;
			if (CanNew)
			{
				// SaveAs treats a relative suggestion as a name inside Documents.Folder and
				// appends the .cz3drs extension.
				SaveAs(Documents.SuggestPath(series.ToString()));
			}
		}
		

		/// <summary>
		/// Saves the <see cref="SelectedDocument"/>.
		/// </summary>
		public void Save()
		{
			if (CanSave)
			{
				// A clone is stored, so later edits to the live series reach the document only on
				// the next save; the file is rewritten at its existing path.
				SelectedDocument.Series = SelectedSeries.Clone();
				SelectedDocument.SaveAs(SelectedDocument.FileInfo.FullName);
			}
		}


		/// <summary>
		/// Saves the <see cref="SelectedDocument"/> under the specified file name.
		/// </summary>
		/// <param name="name">The name of the output file - either relative or absolute.</param>
		public void SaveAs(string name)
		{
			// Whitespace-only names are rejected with ArgumentNullException as well.
			if (string.IsNullOrWhiteSpace(name))
				throw new ArgumentNullException("name");
			if (CanSaveAs)
			{


				string fileName = name;
				// For example, "Spin" becomes Path.Combine(Documents.Folder, "Spin.cz3drs"); a
				// rooted path is used as given, with no extension added.
				if (!Path.IsPathRooted(fileName))
				{
					fileName = Path.Combine(Documents.Folder, fileName + ".cz3drs");
				}
				// Normalising the path lets the ordinal string comparison below match existing
				// documents even when relative segments differ.
				fileName = Path.GetFullPath(fileName);
				// An existing document for the same file is overwritten in place instead of being
				// added a second time.
				Render3dSeriesDocument tempDocument = Documents.FirstOrDefault(
					d => d.FileInfo != null && Path.GetFullPath(d.FileInfo.FullName) == fileName);
				Render3dSeriesDocument doc = null;
				try
				{
					if (tempDocument == null)
					{
						doc = new Render3dSeriesDocument(SelectedSeries.Clone());
						tempDocument = doc;
					}
					else
					{
						tempDocument.Series = SelectedSeries.Clone();
					}
					tempDocument.SaveAs(fileName);
					// A new document joins Documents only after its file has been written.
					if (doc != null)
						Documents.Add(doc);
				}
				catch
				{
					// Only a document created by this call is disposed; an existing document is
					// left in the collection.
					if (doc != null)
						doc.Dispose();
					throw;
				}
				// Selecting the saved document copies its series back into the matching slot and
				// clears the modified flag.
				SelectedDocument = tempDocument;
				
			}
		}


		/// <summary>
		/// Imports a <see cref="Render3dSeries"/> from the file system.
		/// </summary>
		public void Import()
		{
			if (CanImport)
			{
				// The document is accepted only if it has both a series and a file. The list is
				// then reloaded from the folder and the entry with the same full path is selected,
				// or null if none matches.
				Render3dSeriesDocument doc = Render3dSeriesDocument.Import(Documents.Folder);
				if (doc != null && doc.Series != null && doc.FileInfo != null)
				{
					Documents.Refresh();
					SelectedDocument = Documents.FirstOrDefault(
						d => d.FileInfo != null && Path.GetFullPath(d.FileInfo.FullName) == Path.GetFullPath(doc.FileInfo.FullName));
				}
			}
		}


		/// <summary>
		/// Exports the current <see cref="SelectedSeries"/> to the file system.
		/// </summary>
		public void Export()
		{
			if (CanExport)
			{
				// With a selected document, Save runs first so the export carries the current
				// edits; Save does nothing unless CanSave is true.
				Render3dSeriesDocument tempDocument = SelectedDocument;
				if (tempDocument != null)
				{
					Save();
					tempDocument.Export();
				}
				else
				{
					// Without a selected document, a throwaway document is written to a new
					// temporary file, exported and then disposed, and the temporary file is deleted.
					using (tempDocument = new Render3dSeriesDocument())
					{
						tempDocument.Series = SelectedSeries.Clone();
						string fileName = Path.GetTempFileName();
						try
						{
							tempDocument.SaveAs(fileName);
							tempDocument.Export();
						}
						finally
						{
							File.Delete(fileName);
						}
					}
				}
			}
		}
		#endregion Document Handling


		#region Events
		/// <summary>
		/// Called when the selected document changes.
		/// </summary>
		/// <param name="oldValue">The old value.</param>
		/// <param name="newValue">The new value.</param>
		protected virtual void OnSelectedDocumentChanged(
			Render3dSeriesDocument oldValue,
			Render3dSeriesDocument newValue)
		{
			// The document's values are copied into the matching built-in series rather than
			// replacing it, so bindings to TurnAroundX and the other slots stay valid.
			if (newValue != null && newValue.Series != null)
			{
				Render3dSeries series = newValue.Series;
				Render3dSeries target = GetCorrespondingSeries(series);
				if (target != null)
				{
					// The target is selected before the copy, so the copy's change notifications
					// reach OnSelectedSeriesPropertyChanged and set the modified flag, which the
					// reset below clears again.
					SelectedSeries = target;
					CopySeries(series, target);
				}
			}
			// Runs for a null document too, so clearing the selection also clears the modified
			// flag.
			IsSelectedDocumentModified = false;
		}


		/// <summary>
		/// Called when the selected series changes.
		/// </summary>
		/// <param name="oldValue">The old value.</param>
		/// <param name="newValue">The new value.</param>
		protected virtual void OnSelectedSeriesChanged(Render3dSeries oldValue, Render3dSeries newValue)
		{
			// The filter follows the new selection, and the PropertyChanged subscription moves
			// from the old series to the new one so only the selected series marks the document
			// modified.
			FilterDocumentsView();
			if (oldValue != null)
				oldValue.PropertyChanged -= OnSelectedSeriesPropertyChanged;
			if (newValue != null)
				newValue.PropertyChanged += OnSelectedSeriesPropertyChanged;
		}


		/// <summary>
		/// Occurs when a property value changes.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;


		/// <summary>
		/// Raises the <see cref="E:PropertyChanged"/> event.
		/// </summary>
		/// <param name="propertyName">Name of the property.</param>
		protected void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion Events


		#region Helper
		private static IList<Render3dSeries> CreateContent()
		{
			// The order here defines the indexes 0 to 4 read by TurnAroundX, TurnAroundY,
			// TurnAroundZ, StartStop and PositionList.
			return new List<Render3dSeries>()
			{
				new Render3dRotationSeries("TurnAroundX", ImageDimension.X),
				new Render3dRotationSeries("TurnAroundY", ImageDimension.Y),
				new Render3dRotationSeries("TurnAroundZ", ImageDimension.Z),
				new Render3dStartStopSeries("Start/Stop"),
				new Render3dPositionListSeries("PositionList"),
			};
		}


		private static bool IsRotationSeries(ImagePlane invariantPlane, object document)
		{
			// Returns false for objects that are not documents and for documents without a
			// rotation series.
			bool result = false;
			Render3dSeriesDocument current = document as Render3dSeriesDocument;
			if (current != null)
			{
				Render3dRotationSeries series = current.Series as Render3dRotationSeries;
				result = series != null && series.InvariantPlane == invariantPlane;
			}
			return result;
		}


		private static void CopySeries(Render3dSeries source, Render3dSeries target)
		{
			if (source == null)
				throw new ArgumentNullException("source");
			if (target == null)
				throw new ArgumentNullException("target");

			XDocument doc = Render3dExtensions.CreateDocument(source);
			// Removing the Name attribute keeps it out of what the target reads, so the built-in
			// series keeps its own name.
			XAttribute attr = doc.Root.Attribute("Name");
			if (attr != null)
				attr.Remove();

			using (XmlReader reader = doc.CreateReader())
			{
				// Positions the reader on the root element, which ReadXml expects.
				reader.MoveToContent();
				target.ReadXml(reader);
			}
		}


		private Render3dSeries GetCorrespondingSeries(Render3dSeries sourceSeries)
		{
			Render3dSeries result;
			// The source is matched by type, and a rotation series by its axis; any other type
			// returns null, and the caller then leaves the selection alone.
			if (sourceSeries is Render3dPositionListSeries)
			{
				result = PositionList;
			}
			else if (sourceSeries is Render3dStartStopSeries)
			{
				result = StartStop;
			}
			else
			{
				Render3dRotationSeries current = sourceSeries as Render3dRotationSeries;
				result = current == null ? null : GetRotationSeries(current.Axis);
			}
			return result;
		}


		private void OnSelectedSeriesPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// FixedResolution changes come from UpdateSeriesResolution rather than from editing a
			// series, so they do not mark the document modified.
			if (e.PropertyName != "FixedResolution")
				IsSelectedDocumentModified = true;
		}


		private void UpdateSeriesResolution()
		{
			// Null tells each series that no fixed size applies.
			Size? res = null;
			if (HasFixedResolution)
			{
				res = fixedResolution;
			}
			foreach (Render3dSeries s in this)
			{
				s.FixedResolution = res;
			}
		}


		private void FilterDocumentsView()
		{
			try
			{
				// An IOException leaves the list as it was, so the filter is still applied to the
				// entries already loaded.
				Documents.Refresh();
			}
			catch (IOException)
			{
			}
			ICollectionView view = DocumentsView;

			// Reading SelectedSeries can itself select TurnAroundX the first time, which re-enters
			// this method; the outer call then applies the same filter again.
			if (SelectedSeries == null)
			{
				view.Filter = null;
				return;
			}
			if (SelectedSeries == PositionList)
			{
				view.Filter = series =>
				{
					Render3dSeriesDocument doc = series as Render3dSeriesDocument;
					return doc != null && doc.Series is Render3dPositionListSeries;
				};
				return;
			}
			if (SelectedSeries == StartStop)
			{
				view.Filter = series =>
				{
					Render3dSeriesDocument doc = series as Render3dSeriesDocument;
					return doc != null && doc.Series is Render3dStartStopSeries;
				};
				return;
			}
			// A selected rotation series is always CurrentRotationSeries. The plane is captured
			// once, so the filter shows only rotation documents for that plane until this method
			// runs again.
			if (SelectedSeries == CurrentRotationSeries)
			{
				ImagePlane plane = CurrentRotationSeries.InvariantPlane;
				view.Filter = series =>
				{
					return IsRotationSeries(plane, series);
				};
			}
		}
		#endregion Helper
	}
}
