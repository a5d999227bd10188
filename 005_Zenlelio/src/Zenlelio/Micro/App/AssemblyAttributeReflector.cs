/*
 * Collects, for each Zenlelio.Micro library in a search folder, the types that carry
 * DataContextEntry, Document, SupportsAdvancedMode or SupportsUsed attributes. It keeps them in an
 * XML cache file, so unchanged libraries are not reflected again. Initialize sets both folders and
 * clears the done flag. The first Get...Collection call then runs ParseAssemblys, which loads the
 * cache, rescans only libraries whose module version id differs from the cached one, and drops
 * entries whose file is gone. Later calls reuse that result until Initialize runs again,
 * SaveAssemblyAttributes writes the collection back, and InstanceFromTypeInformation creates an
 * object for a stored entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Reflection;
using Zenlelio.Micro.Attributes;

using Zenlelio.Micro.Utilities;

using System.Xml.Serialization;
using Zenlelio.Micro.UI.Configuration;


namespace Zenlelio.Micro.App
{	
	
		public class AssemblyAttributeReflector
		{
			/// <summary>
			/// Folder scanned for libraries; while it does not exist, ParseAssemblys returns false
			/// without loading anything.
			/// </summary>
			string searchPath = null;
			/// <summary>
			/// Folder holding AttributesCache.xml; LoadAssemblyAttributes reads from it and
			/// SaveAssemblyAttributes creates it on demand.
			/// </summary>
			string savePath = null;
			/// <summary>
			/// True once a parse has finished, which makes every later ParseAssemblys call return
			/// true at once; only Initialize sets it back to false.
			/// </summary>
			private bool initializeDone = false;

			AssemblyAttributeInformationCollection assemblyAttributeInformationCollection = null;

			/// <summary>
			/// The getter creates an empty collection on first use, so callers never get null;
			/// LoadAssemblyAttributes replaces the whole collection through the setter.
			/// </summary>
			public AssemblyAttributeInformationCollection AssemblyAttributeInformationCollection
			{
				set { this.assemblyAttributeInformationCollection = value; }
				get
				{
					if (assemblyAttributeInformationCollection == null)
					{
						assemblyAttributeInformationCollection = new AssemblyAttributeInformationCollection();						
					}

					return this.assemblyAttributeInformationCollection; 
				}
			}

			/// <summary>
			/// Only stores the paths and forces the next ParseAssemblys to run again; no file is
			/// read here, so call it before any Get...Collection method.
			/// </summary>
			public void Initialize(string searchPath, string savePath)
			{
				this.searchPath = searchPath;
				this.savePath = savePath;

				this.initializeDone = false;
			}

			/// <summary>
			/// Returns true when the collection is current. The cache is loaded first so each
			/// library's module version id can be compared with its cached entry. A library whose
			/// id matches keeps its cached types untouched; one rebuilt since then has a new id, so
			/// its old entry is removed and its types are read again.
			/// </summary>
			internal bool ParseAssemblys()
			{
				MeasTime measT = new MeasTime();

				// already parsed
				if (this.initializeDone)
				{
					return this.initializeDone;
				}

				// A missing search folder leaves initializeDone false, so every getter returns an
				// empty collection and the next call tries again.
				if (!Directory.Exists(searchPath))
				{
					return this.initializeDone;
				}

				LoadAssemblyAttributes();

				// Only files matching Zenlelio.Micro*.dll directly in the folder are considered,
				// and the substring tests below run on the full path, not just the file name.
				foreach (string assemblyFilePath in Directory.GetFiles(searchPath, "Zenlelio.Micro*.dll"))
				{
					// do not load document, language and themes
                    if (assemblyFilePath.Contains("MTB2004") ||
						assemblyFilePath.Contains(".Resources.") ||
						assemblyFilePath.Contains(".VSTA.") ||
                        assemblyFilePath.Contains(".Interface") ||
					    assemblyFilePath.Contains(".CompositeControls.")
						)
					{
						continue;
					}

					MeasTime MeasTime1 = new MeasTime();

					Assembly assembly = Assembly.LoadFile(assemblyFilePath);

					if (assembly == null)
					{
						continue;
					}

					// note: offical assembly name not file name should be used as key 
					string key = assembly.GetName().Name;

					if (string.IsNullOrEmpty(key))
					{
						continue;
					}

					// module version id is needed to compare p+f and user setting persistent data
					Guid moduleVersionId = assembly.ManifestModule.ModuleVersionId;         

					// Going through the property guarantees the collection exists before the field
					// is used directly below.
					if (this.AssemblyAttributeInformationCollection.Contains(key))
					{
						// skip, if we already have a the same ModuleVersionId for this assembly 
						if (Guid.Equals(moduleVersionId, this.AssemblyAttributeInformationCollection[key].Guid))
						{
							continue;
						}
						else
						{
							// it has changed, remove it and continue
							assemblyAttributeInformationCollection.Remove(key);
						}
					}

					// The entry is added before its types are read; a library whose types fail
					// to load is removed again, so it is scanned on the next run.
					AssemblyAttributeInformation assemblyAttributeInformation = new AssemblyAttributeInformation(key, moduleVersionId);
					
					this.assemblyAttributeInformationCollection.Add(assemblyAttributeInformation);
					

					// get the type in the assembly												
					try
					{
						foreach (System.Type type in assembly.GetTypes())
						{
							// Passing false returns only attributes declared on the type itself,
							// not ones inherited from a base class.
							object[] customAttributes = type.GetCustomAttributes(false);

							if (customAttributes == null || customAttributes.Length < 1)
							{
								continue;
							}

							// A type carrying several of these attributes is recorded in each
							// matching list of the same entry; any other attribute is ignored.
							foreach (object attribute in customAttributes)
							{
								if (attribute is DataContextEntryAttribute)
								{
									DataContextEntryAttribute dataContextEntryAttribute = attribute as DataContextEntryAttribute;
									if (dataContextEntryAttribute == null)
									{
										continue;
									}

									// The attribute's Key becomes the entry's Value, and
									// type.ToString(), the namespace-qualified name, becomes its
									// key in TypesCollection.
									TypeInformation typeInformation = new TypeInformation(dataContextEntryAttribute.Key, type, key);
									assemblyAttributeInformation.DataContextEntryAttributes.Add(typeInformation);
								}
								else if (attribute is DocumentAttribute)
								{
									DocumentAttribute documentAttribute = attribute as DocumentAttribute;
									if (documentAttribute == null)
									{
										continue;
									}

									TypeInformation typeInformation = new TypeInformation(documentAttribute.Extensions, type, key);
									assemblyAttributeInformation.DocumentAttributes.Add(typeInformation);

								}
								else if (attribute is SupportsAdvancedModeAttribute)
								{
									SupportsAdvancedModeAttribute supportsAdvancedModeAttribute = attribute as SupportsAdvancedModeAttribute;
									if (supportsAdvancedModeAttribute == null)
									{
										continue;
									}

									TypeInformation typeInformation = new TypeInformation(supportsAdvancedModeAttribute.IsSupported, type, key);
									assemblyAttributeInformation.SupportsAdvancedModeAttributes.Add(typeInformation);
								}
								else if (attribute is SupportsUsedAttribute)
								{
									SupportsUsedAttribute supportsUsedAttribute = attribute as SupportsUsedAttribute;
									if (supportsUsedAttribute == null)
									{
										continue;
									}

									TypeInformation typeInformation = new TypeInformation(supportsUsedAttribute.IsUsed, type, key);
									assemblyAttributeInformation.SupportsUsedAttributes.Add(typeInformation);
								}
							}
						}
					}
					catch (ReflectionTypeLoadException)
					{
						// Removing by the entry object drops the partly filled entry, and the loop
						// continues with the next file.
						this.assemblyAttributeInformationCollection.Remove(assemblyAttributeInformation);
					}
				}

				// check for not used
				int index = this.AssemblyAttributeInformationCollection.Count - 1;
				// Walks backwards so that removing an entry does not shift the indexes still to be
				// visited.
				while (index >= 0)
				{
					AssemblyAttributeInformation assemblyAttributeInformation = this.AssemblyAttributeInformationCollection[index];
					if (assemblyAttributeInformation != null)
					{
						// The stored AssemblyfileName plus .dll is taken as the file name; cached
						// entries whose library has since been deleted or renamed are dropped
						// here.
						string assemblyFilenName = assemblyAttributeInformation.AssemblyfileName + ".dll";


						// The name is checked relative to the search path.
						if (!File.Exists(Path.Combine(searchPath, assemblyFilenName)))
						{
							this.assemblyAttributeInformationCollection.Remove(assemblyAttributeInformation);
						}						
					}

					index--;
				}

				// Set even when some libraries failed to load; those are not retried until
				// Initialize is called again.
				this.initializeDone = true;

				Zenlelio.Micro.Utilities.ZisTracer.WriteLine(measT.StopMessage(1, "Parse assemblies for Attributes  "));

				return this.initializeDone;
			}


			/// <summary>
			/// Replaces the in-memory collection with the contents of AttributesCache.xml; without
			/// the file, the collection stays as it is. The serializer namespace must match the one
			/// SaveAssemblyAttributes uses. A malformed file makes Deserialize throw, and the
			/// exception propagates out of ParseAssemblys.
			/// </summary>
			internal void LoadAssemblyAttributes()
			{
				string file = Path.Combine(savePath, "AttributesCache.xml");

				// get fileAttibutes
				if (!File.Exists(file))
				{
					return;
				}

				System.IO.StreamReader streamReader = new System.IO.StreamReader(file);
				string line = streamReader.ReadToEnd();
				streamReader.Close();

				System.Xml.Serialization.XmlSerializer xmlSerializer = new XmlSerializer(typeof(AssemblyAttributeInformationCollection), "AttributesCache");
				System.IO.TextReader textReader = new System.IO.StringReader(line);

				System.Xml.XmlReaderSettings xmlReaderSettings = new System.Xml.XmlReaderSettings();
				// DTDs are refused and no resolver is set, so reading the cache fetches no
				// external entities.
				xmlReaderSettings.DtdProcessing = System.Xml.DtdProcessing.Prohibit;
				xmlReaderSettings.XmlResolver = null;
				System.Xml.XmlReader xmlReader = System.Xml.XmlReader.Create(textReader, xmlReaderSettings);

				this.AssemblyAttributeInformationCollection = (AssemblyAttributeInformationCollection)xmlSerializer.Deserialize(xmlReader);

				xmlReader.Close();
				textReader.Close();
	
			}

			/// <summary>
			/// Writes the whole collection, even an empty one, to AttributesCache.xml and
			/// overwrites any earlier file. It does not parse first, so it saves whatever is in
			/// memory. The XML is built in memory and then written with UTF-8 encoding.
			/// </summary>
			public void SaveAssemblyAttributes()
			{
				// create the directory if neccessary
				if (!Directory.Exists(savePath))
				{
					DirectoryInfo di = Directory.CreateDirectory(savePath);

					// If the folder is still not there after the create call, nothing is written.
					if (di == null || !di.Exists)
					{
						return;
					}
				}

				// save FileAttibutes
				XmlSerializer xmlSerializer = new XmlSerializer(typeof(AssemblyAttributeInformationCollection), "AttributesCache");					
				TextWriter textWriter = new UTF8StringWriter();

				xmlSerializer.Serialize(textWriter, this.AssemblyAttributeInformationCollection);

				string file = Path.Combine(savePath, "AttributesCache.xml");

				System.IO.StreamWriter streamWriter = new System.IO.StreamWriter(file, false, System.Text.Encoding.UTF8);
				
				streamWriter.Write(textWriter.ToString());				

				textWriter.Close();
				streamWriter.Close();
			}

			/// <summary>
			/// Merges the DataContextEntry lists of all libraries into one collection keyed by type
			/// name. A type name seen twice makes Add throw ArgumentException; the exception is
			/// traced, and the first entry is kept.
			/// </summary>
			public TypesCollection GetDataContextEntryAttributeCollection()
			{
				TypesCollection typeInformationCollection = new TypesCollection();

				// do not do this twice
				if (!ParseAssemblys())
				{
					return typeInformationCollection;
				}

				MeasTime MeasTime1 = new MeasTime();

				foreach (AssemblyAttributeInformation assemblyAttributeInformation in this.AssemblyAttributeInformationCollection)
				{									
					foreach (TypeInformation typeInformation in assemblyAttributeInformation.DataContextEntryAttributes)
					{
						try
						{
							typeInformationCollection.Add(typeInformation);
						}
						catch( Exception e)
						{
							ZisTracer.WriteLine("GetDataContextEntryAttributeCollection {0} ", e.Message);
						}
					}
				}

				return typeInformationCollection;
			}

			/// <summary>
			/// Merges the Document lists. Contains and Remove here receive the TypeInformation
			/// object itself, not its Type key.
			/// </summary>
			public TypesCollection GetDocumentAttributeCollection()
			{
				TypesCollection typeInformationCollection = new TypesCollection();

				// do not do this twice
				if (!ParseAssemblys())
				{
					return typeInformationCollection;
				}

				foreach (AssemblyAttributeInformation assemblyAttributeInformation in this.AssemblyAttributeInformationCollection)
				{
					foreach (TypeInformation typeInformation in assemblyAttributeInformation.DocumentAttributes)
					{
						if(typeInformationCollection.Contains(typeInformation))
						{
							typeInformationCollection.Remove(typeInformation);	
						}

		                typeInformationCollection.Add(typeInformation);						
					}
				}

				return typeInformationCollection;
			}
			
			/// <summary>
			/// Merges the SupportsAdvancedMode lists. A repeated type name is not caught here, so
			/// the ArgumentException from Add reaches the caller.
			/// </summary>
			public TypesCollection GetSupportsAdvancedModeAttributeCollection()
			{
				TypesCollection typeInformationCollection = new TypesCollection();

				// do not do this twice
				if (!ParseAssemblys())
				{
					return typeInformationCollection;
				}

				foreach (AssemblyAttributeInformation assemblyAttributeInformation in this.AssemblyAttributeInformationCollection)
				{
					foreach (TypeInformation typeInformation in assemblyAttributeInformation.SupportsAdvancedModeAttributes)
					{
						typeInformationCollection.Add(typeInformation);
					}
				}

				return typeInformationCollection;
			}


			/// <summary>
			/// The same merge for the SupportsUsed lists, with the same behaviour on a repeated
			/// type name.
			/// </summary>
			public TypesCollection GetSupportsUsedAttributeCollection()
			{
				TypesCollection typeInformationCollection = new TypesCollection();

				// do not do this twice
				if (!ParseAssemblys())
				{
					return typeInformationCollection;
				}

				foreach (AssemblyAttributeInformation assemblyAttributeInformation in this.AssemblyAttributeInformationCollection)
				{
					foreach (TypeInformation typeInformation in assemblyAttributeInformation.SupportsUsedAttributes)
					{
						typeInformationCollection.Add(typeInformation);
					}
				}

				return typeInformationCollection;
			}


			/// <summary>
			/// Creates the object through Activator.CreateInstance from the stored assembly name
			/// and type name, which needs a public parameterless constructor, then unwraps the
			/// returned handle; a null entry gives null.
			/// </summary>
			public object InstanceFromTypeInformation(TypeInformation typeInformation)
			{                				 
				if (typeInformation == null)
				{
					return null;
				}

                System.Runtime.Remoting.ObjectHandle object_Handle = System.Activator.CreateInstance(typeInformation.Assembly, typeInformation.Type);
				return object_Handle.Unwrap();
			}
		}
}
