using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Storage;

namespace Zenlelio.Micro
{
    /// <summary>
    /// Convinience methods for loading and saving XML persistable objects.
    /// </summary>
    public static partial class XPersistableExtensions
    {
        private static readonly ILogger Log = new Logger(typeof(XPersistableExtensions));

        /// <summary>
        /// Load an object from the given xml string.
        /// </summary>
        /// <typeparam name="T">type of the object to persist/load</typeparam>
        /// <param name="persistableObject">object to persist/load</param>
        /// <param name="xml">the xml string</param>
        /// <returns></returns>
        public static T LoadFromXmlString<T>(this T persistableObject, string xml)
            where T: IXPersistable
        {
            // XStorage.Parse throws on malformed xml before the object is touched, so the object
            // is left unchanged in that case.
            IXStorage st = XStorage.Parse(xml);
            persistableObject.LoadFromXml(st);
            return persistableObject;
        }

        /// <summary>
        /// updata a persistable object from data of the given storage
        /// </summary>
        /// <typeparam name="T">type of the object to persist/load</typeparam>
        /// <param name="persistableObject">object to persist/load</param>
        /// <param name="st">the storage</param>
        /// <returns></returns>
        public static T LoadFromXml<T>(this T persistableObject, IXStorage st)
            where T : IXPersistable
        {
            persistableObject.LoadFromXml(st);
            return persistableObject;
        }

        /// <summary>
        /// creates an xml string for the given object
        /// </summary>
        /// <param name="persistableObject"></param>
        /// <param name="rootNode">name of the root element to which to store xml</param>
        /// <returns></returns>
        public static String GetXmlString(this IXPersistable persistableObject, String rootNode)
        {
            // The root element is named by the caller; loading does not check the name, so the
            // same name need not be used again when reading.
            IXStorage st = new XStorage(rootNode);
            persistableObject.SaveToXml(st);
            return st.Xml;
        }

        /// <summary>
        /// creates an unformatted xml string for the given object
        /// </summary>
        /// <param name="persistableObject"></param>
        /// <param name="rootNode">name of the root element to which to store xml</param>
        /// <returns></returns>
        public static String GetUnformattedXmlString(this IXPersistable persistableObject, String rootNode)
        {
            IXStorage st = new XStorage(rootNode);
            persistableObject.SaveToXml(st);
            // The formatted and unformatted strings differ only in whitespace; the fallback to Xml
            // is kept in case the storage element is not an XElement.
            XElement x = st.StorageElement as XElement;
            if (x == null)
                return st.Xml;
            else
                return x.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// creates an xml string for the given object
        /// </summary>
        /// <param name="persistableObject"></param>
        /// <param name="rootNode">name of the root element to which to store xml</param>
        /// <param name="userState">a user state object that will be handed over to all object to be serialized</param>
        /// <returns></returns>
        public static String GetXmlString(this IXPersistable persistableObject, String rootNode, object userState)
        {
            IXStorage st = new XStorage(rootNode, userState);
            persistableObject.SaveToXml(st);
            return st.Xml;
        }

        /// <summary>
        /// writes this object to the given xml writer
        /// </summary>
        /// <param name="persistableObject"></param>
        /// <param name="writer"></param>
        public static void WriteXmlContent(this IXPersistable persistableObject, XmlWriter writer)
        {
            // The element name "temp" is never written; only the attributes and child nodes go to
            // the writer, so the caller must have opened the enclosing element already.
            XStorage st = new XStorage("temp");
            persistableObject.SaveToXml(st);
            XElement x = st.StorageElement as XElement;
            if(x != null)
            {
                foreach(XAttribute a in x.Attributes())
                {
                    // Only the local name is written, so namespace prefixes on attributes are
                    // dropped.
                    writer.WriteAttributeString(a.Name.LocalName, a.Value);
                }
                foreach (XNode n in x.Nodes())
                {
                    n.WriteTo(writer);
                }
            }
        }

        /// <summary>
        /// reads persistable object data from the gien xml reader
        /// </summary>
        /// <param name="persistableObject"></param>
        /// <param name="reader"></param>
        public static void ReadXmlContent(this IXPersistable persistableObject, XmlReader reader)
        {
            // The reader must be positioned on an element; ReadFrom consumes it, and the cast
            // throws if the node is not an XElement.
            XNode x = XNode.ReadFrom(reader);
            XElement element = (XElement)x;
            persistableObject.LoadFromXml(new XStorage(element));
        }

        /// <summary>
        /// writes the the contents of the persistable object to the storage and saves that data to a file 
        /// </summary>
        /// <param name="persistableObject"></param>
        /// <param name="rootNode"></param>
        /// <param name="fileName"></param>
        public static void SaveToXmlFile(this IXPersistable persistableObject, string rootNode, string fileName)
        {
            SaveToXmlFile(persistableObject, rootNode, fileName, null);
        }

        /// <summary>
        /// saves the xml object to a storage object; IStorageItem can be a local file, a PackageFile etc 
        /// </summary>
        /// <param name="persistableObject"></param>
        /// <param name="rootNode"></param>
        /// <param name="storageItem"></param>
        public static void SaveToXmlFile(this IXPersistable persistableObject, string rootNode, IStorageItem storageItem)
        {
            SaveToXmlFile(persistableObject, rootNode, storageItem, null);
        }

        /// <summary>
        /// saves the persistable object' s state to the given storage element
        /// </summary>
        /// <param name="persistableObject"></param>
        /// <param name="rootNode"></param>
        /// <param name="storageItem"></param>
        /// <param name="userState"></param>
        public static void SaveToXmlFile(this IXPersistable persistableObject, string rootNode, IStorageItem storageItem, UserState userState)
        {
            // CreateOrOverwrite truncates the target before writing, so an exception during
            // SaveToXml leaves an empty or partial file.
            using (Stream s = storageItem.OpenStream(StreamOpenMode.CreateOrOverwrite))
            {
                SaveToXmlStream(persistableObject, rootNode, s, userState);
            }
        }

        /// <summary>
        /// saves the persistable object' s state to the given storage element
        /// </summary>
        /// <param name="persistableObject"></param>
        /// <param name="rootNode"></param>
        /// <param name="fileName"></param>
        /// <param name="userState"></param>
        public static void SaveToXmlFile(this IXPersistable persistableObject, string rootNode, string fileName, object userState)
        {
            IXStorage st = new XStorage(rootNode);
            // A null userState keeps the storage's own null, so the object sees no user state
            // either way.
            if (userState != null)
                st.UserState = userState;
            persistableObject.SaveToXml(st);
            // The whole document is built in memory before Save, so a throwing SaveToXml leaves an
            // existing file untouched.
            XDocument d = new XDocument(st.StorageElement as XElement);
            d.Save(fileName);
        }

        /// <summary>
        /// Writes a complete xml document, with declaration, to the stream; the stream is left open
        /// for the caller to dispose.
        /// </summary>
        public static void SaveToXmlStream(this IXPersistable persistableObject, string rootNode, Stream stream, object userState)
        {
            IXStorage st = new XStorage(rootNode);
            if (userState != null)
                st.UserState = userState;
            persistableObject.SaveToXml(st);
            XDocument d = new XDocument(st.StorageElement as XElement);
            d.Save(stream);
        }

        /// <summary>
        /// saves this object to an xml file only if the object has changed since it has been saved before
        /// </summary>
        /// <param name="persistableObject"></param>
        /// <param name="rootNode"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static bool SaveToXmlFileIfModified(this IXPersistable persistableObject, string rootNode, string fileName)
        {
            IXStorage st = new XStorage(rootNode);
            persistableObject.SaveToXml(st);
            XElement element = (XElement)st.StorageElement;
            // Any read or parse failure falls through to saving, so a corrupt file is overwritten
            // with the new content.
            if (File.Exists(fileName))
            {
                try
                {
                    XDocument d2 = XDocument.Load(fileName);
                    // compare to determine if saving is needed at all
                    XElement root = d2.Root;
                    // DeepEquals compares names, attributes and content, so a change in attribute
                    // order alone counts as modified and triggers a save.
                    if (XNode.DeepEquals(root, element))
                    {
                        return false; // no saving needed
                    }
                }
                catch
                {
                    // Invalid XML file or file cannot be read, save new xml.
                }
            }

            XDocument d = new XDocument(element);
            d.Save(fileName);
            return true;
        }

        /// <summary>
        /// loads the given xml object from it's saved xml file
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="persistableObject"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static T LoadFromXmlFile<T>(this T persistableObject, string fileName)
            where T : IXPersistable
        {
            return LoadFromXmlFile(persistableObject, new FileStorageItem(fileName));
        }

        /// <summary>
        /// loads the given xml object from the root element of the given storage item
        /// </summary>
        public static T LoadFromXmlFile<T>(this T persistableObject, IStorageItem storageItem)
            where T : IXPersistable
        {
            LoadFromXmlFile(st => persistableObject.LoadFromXml(st), storageItem);
            return persistableObject;
        }

        /// <summary>
        /// loads xml data from the given storage item and hands the root storage to the parse action
        /// </summary>
        /// <param name="parseXml"></param>
        /// <param name="storageItem"></param>
        public static void LoadFromXmlFile(Action<IXStorage> parseXml, IStorageItem storageItem)
        {
            using (Stream stream = storageItem.OpenStream(StreamOpenMode.ReadOnly))
            {
                LoadFromXmlStream(parseXml, stream);
            }
        }

        /// <summary>
        /// Only the root element is handed to parseXml; the loop ends after one pass and an empty
        /// document calls nothing.
        /// </summary>
        public static void LoadFromXmlStream(Action<IXStorage> parseXml, Stream stream)
        {
            XDocument d = XDocument.Load(stream);
            foreach (XElement element in d.Elements())
            {
                IXStorage st = new XStorage(element);
                parseXml(st);
                break;
            }
        }

        /// <summary>
        /// creates a XML clone of this IXPersistable object using a new instance created by its default constructor.
        /// </summary>
        /// <typeparam name="T">A type that implements IXPersistable and has a public parameterless constructor</typeparam>
        /// <param name="persistableObject">the object to clone</param>
        /// <returns>a new and equal object of type T</returns>
        public static T CloneViaXml<T>(this T persistableObject)
            where T : IXPersistable
        {
            // The element name "tmp" never reaches the clone; only the content saved by SaveToXml
            // is copied.
            XStorage st = new XStorage("tmp");
            st.SaveElementData(persistableObject);
            // Needs a public parameterless constructor on T; without it CreateInstance throws.
            IXPersistable obj = Activator.CreateInstance(typeof(T)) as IXPersistable;
            st.LoadElementData(obj);
            return (T)obj;
        }

        /// <summary>
        /// copies the XML data of this IXPersistable object into the given destination object.
        /// </summary>
        /// <typeparam name="T">A type that implements IXPersistable</typeparam>
        /// <param name="persistableObject">the object to copy</param>
        /// <param name="dst">the object that receives the data</param>
        /// <returns>the destination object</returns>
        public static T CopyViaXml<T>(this T persistableObject, T dst)
            where T : IXPersistable
        {
            XStorage st = new XStorage("tmp");
            st.SaveElementData(persistableObject);
            // dst is loaded on top of its current state, so members that the saved data does not
            // cover keep their old values in dst.
            st.LoadElementData(dst);
            return dst;
        }

        /// <summary>
        /// Equality is the exact match of the formatted xml strings, so attribute order and the
        /// order of saved children count.
        /// </summary>
        public static bool ContentEqualsTo(this IXPersistable obj, IXPersistable other)
        {
            // Both storages use the same root name "tmp", so only the saved content decides the
            // result.
            XStorage xStorage = new XStorage();
            obj.SaveToXml(xStorage);
            XStorage xStorage2 = new XStorage();
            other.SaveToXml(xStorage2);
            return xStorage.Xml == xStorage2.Xml;
        }
    }
}
