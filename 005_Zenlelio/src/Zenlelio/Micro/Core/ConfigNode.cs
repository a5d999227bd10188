using System;
using System.Xml;
using System.Collections;
using System.Diagnostics;
using System.Reflection;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Globalization;
using System.Text;
using System.IO;
using System.Runtime.Serialization;

namespace Zenlelio.Micro.Core
{
    /// <summary>
    /// A ConfigNode describes a structured data item consisting of
    /// key, value pair(s), and optionally child node(s). Allows to define data in
    /// a structured data item-oriented manner with minimal implementation
    /// overhead. Has options of representing the data as an xml node, so the data
    /// can be easily serialized/deserialized.
    /// </summary>
    [Serializable]
    public class ConfigNode : IEnumerable, ICloneable
    {
        #region members
        /// <summary>
        /// Incremented without locking, so ids are unique only when nodes are created on one
        /// thread; a Clone copies the id, so clones share it.
        /// </summary>
        static int _id = 0;
        static int nid = 0;

        private string key;                    // the key to the node
        [OptionalField]
        private string category;
        [OptionalField]
        private string conditions;
        [OptionalField]
        private string type;
        private object value;                  // initially, value of the node key
        private long flags;                    // flags
        private ConfigNodeCollection childNodes;  // child nodes with descendant values
        private int id = _id++;                // node unique id
        private bool ignoreErrors = false;

        [OptionalField]
        static EmptyConfigNode emptyNode = new EmptyConfigNode();
        static ArrayList dummylist = new ArrayList();    // dummy child list

        #endregion

        #region constructors

        /// <summary>
        /// default constructor
        /// </summary>
        public ConfigNode()
        {
            // The default key is "K" followed by a running counter, e.g. the third
            // default-constructed node gets "K2".
            key = "K" + (nid++).ToString();
        }

        /// <summary>
        /// constructor with key
        /// </summary>
        /// <param name="key"></param>
        public ConfigNode(string key)
        {
            this.key = key;
        }
        #endregion

        #region miscellaneous
        /// <summary>
        /// override string representation
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder(key);
            if (category != null || type != null)
            {
                builder.AppendFormat("[{0},{1}]", category, type);
            }

            if (value != null)
            {
                builder.Append("=");
                builder.Append(value.ToString());
            }
            return builder.ToString();
        }

        /// <summary>
        /// add an object to the child nodes
        /// </summary>
        /// <param name="obj"></param>
        public void Add(Object obj)
        {
            // The collection is created lazily by AddChildNode; a non-ConfigNode argument is
            // added as null.
            AddChildNode(obj as ConfigNode);
        }
        #endregion

        #region public properties

        /// <summary>
        /// controls whether to ignore parsing errors.
        /// </summary>
        [XmlIgnore]
        public bool IgnoreErrors
        {
            get { return ignoreErrors; }
            set { ignoreErrors = value; }
        }

        /// <summary>
        /// return read only empty node, used to make error things easier
        /// </summary>
        [XmlIgnore]
        public static ConfigNode Empty
        {
            // The shared empty node hides Value only through "new", so code holding it as
            // ConfigNode still reads and writes the real field.
            get { return emptyNode; }
        }

        /// <summary>
        /// access to key
        /// </summary>
        public string Key
        {
            get { return key; }
            set { key = value; }
        }

        /// <summary>
        /// access to id
        /// </summary>
        public int Id
        {
            get { return id; }
            set { id = value; }
        }


        /// <summary>
        /// access to type
        /// </summary>
        public string Type
        {
            get { return type; }
            set { type = value; }
        }

        /// <summary>
        /// access to flags
        /// </summary>
        public long Flags
        {
            get { return flags; }
            set { flags = value; }
        }

        /// <summary>
        /// access to category
        /// </summary>
        public string Category
        {
            get { return category; }
            set { category = value; }
        }

        /// <summary>
        /// Conditions ( = expression)
        /// </summary>
        public string Conditions
        {
            get { return conditions; }
            set { conditions = value; }
        }

        /// <summary>
        /// access to child nodes
        /// </summary>
        public ConfigNodeCollection ChildNodes
        {
            get { return childNodes; }
            set { childNodes = value; }
        }

        /// <summary>
        /// access to value
        /// </summary>
        public object Value
        {
            get { return value; }
            set { this.value = value; }
        }
        #endregion

        #region group navigation/manipulation

        /// <summary>
        /// add a child node
        /// </summary>
        /// <param name="newNode"></param>
        public void AddChildNode(ConfigNode newNode)
        {
            if (childNodes == null)
            {
                childNodes = new ConfigNodeCollection();
            }
            childNodes.Add(newNode);
        }
        #endregion

        #region generic search/navigation

        /// <summary>
        /// search/open a child node by key or keypath
        /// does not check for value matches
        /// </summary>
        /// <param name="nodeKeyOrPath"></param>
        /// <param name="openExisting"></param>
        /// <returns></returns>
        public ConfigNode OpenChildNode(string nodeKeyOrPath, bool openExisting)
        {
            // An empty path resolves to this node itself, not to a child.
            if (nodeKeyOrPath == null || nodeKeyOrPath.Length == 0)
            {
                return this;
            }

            ConfigNode parent = this;
            ConfigNode lastNode = null;
            // Both slash kinds separate levels, so "a/b" and "a\b" reach the same node; "a//b"
            // yields an empty key segment.
            string[] nodeKeys = nodeKeyOrPath.Split(new char[] { '/', '\\' });

            foreach (string searchKey in nodeKeys)
            {
                ConfigNode search_node = null;
                if (parent.childNodes != null)
                {
                    search_node = parent.ChildNodes.Find(searchKey);
                }
                if (search_node != null)
                {
                    parent = search_node;
                    lastNode = parent;
                }
                else
                    if (!openExisting)
                    {
                        ConfigNode newNode = new ConfigNode();
                        newNode.Key = searchKey;
                        parent.AddChildNode(newNode);
                        parent = newNode;
                        lastNode = parent;
                    }
            }
            // With openExisting false every missing segment is created, so the result is never
            // null for a non-empty path.
            return lastNode;
        }

        /// <summary>
        /// get child node by index string
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public ConfigNode this[string index]
        {
            get
            {
                return OpenChildNode(index, true);
            }
        }

        /// <summary>
        /// get child node by index integer
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public ConfigNode this[int index]
        {
            get
            {
                // Returns null instead of throwing when there are no children; an out-of-range
                // index on an existing list still throws.
                if (childNodes == null)
                {
                    return null;
                }
                return childNodes[index];
            }
        }

        #region recursive searching

        /// <summary>
        /// search/open a child node by key or keypath
        /// does not check for value matches
        /// </summary>
        public ConfigNode FindChildNode(string category, string nodeKeyIn, bool recursive)
        {
            throw new NotSupportedException("FindChildNode not yet implemented");
        }
        #endregion

        /// <summary>
        /// return the value of a child node or this node if empty or null node path
        /// does not check for value matches
        /// </summary>
        /// <param name="nodeKeyOrPath"></param>
        /// <returns></returns>
        public object GetValue(string nodeKeyOrPath)
        {
            object value = null;
            ConfigNode node;
            if (nodeKeyOrPath == null || nodeKeyOrPath.Length == 0)
            {
                node = this;
            }
            else
            {
                node = OpenChildNode(nodeKeyOrPath, true);
            }
            if (node != null)
            {
                value = node.Value;
            }
            return value;
        }

        /// <summary>
        /// access to the string value of this node
        /// </summary>
        /// <returns></returns>
        public string GetStringValue()
        {
            return Zenlelio.Micro.Utilities.ObjectToConverters.ObjectToString(value);
        }

        /// <summary>
        /// access to the string value of a child node
        /// </summary>
        /// <param name="nodeKeyOrPath"></param>
        /// <returns></returns>
        public string GetStringValue(string nodeKeyOrPath)
        {
            return Zenlelio.Micro.Utilities.ObjectToConverters.ObjectToString(GetValue(nodeKeyOrPath));
        }

        /// <summary>
        /// access to the boolean value of this node
        /// </summary>
        /// <returns></returns>
        public bool GetBoolValue()
        {
            return Zenlelio.Micro.Utilities.ObjectToConverters.ObjectToBoolean(value);
        }

        /// <summary>
        /// access to the boolean value of a child node
        /// </summary>
        /// <param name="nodeKeyOrPath"></param>
        /// <returns></returns>
        public bool GetBoolValue(string nodeKeyOrPath)
        {
            return Zenlelio.Micro.Utilities.ObjectToConverters.ObjectToBoolean(GetValue(nodeKeyOrPath));
        }

        /// <summary>
        /// access to the integer value of this node
        /// </summary>
        /// <returns></returns>
        public int GetIntValue()
        {
            return Zenlelio.Micro.Utilities.ObjectToConverters.ObjectToInt(value);
        }

        /// <summary>
        /// access to the integer value of a child node
        /// </summary>
        /// <param name="nodeKeyOrPath"></param>
        /// <returns></returns>
        public int GetIntValue(string nodeKeyOrPath)
        {
            return Zenlelio.Micro.Utilities.ObjectToConverters.ObjectToInt(GetValue(nodeKeyOrPath));
        }

        /// <summary>
        /// access to the long value of this node
        /// </summary>
        /// <returns></returns>
        public long GetLongValue()
        {
            return Zenlelio.Micro.Utilities.ObjectToConverters.ObjectToInt64(value);
        }

        /// <summary>
        /// access to the long value of a child node
        /// </summary>
        /// <param name="nodeKeyOrPath"></param>
        /// <returns></returns>
        public long GetLongValue(string nodeKeyOrPath)
        {
            return Zenlelio.Micro.Utilities.ObjectToConverters.ObjectToInt64(GetValue(nodeKeyOrPath));
        }

        /// <summary>
        /// access to the double value of this node
        /// </summary>
        /// <returns></returns>
        public double GetDoubleValue()
        {
            return Zenlelio.Micro.Utilities.ObjectToConverters.ObjectToDouble(value, true);
        }

        /// <summary>
        /// access to the double value of a child node
        /// </summary>
        /// <param name="nodeKeyOrPath"></param>
        /// <returns></returns>
        public double GetDoubleValue(string nodeKeyOrPath)
        {
            // Unlike the no-argument overload, this calls ObjectToDouble without the extra true
            // flag, so the two overloads may convert differently.
            return Zenlelio.Micro.Utilities.ObjectToConverters.ObjectToDouble(GetValue(nodeKeyOrPath));
        }

        /// <summary>
        /// set the value of a child node or this node if empty or null node path
        /// does not check for value matches
        /// </summary>
        /// <param name="nodeKeyOrPath"></param>
        /// <returns></returns>
        public void SetValue(string nodeKeyOrPath, object value)
        {
            ConfigNode node;
            if (nodeKeyOrPath == null || nodeKeyOrPath.Length == 0)
            {
                node = this;
            }
            else
            {
                // Missing path segments are created here, so setting a value always leaves the
                // node in the tree.
                if (nodeKeyOrPath == "Category" || nodeKeyOrPath == "Type" || nodeKeyOrPath == "Conditions")
                {
                    node = this;
                }
                else
                {
                    node = OpenChildNode(nodeKeyOrPath, false);
                }
            }
            if (node != null)
            {
                // The attribute names are matched against the whole path and set on this node, so
                // "Category" sets this node's category without creating a child.
                switch (nodeKeyOrPath)
                {
                    case "Category":
                        category = value as string;
                        break;
                    case "Type":
                        type = value as string;
                        break;
                    case "Conditions":
                        conditions = value as string;
                        break;
                    default:
                        node.Value = value;
                        break;
                }
            }
        }
        #endregion

        #region group opereations

        /// <summary>
        /// merge another node into this
        /// </summary>
        /// <param name="other"></param>
        /// <param name="flags"></param>
        public void Merge(ConfigNode other, long flags)
        {
            if (other == null)
            {
                return;
            }

            if (other.ChildNodes != null)
            {
                foreach (ConfigNode childNode in other.ChildNodes)
                {
                    string key = childNode.Key;
                    ConfigNode myNode = OpenChildNode(key, false);
                    if (myNode != null)
                    {
                        myNode.Merge(childNode, flags);
                    }
                }
            }

            if (key == null || key.Length == 0)
            {
                key = other.Key;
            }

            if (category == null || category.Length == 0)
            {
                category = other.Category;
            }

            if (conditions == null || conditions.Length == 0)
            {
                conditions = other.Conditions;
            }

            if (type == null || type.Length == 0)
            {
                type = other.Type;
            }

            if (this.flags == 0)
            {
                this.flags = other.Flags;
            }
            // The value is always overwritten, even with null, unlike the other fields.
            value = other.Value;
        }

        /// <summary>
        /// clear this node
        /// </summary>
        /// <param name="flags"></param>
        void Clear(long flags)
        {
            // Throws if the node has no children yet; the flags argument is not used.
            childNodes.Clear();
        }

        /// <summary>
        /// count the number of nodes + subnodes
        /// </summary>
        public long NodeCount
        {
            get
            {
                // Counts this node too, so a leaf gives 1 and a node with two leaf children gives
                // 3.
                long count = 1L;
                if (childNodes != null)
                {
                    foreach (ConfigNode node in childNodes)
                    {
                        count += node.NodeCount;
                    }
                }
                return count;
            }
        }

        /// <summary>
        /// find element with a certain id
        /// </summary>
        /// <param name="id"></param>
        /// <param name="recursive"></param>
        /// <param name="parent"></param>
        /// <returns></returns>
        public ConfigNode FindID(long id, bool recursive, out ConfigNode parent)
        {
            parent = null;
            ConfigNode res = null;
            if (childNodes == null)
            {
                return null;
            }
            foreach (ConfigNode none in childNodes)
            {
                // No break, so with duplicate ids among siblings the last match wins.
                if (none.Id == id)
                {
                    res = none;
                    parent = this;
                }

            }
            if (res == null)
            {
                if (recursive)
                {
                    foreach (ConfigNode none in childNodes)
                    {
                        res = none.FindID(id, recursive, out parent);
                        if (res != null)
                        {
                            break;
                        }
                    }
                }
            }
            return res;
        }
        #endregion

        #region ConfigNode/Object conversion

        /// <summary>
        /// create a config node from an object
        /// </summary>
        /// <param name="obj"></param>
        public static ConfigNode FromObject(Object obj)
        {
            if (obj == null)
            {
                return null;
            }
            Type objType = obj.GetType();
            if (objType == null)
            {
                return null;
            }
            string cfgKey = objType.Name.ToString();
            if (String.IsNullOrEmpty(cfgKey))
            {
                return null;
            }

            ConfigNode newNode = new ConfigNode(cfgKey);
            if (newNode == null)
            {
                return null;
            }

            PropertyInfo[] props_list = objType.GetProperties();
            if (props_list == null || props_list.Length < 1)
            {
                return newNode;
            }

            // read each property, find conversion to string, create child node
            foreach (PropertyInfo prop in props_list)
            {
                MethodInfo method_getAccessor = prop.GetGetMethod();
                if (method_getAccessor != null)
                {
                    // Indexed properties throw here, since no index arguments are passed.
                    Object val = method_getAccessor.Invoke(obj, null);
                    if (String.Compare(prop.Name, "Key", true) == 0)
                    {
                        // the name property converted to key if exists
                        newNode.Key = Zenlelio.Micro.Utilities.ObjectToConverters.ObjectToString(val);
                    }
                    else
                    {
                        ConfigNode child_node = newNode.OpenChildNode(prop.Name, false);
                        if (child_node != null)
                            child_node.Value = val;
                    }
                }
            }

            return newNode;
        }

        /// <summary>
        /// fill an object with the values from a node
        /// </summary>
        /// <param name="obj"></param>
        public void ToObject(Object obj)
        {
            if (obj == null)
            {
                return;
            }
            Type objType = obj.GetType();
            if (objType == null)
            {
                return;
            }

            PropertyInfo[] props_list = objType.GetProperties();
            if (props_list == null || props_list.Length < 1)
            {
                return;
            }

            // read each property, find conversion from the child node value, set the property
            foreach (PropertyInfo prop in props_list)
            {
                ConfigNode child_node = OpenChildNode(prop.Name, true);
                if (child_node != null)
                {
                    MethodInfo method_setAccessor = prop.GetSetMethod();
                    if (method_setAccessor != null)
                    {
                        // Type.GetType resolves only types in mscorlib or the calling assembly by
                        // full name; null makes the property skipped.
                        Type value_type = System.Type.GetType(prop.PropertyType.FullName);
                        if (value_type != null)
                        {
                            Object val = null;

                            if (value_type == typeof(Int32))
                            {
                                val = child_node.GetIntValue();
                            }
                            else if (value_type == typeof(Int64))
                            {
                                val = child_node.GetLongValue();
                            }
                            else if (value_type == typeof(String))
                            {
                                val = child_node.GetStringValue();
                            }
                            else if (value_type == typeof(Boolean))
                            {
                                val = child_node.GetBoolValue();
                            }
                            else if (value_type == typeof(Double))
                            {
                                val = child_node.GetDoubleValue();
                            }
                            else if (value_type == typeof(Object))
                            {
                                val = child_node.Value;
                            }
                            else
                            {
                                continue;    // does not know how to handle such type
                            }
                            method_setAccessor.Invoke(obj, new Object[1] { val });
                        }
                    }
                }
            }
        }
        #endregion

        #region xml serialzation

        /// <summary>
        /// The fresh root gets a generated "K" key, so the XML root name is not taken over; null is
        /// returned when the merge reports an error.
        /// </summary>
        public static ConfigNode FromFile(string fileName)
        {
            ConfigNode root = new ConfigNode();

            if (!root.MergeFile(fileName))
            {
                return null;
            }
            return root;
        }

        /// <summary>
        /// merge an xml file
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public bool MergeFile(string fileName)
        {
            XmlReader reader = null;

            // Only the empty string is rejected; null goes on to XmlReader.Create.
            if (fileName == "")
            {
                return false;
            }
            XmlReaderSettings settings = new XmlReaderSettings();
            // Fragment level allows several top-level elements; they are all merged under this
            // node.
            settings.ConformanceLevel = ConformanceLevel.Fragment;

            reader = XmlReader.Create(fileName, settings);

            return _Merge(reader);
        }

        private bool _Merge(XmlReader reader)
        {
            ConfigNode node = this;
            ArrayList parents = new ArrayList(1000);
            int countNodes = 0;
            bool valid = true;

            try
            {
                // merge into this node
                reader.MoveToContent();

                // The root key is replaced with the document element name only when it is empty.
                if (node.Key == null || node.Key.Length == 0)
                {
                    node.Key = reader.Name;
                }

                // parents is indexed by reader depth; index 0 is this node, so elements at depth 1
                // become its children.
                parents.Add(node);
                bool skipped = false;
                while (true)
                {
                    bool keepReading = true;
                    try
                    {
                        keepReading = skipped ? !reader.EOF : reader.Read();
                        skipped = false;

                    }
                    catch (XmlException e)
                    {
                        valid = false;
                        Trace.WriteLine(e.Message);
                        ConfigNode errorNode = new ConfigNode();
                        errorNode.Key = "ERROR:" + e.Message;
                        node.AddChildNode(errorNode);

                        // A parse error leaves an "ERROR:" child; unless errors are ignored it is
                        // rethrown after that child is added, while the finally still closes the
                        // reader.
                        if (!ignoreErrors)
                        {
                            keepReading = false;
                            throw;
                        }
                    }

                    if (!keepReading)
                    {
                        break;
                    }

                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            // The list only grows by one per step, which holds because depth rises
                            // by at most one per element.
                            if (reader.Depth >= parents.Count)
                            {
                                parents.Add(null);
                            }
                            ConfigNode parent = reader.Depth > 0 ? parents[reader.Depth - 1] as ConfigNode : this;
                            // Elements with a key already present are merged into the existing
                            // child rather than added again, so repeated sibling names collapse to
                            // one node.
                            node = parent.OpenChildNode(reader.Name, false);
                            parents[reader.Depth] = node;
                            countNodes++;

                            if (reader.AttributeCount > 0)
                            {
                                // read all attributes
                                for (int i = 0; i < reader.AttributeCount; i++)
                                {
                                    reader.MoveToAttribute(i);
                                    if (reader.Name == "Category")
                                    {
                                        // treat this seperately as attribute value
                                        node.category = reader.Value;
                                    }
                                    if (reader.Name == "Type")
                                    {
                                        // treat this seperately as attribute value
                                        node.type = reader.Value;
                                    }
                                    if (reader.Name == "Conditions")
                                    {
                                        // treat this seperately as attribute value
                                        node.conditions = reader.Value;
                                    }
                                    // A disabled module drops the element and its subtree; the
                                    // break only leaves the attribute loop, so MoveToElement still
                                    // runs after Skip.
                                    if (reader.Name == "Module")
                                    {
                                        // if the module conditions does not match -- skip this node!
                                        if (!App.ZisApplication.Current.Modules.IsEnabled(reader.Value))
                                        {
                                            reader.Skip();
                                            skipped = true;
                                            countNodes--;
                                            parent.ChildNodes.Remove(node);
                                            break;
                                        }
                                    }
                                }
                                reader.MoveToElement();
                            }
                            break;
                        case XmlNodeType.Attribute:
                            break;
                        case XmlNodeType.Text:
                            {
                                // Only the last text node counts, so text split by child elements
                                // keeps its final part.
                                node.value = reader.Value;
                            }
                            break;
                        case XmlNodeType.EndElement:
                            // Resets to the parent of the closing element, so later text lands on
                            // the right node.
                            node = reader.Depth > 0 ? parents[reader.Depth - 1] as ConfigNode : this;
                            break;
                        default:
                            break;
                    }
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            return valid;
        }

        private void SaveNode(XmlWriter writer, ConfigNode node)
        {
            // Nodes without a key, including the whole subtree below them, are not written.
            if (node == null || node.key == null)
            {
                return;          // we don't write empty identifiers
            }

            // A failed start element is passed on to the caller.
            try
            {
                writer.WriteStartElement(node.key);
                if (node.type != null)
                {
                    writer.WriteAttributeString("Type", node.type);
                }
                // Conditions and flags are not written, so they do not survive a save and reload.
                if (node.category != null)
                {
                    writer.WriteAttributeString("Category", node.category);
                }
            }
            catch
            {
                throw;
            }

            if (node.value != null)
            {
                if (node.value.GetType() == typeof(double))
                {
                    // Doubles are written with invariant culture so a decimal comma is never
                    // saved.
                    string txt = ((double)node.value).ToString(CultureInfo.InvariantCulture.NumberFormat);
                    writer.WriteValue(txt);
                }
                else
                {
                    writer.WriteValue(node.value);
                }
            }

            if (node.childNodes != null)
            {
                foreach (ConfigNode childNode in node.childNodes)
                {
                    SaveNode(writer, childNode);
                }
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// save an xml file
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public bool SaveAs(string fileName)
        {
            XmlWriter writer = null;

            if (fileName == "" || fileName == null)
            {
                return false;
            }

            try
            {
                XmlWriterSettings settings = new XmlWriterSettings()
                {
                    Indent = true,
                    IndentChars = "   "
                };

                writer = XmlWriter.Create(fileName, settings);
                ConfigNode root = this;
                SaveNode(writer, root);
            }
            finally
            {
                if (writer != null)
                {
                    writer.Close();
                }
            }
            // Always true once a writer was created; write errors propagate as exceptions.
            return true;
        }

        #endregion

        #region xml text conversion

        /// <summary>
        /// merge an Xml string let's you convert xml text into a configNode
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public bool MergeXMLText(string text)
        {
            StringReader stringReader = new StringReader(text);
            XmlTextReader reader = new XmlTextReader(stringReader);
            // No resolver, so external entities and DTD references are not fetched while merging
            // text.
            reader.XmlResolver = null;
            return _Merge(reader);
        }

        #endregion

        #region reflection based conversion
        /// <summary>
        /// convert the node value into an object via reflection
        /// </summary>
        /// <returns></returns>
        public object CreateObjectFromValue()
        {
            object result = null;

            String valueText = value as String;
            if (valueText == null)
            {
                return result;
            }
            string[] ot = valueText.Split(new char[] { '/' });
            if (ot.Length >= 2)
            {
                try
                {
                    // Activator.CreateInstance(string, string) returns an ObjectHandle, which is
                    // unwrapped to get the object itself.
                    result = Activator.CreateInstance(ot[0], ot[1]).Unwrap();
                }
                catch
                {
                    // well. we just return the result o null
                }
            }
            return result;
        }
        #endregion


        #region Class implementation

        #region IEnumerator implementation

        /// <summary>
        /// iterator to go through all children/subchildren
        /// </summary>
        /// <returns></returns>
        public IEnumerator GetEnumerator()
        {
            // A shared empty list makes enumeration of a leaf yield nothing instead of throwing.
            if (childNodes == null)
            {
                return dummylist.GetEnumerator();
            }
            return ((IEnumerable)childNodes).GetEnumerator();
        }
        #endregion

        #region ICloneable implementation

        /// <summary>
        /// clone myself
        /// </summary>
        /// <returns></returns>
        public Object Clone()
        {
            ConfigNode clone = MemberwiseClone() as ConfigNode;
            // MemberwiseClone shares the child collection; it is cleared here so the clone gets
            // its own deep copies.
            clone.ChildNodes = null;    // otherwise we would iterate the children, etc
            if (childNodes != null)
            {
                foreach (ConfigNode obj in childNodes)
                {
                    clone.AddChildNode(obj.Clone() as ConfigNode);
                }
            }
            return clone;
        }
        #endregion
        #endregion
    }

    /// <summary>
    /// treat all empty as emptynode -- to avoid stupid errors
    /// </summary>
    class EmptyConfigNode : ConfigNode
    {
        /// <summary>
        /// Hides Value only for references typed as EmptyConfigNode; reads then return an empty
        /// string and writes are dropped.
        /// </summary>
        public new Object Value
        {
            get { return ""; }
            set { return; }
        }
    }
}
