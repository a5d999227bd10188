/*
 * Reads, writes, merges, clones and freezes an exeml spectral library held as a keyed collection
 * of datasets, keyed by dataset Id and sharing one metadata object. Reading goes through XmlReader
 * settings that can add a lazily built, embedded schema set; ReadXml reads the metadata first and
 * then the datasets, and WriteXml writes them in the same order. Every unfrozen dataset inserted
 * or replaced is stamped with the metadata identifier, and a metadata property change restamps
 * them all. Saving to a directory writes one file per dataset under a subfolder named after the
 * emitter class, and also writes an index.xml plus viewer assets taken from embedded resources.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Zenlelio.Micro.Reflection;

namespace Purl.Net.Exeml
{
	[XmlRoot("exeml", Namespace = "http://purl.org/NET/exeml/1.0", IsNullable = false)]
	public class ExemlCollection : FreezableKeyedCollection<string, ExemlDataSet>, IXmlSerializableElement, IXmlSerializable
	{
		public const string Namespace = "http://purl.org/NET/exeml/1.0";
		private static XmlSchemaSet schemaSet;
		private Uri sourceUri;
		private ExemlMetadata metadata = new ExemlMetadata();
		private ExemlVersion versionField;

		// Constructors

		public ExemlCollection()
		{
			// Identifier changes reach datasets only through this handler; frozen datasets keep
			// their old Collection value.
			Metadata.PropertyChanged += delegate
			{
				var guid = Metadata.Identifier;
				foreach (var ds in this)
					if (!ds.IsFrozen)
						ds.Collection = guid;
			};
			// Changes inside the metadata are forwarded as this collection's own postscript.
			Metadata.Changed += OnChildChanged;
		}

		// Properties and Fields

		public Uri SourceUri
		{
			get { return sourceUri; }
			set
			{
				// WritePreamble runs before any change, and WritePostscript runs only when the
				// value actually differs.
				WritePreamble();
				var o = SourceUri;
				var n = value;
				if (o != n)
				{
					sourceUri = n;
					OnPropertyChanged("SourceUri");
					WritePostscript();
				}
			}
		}

		public ExemlVersion Version
		{
			get { return versionField; }
			set
			{
				WritePreamble();
				if (versionField != value)
				{
					versionField = value;
					OnPropertyChanged("Version");
					WritePostscript();
				}
			}
		}

		public ExemlMetadata Metadata
		{
			get { return metadata; }
			private set
			{
				WritePreamble();
				if (value == null)
					throw new ArgumentNullException("value");
				var o = Metadata;
				var n = value;
				// Compared by reference, so an equal but distinct metadata object still gets
				// swapped and the Changed handler moved to it.
				if ((object)o != n)
				{
					if (o != null && !o.IsFrozen)
					{
						o.Changed -= OnChildChanged;
					}
					if (n != null && !n.IsFrozen)
					{
						n.Changed += OnChildChanged;
					}
					metadata = value;
					OnPropertyChanged("Metadata");
					WritePostscript();
				}
			}
		}

		[Obsolete("You should use the ExemlCollection itself rather than this property.")]
		public IList<ExemlDataSet> DataSet
		{
			get { return this; }
		}

		// Methods

		public void Add(ExemlCollection exeml, IConflictResolver resolver)
		{
			WritePreamble();
			if (exeml == null)
				throw new ArgumentNullException("exeml");
			// Only collections with the same identifier can be merged. Datasets go first, through
			// the resolver, and the metadata is merged last.
			if (Metadata.Identifier != exeml.Metadata.Identifier)
				throw new ArgumentException(
					"Can merge only ExemlCollections with the same identifier.",
					"exeml");
			foreach (var item in exeml)
				Add(item, resolver);
			Metadata.Add(exeml.Metadata);
		}

		public void Add(ExemlDataSet item, IConflictResolver resolver)
		{
			WritePreamble();
			if (item == null)
				throw new ArgumentNullException("item");
			// A duplicate Id either throws, when there is no resolver, or is handed to the
			// resolver. Neither path adds the item directly.
			if (Contains(item.Id))
			{
				if (resolver == null)
					throw new InvalidOperationException(
						"A dataset with id " + item.Id +
						" already exists in collection " + Metadata.Title +
						" with GUID " + Metadata.Identifier + ".");
				resolver.Merge(this, item);
			}
			else
			{
				Add(item);
			}
		}

		public override FreezableKeyedCollection<string, ExemlDataSet> Clone()
		{
			// Fields are assigned directly, so no property-changed notifications fire. Each cloned
			// dataset goes through InsertItem and is stamped with the cloned metadata's
			// identifier.
			var result = new ExemlCollection();
			result.metadata = (ExemlMetadata)metadata.Clone();
			result.sourceUri = sourceUri;
			result.versionField = versionField;
			foreach (var ds in this)
				result.Add((ExemlDataSet)ds.Clone());
			return result;
		}

		protected override void FreezeCore()
		{
			base.FreezeCore();
			if (Metadata != null && !Metadata.IsFrozen)
			{
				Metadata.Freeze();
			}
		}

		protected override void InsertItem(int index, ExemlDataSet item)
		{
			// Runs for every add, including base.Add in ReadXml, so each unfrozen dataset records
			// the identifier of the collection holding it.
			base.InsertItem(index, item);
			if (item != null && !item.IsFrozen)
				item.Collection = Metadata.Identifier;
		}

		protected override void SetItem(int index, ExemlDataSet item)
		{
			base.SetItem(index, item);
			if (item != null && !item.IsFrozen)
				item.Collection = Metadata.Identifier;
		}

		protected override string GetKeyForItem(ExemlDataSet item)
		{
			// The dataset Id is the key, so two datasets with the same Id cannot coexist in the
			// collection.
			if (item == null)
				throw new ArgumentNullException("item");
			return item.Id;
		}

		private static string MakeFileName(string str)
		{
			// Path.GetInvalidPathChars does not include the directory separators, so both slashes
			// are replaced explicitly. For example, "Alexa/Fluor" becomes "Alexa_Fluor".
			var sb = new StringBuilder(str);
			foreach (var c in Path.GetInvalidPathChars())
				sb.Replace(c, '_');
			sb.Replace('/', '_');
			sb.Replace('\\', '_');
			return sb.ToString();
		}

		private void OnChildChanged(object sender, EventArgs e)
		{
			WritePostscript();
		}

		public static ExemlCollection Deserialize(TextReader reader, bool validate)
		{
			// The reader is not validated unless validate is true, in which case schema errors
			// surface during ReadXml.
			var xmlReader = XmlReader.Create(reader, GetXmlReaderSettings(validate));
			var result = new ExemlCollection();
			result.ReadXml(xmlReader);
			return result;
		}

		public static ExemlCollection Deserialize(string xml, bool validate)
		{
			using (var textReader = new StringReader(xml))
				return Deserialize(textReader, validate);
		}

		public static ExemlCollection Load(FileInfo file, bool validate)
		{
			if (file == null)
				throw new ArgumentNullException("file");
			return Load(file.FullName, validate);
		}

		public static ExemlCollection Load(string fileName, bool validate)
		{
			using (var xmlReader = XmlReader.Create(fileName, GetXmlReaderSettings(validate)))
			{
				var result = new ExemlCollection();
				result.ReadXml(xmlReader);
				return result;
			}
		}

		public static ExemlCollection[] Load(FileInfo[] files, bool validate, IConflictResolver resolver)
		{
			return Load(files, validate, resolver, null);
		}

		public static ExemlCollection[] Load(FileInfo[] files, bool validate, IConflictResolver resolver, Action<Exception> exceptionHandler)
		{
			if (files == null)
				throw new ArgumentNullException("files");
			// Files are grouped by metadata identifier. With three files where two share a GUID,
			// the result holds two collections, and the second file of the pair is merged into the
			// first through the resolver.
			var dictionary = new Dictionary<Guid, ExemlCollection>();
			foreach (var file in files)
				try
				{
					var collection = Load(file.FullName, validate);
					var guid = collection.Metadata.Identifier;
					if (dictionary.ContainsKey(guid))
					{
						dictionary[guid].Add(collection, resolver);
					}
					else
					{
						dictionary.Add(guid, collection);
					}
				}
				catch (Exception x)
				{
					// With no handler, the first failing file aborts the whole load. Otherwise the
					// error is reported and the next file is tried.
					if (exceptionHandler == null)
						throw;
					exceptionHandler(x);
				}
			var result = new ExemlCollection[dictionary.Count];
			dictionary.Values.CopyTo(result, 0);
			return result;
		}

		public static ExemlCollection[] Load(DirectoryInfo directory, SearchOption searchOption, bool validate, IConflictResolver resolver)
		{
			return Load(directory, searchOption, validate, resolver, null);
		}

		public static ExemlCollection[] Load(DirectoryInfo directory, SearchOption searchOption, bool validate, IConflictResolver resolver, Action<Exception> exceptionHandler)
		{
			if (directory == null)
				throw new ArgumentNullException("directory");
			// Only files matching "*.exeml" are picked up, optionally in subdirectories.
			return Load(directory.GetFiles("*.exeml", searchOption), validate, resolver, exceptionHandler);
		}

		public virtual void Save(FileInfo file)
		{
			this.WriteDocument(file);
		}

		public virtual void Save(DirectoryInfo dir)
		{
			if (dir == null)
				throw new ArgumentNullException("dir");

			// We can optimize memory usage when saving to a viewer directory by
			// saving one data set at a time because exeml header info is always
			// the same for all data sets and stored separately in the viewer
			// directory.

			var oneDatasetPerFileCollection = new ExemlCollection();
			// The temporary collection shares this Metadata, so the header written into each file
			// matches, and setting it subscribes the temporary collection to Metadata.Changed.
			oneDatasetPerFileCollection.Metadata = Metadata;
			// The placeholder provides slot 0, which the indexer then overwrites through SetItem
			// for each dataset in turn.
			oneDatasetPerFileCollection.Add(new ExemlDataSet());

			foreach (var ds in this)
			{
				oneDatasetPerFileCollection[0] = ds;
				// Datasets with no emitter or no class go under "other dye". WriteIndex uses the
				// same rule so that index locations match these paths.
				var class_ = ds.Emitter == null || ds.Emitter.Class == null ? "other dye" : ds.Emitter.Class;
				var subDir = new DirectoryInfo(Path.Combine(
					dir.FullName,
					MakeFileName(class_)));
				if (!subDir.Exists)
					subDir.Create();
				var file = new FileInfo(Path.Combine(
					subDir.FullName,
					MakeFileName(ds.Id) + ".exeml"));
				oneDatasetPerFileCollection.Save(file);
			}
			// Clearing the slot detaches the last dataset from the temporary collection too.
			oneDatasetPerFileCollection.Clear();
			if (!Metadata.IsFrozen)
				Metadata.Changed -= oneDatasetPerFileCollection.OnChildChanged;

			// The viewer and index.xml are written only after every dataset file has been saved.
			CreateViewer(dir);
		}

		public virtual ManualResetEvent[] Save(DirectoryInfo dir, int numberOfThreads)
		{
			// Returns right away with one event per worker, and the caller must wait on those
			// events to know the files are written.
			CreateViewer(dir); // Create assets before attempting to save anything.

			var n = Count; // Gather count ahead of time, so that we're not querying the collection.
			var reset = new ManualResetEvent[numberOfThreads];
			var dirCreateLock = new object();
			for (var i = 0; i < numberOfThreads; i++)
			{
				reset[i] = new ManualResetEvent(false);
				WaitCallback callback = obj =>
				{
					// The loop index is passed as state rather than captured, so each callback
					// gets its own slice number.
					var j = (int)obj;
					var start = (n / numberOfThreads) * j;
					// The last worker takes the remainder. With n = 10 and 3 threads, the slices
					// are 0-3, 3-6 and 6-10. With n = 2 and 3 threads, the first two slices are
					// empty and the last covers 0-2.
					var end = j == numberOfThreads - 1 ? n : (n / numberOfThreads) * (j + 1);

					var oneDatasetPerFileCollection = new ExemlCollection();
					oneDatasetPerFileCollection.Metadata = Metadata;
					oneDatasetPerFileCollection.Add(new ExemlDataSet());

					try
					{
					for (var i1 = start; i1 < end; i1++)
					{
						oneDatasetPerFileCollection[0] = this[i1];

						var emitter = this[i1].Emitter;
						var class_ = emitter == null || emitter.Class == null ? "other dye" : emitter.Class;
						var subDir = new DirectoryInfo(
							Path.Combine(
								dir.FullName, 
								MakeFileName(class_)));

						// Locked Region began ->
						lock (dirCreateLock)
						{
							// Several workers can share a class subfolder, so the existence check
							// and creation are done together under one lock.
							if (!subDir.Exists)
								subDir.Create();
						}
						// <- Locked Region ended
						
						var file = new FileInfo(
							Path.Combine(
								subDir.FullName,
								MakeFileName(this[i1].Id) + ".exeml"));

						oneDatasetPerFileCollection.Save(file);
					}
					}
					catch (Exception x)
					{
						// Errors are traced, since nothing on the pool thread can report them.
						Trace.TraceError(x.ToString());
					}
					finally
					{
						oneDatasetPerFileCollection.Clear();
						if (!Metadata.IsFrozen)
							Metadata.Changed -= oneDatasetPerFileCollection.OnChildChanged;
						// Set is always reached, so a caller waiting on all events does not block.
						reset[j].Set();
					}
				};
				ThreadPool.QueueUserWorkItem(callback, i);
			}
			return reset;
		}

		public void WriteElement(XmlWriter writer)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");
			writer.WriteStartElement("exeml", Namespace);
			WriteXml(writer);
			writer.WriteEndElement();
		}

		public void WriteXml(XmlWriter writer)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");
			// Declares the exeml namespace as the default and binds the xlink prefix, so child
			// elements can use either.
			writer.WriteAttributeString("xmlns", string.Empty, null, Namespace);
			writer.WriteAttributeString("xmlns", "xlink", null, "http://www.w3.org/1999/xlink");
			var version = Version;
			// Only version 1.0 can be written; any other Version value throws before the metadata
			// or any dataset is written.
			if (version == ExemlVersion.Version_1_0)
			{
				writer.WriteAttributeString("version", "1.0");
			}
			else
			{
				throw new InvalidOperationException("Cannot write Exeml version " + Version);
			}
			Metadata.WriteElement(writer);
			foreach (var item in this)
				item.WriteElement(writer);
		}

		public void ReadXml(XmlReader reader)
		{
			WritePreamble();
			if (reader == null)
				throw new ArgumentNullException("reader");
			reader.CheckExemlStartElement("exeml");
			var version = reader.GetAttribute("version");
			// A missing or unknown version only produces a warning, and parsing continues as if it
			// were 1.0.
			if (version == null || version != "1.0")
				Trace.TraceWarning("Missing or unknown attribute exeml/@version: " + version);
			// Moves past the exeml start element so that Metadata.ReadXml starts on the first
			// child.
			reader.Read();
			Metadata.ReadXml(reader);
			while (!reader.IsExemlEndElement("exeml"))
			{
				var item = new ExemlDataSet();
				item.ReadXml(reader);
				// When dataset Ids repeat, the first occurrence is kept and later ones are only
				// traced.
				if (Contains(item.Id))
				{
					Trace.WriteLine("Found duplicate dataset Id " + item.Id);
				}
				else
				{
					base.Add(item);
				}
			}
			reader.ReadEndElement();
			// SourceUri is cleared first, so it stays null when the reader has no absolute base
			// URI, as with the string overload.
			SourceUri = null;
			Uri baseUri;
			if (Uri.TryCreate(reader.BaseURI, UriKind.Absolute, out baseUri))
				SourceUri = baseUri;
		}

		XmlSchema IXmlSerializable.GetSchema()
		{
			return null;
		}

		public ExemlCollection CreateDeepCopy()
		{
			return (ExemlCollection) Clone();
		}

		/// <summary>
		/// Synchronized on a static method locks on the type, so concurrent validating loads build
		/// the schema set only once.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		private static void InitSchemaSet()
		{
			if (schemaSet == null)
			{
				var ss = new XmlSchemaSet();
				// With no resolver, the schema imports are not fetched from outside. The three
				// embedded schemas are added explicitly, in the order listed.
				ss.XmlResolver = null;
				foreach (var resource in new string[] { "xlink.xsd", "dc.xsd", "exeml.xsd" })
				{
					using (var stream = GetResourceStream(resource))
					using (var reader = new StreamReader(stream))
					using (var xmlReader = XmlReader.Create(reader))
						ss.Add(null, xmlReader);
				}
				ss.Compile();
				// The static field is assigned only after Compile succeeds, so a schema set that
				// failed to compile is never published.
				schemaSet = ss;
			}
		}

		[NotNull]
		internal static Stream GetResourceStream(string resource)
		{
			var assembly = typeof(ExemlCollection).Assembly;
			// Matches by suffix, so "viewer.index.html" finds any manifest name ending in that
			// text, and the first match wins.
			var name = assembly.GetManifestResourceNames().FirstOrDefault(
				s => s.EndsWith(resource));
			if (name == null)
				throw new ArgumentException("Resource not found: " + resource, "resource");
			return assembly.GetManifestResourceStream(name);
		}

		private static void Cat(string resource, string path)
		{
			// FileMode.Create overwrites any existing file at the target path.
			using (var s = GetResourceStream(resource))
			using (var d = new FileStream(path, FileMode.Create, FileAccess.Write))
				s.CopyTo(d);
		}

		private static XmlReaderSettings GetXmlReaderSettings(bool validate)
		{
			var settings = new XmlReaderSettings
			{
				IgnoreComments = true,
				IgnoreProcessingInstructions = false
			};
			if (validate)
			{
				InitSchemaSet();
				settings.ValidationType = ValidationType.Schema;
				settings.Schemas = schemaSet;
			}
			return settings;
		}

		private void CreateViewer(DirectoryInfo dir)
		{
			if (dir == null)
				throw new ArgumentNullException("dir");
			// Resource names are looked up with the "viewer." prefix, but the files are written
			// without it.
			var root = "viewer.";
			var dirpath = dir.FullName;
			if (!dir.Exists)
				dir.Create();
			using (var index = new FileStream(Path.Combine(dirpath, "index.xml"), FileMode.Create, FileAccess.Write))
				WriteIndex(index);
			foreach (var resource in new[] {
				"index.html", "NanoHTTPD.jar", "StartExemlViewer.bat", "UpdateExemlViewer.bat" })
				Cat(root + resource, Path.Combine(dirpath, resource));
			// The scripts, stylesheets and Java sources go into a .viewer subfolder beside
			// index.html.
			dirpath = Path.Combine(dirpath, ".viewer");
			if (!Directory.Exists(dirpath))
				Directory.CreateDirectory(dirpath);
			foreach (var resource in new[] {
				"excanvas.min.js",
				"exeml-to-html-fragment.xsl",
				"index.xsl",
				"jquery.flot.js",
				"jquery.min.js",
				"viewer.js",
				"plotTableData.js",
				"NanoHTTPD.java",
				"ExemlIndexer.jar",
				"ExemlIndexer.java",
				"SaxXMLWriter.java"
			})
				Cat(root + resource, Path.Combine(dirpath, resource));
		}

		private void WriteIndex(Stream stream)
		{
			if (stream == null)
				throw new ArgumentNullException("stream");
			var index = XmlWriter.Create(stream);
			// The inline DTD declares dataset/@id as an ID, so ids must be unique within the
			// index, which the keyed collection guarantees.
			index.WriteDocType("index", null, null, @"
<!ELEMENT index (dataset*)>
<!ATTLIST index title CDATA ""Exeml Viewer"">
<!ELEMENT dataset (name*,category,wavelength?,location)>
<!ATTLIST dataset id ID #REQUIRED>
<!ELEMENT name (#PCDATA)>
<!ELEMENT category (#PCDATA)>
<!ELEMENT wavelength (#PCDATA)>
<!ELEMENT location (#PCDATA)>
");
			index.WriteStartElement("index");
			index.WriteAttributeString("title", Metadata.Title);
			foreach (var ds in this)
			{
				index.WriteStartElement("dataset");
				index.WriteAttributeString("id", ds.Id);
				if (ds.Emitter != null)
				{
					foreach (var name in ds.Emitter.Names)
						index.WriteElementString("name", name.Value);
					index.WriteElementString("category", ds.Emitter.Class);
				}
				// The wavelength is the X of the emission maximum, rounded with the default
				// to-even rule. For example, 520.5 becomes 520 and 521.5 becomes 522.
				if (ds.Emission != null && ds.Emission.Data != null)
					index.WriteElementString("wavelength",
						Math.Round(ds.Emission.Data.Maximum.X).ToString(CultureInfo.InvariantCulture)
					);
				var class_ = ds.Emitter == null || ds.Emitter.Class == null ? "other dye" : ds.Emitter.Class;
				// Builds the same relative path that Save writes to. For class "Cy dye" and Id
				// "a/b", the href is "Cy dye/a_b.exeml", and escaping turns the space into %20.
				var href = MakeFileName(class_) + '/' + MakeFileName(ds.Id) + ".exeml";
				index.WriteElementString("location", Uri.EscapeUriString(href));
				index.WriteEndElement();
			}
			index.WriteEndElement();
			index.Flush();
		}
	}
}
