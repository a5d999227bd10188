using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro
{
    /// <summary>
    /// Storage for Xml Data of a persistable object.
    /// </summary>
    public class XStorage : IXStorage
    {
        /// <summary>
        /// Set only by the constructors; all child storages created here pass it on, so a whole
        /// storage tree shares one value.
        /// </summary>
        private readonly bool isFullSave;
        private XElement element;
        private object userState;

        /// <summary>
        /// Initializes a new instance of the <see cref="XStorage"/> class.
        /// </summary>
        public XStorage()
        {
            // The parameterless storage always has the root name "tmp"; ContentEqualsTo relies on
            // both sides having the same name.
            element = new XElement("tmp");
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XStorage"/> class.
        /// </summary>
        /// <param name="name">name of the storage</param>
        public XStorage(string name)
        {
            element = new XElement(name);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XStorage"/> class.
        /// </summary>
        /// <param name="name">name of the storage</param>
        /// <param name="userState"></param>
        public XStorage(string name, object userState)
        {
            element = new XElement(name);
            this.userState = userState;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XStorage"/> class.
        /// </summary>
        /// <param name="name">name of the storage</param>
        /// <param name="userState"></param>
        /// <param name="isFullSave"></param>
        public XStorage(string name, object userState, bool isFullSave)
        {
            element = new XElement(name);
            this.userState = userState;
            this.isFullSave = isFullSave;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XStorage"/> class.
        /// </summary>
        /// <param name="element"></param>
        public XStorage(XElement element)
        {
            // The storage wraps the given element without copying it, so every write changes that
            // element in place.
            this.element = element;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XStorage"/> class.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="userState"></param>
        public XStorage(XElement element, object userState)
        {
            this.element = element;
            this.userState = userState;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XStorage"/> class.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="userState"></param>
        /// <param name="isFullSave"></param>
        public XStorage(XElement element, object userState, bool isFullSave)
        {
            this.element = element;
            this.userState = userState;
            this.isFullSave = isFullSave;
        }

        #region IXStorage Members

        /// <summary>
        /// Gets the storage element. The type depends on the storage type.
        /// For Xml storage this is of type XElement.
        /// </summary>
        public object StorageElement
        {
            get { return this.element; }
        }

        /// <summary>
        /// Gets the xml string of the storage element.
        /// </summary>
        /// <returns>the xml string</returns>
        public string Xml
        {
            // Formatted with indentation; use GetUnformattedXmlString for compact output.
            get { return element.ToString(); }
        }

        /// <summary>
        /// Gets the name of the storage element.
        /// </summary>
        public string Name
        {
            get { return element.Name.LocalName; }
        }

        /// <summary>
        /// Indicates if the storage element has child elements.
        /// </summary>
        public bool HasElements
        {
            // The null checks cover a storage built with a null element; most other members throw
            // in that case.
            get { return element != null && element.HasElements; }
        }

        /// <summary>
        /// Indicates if the storage element has attributes.
        /// </summary>
        public bool HasAttributes
        {
            get { return element != null && element.HasAttributes; }
        }

        /// <summary>
        /// Indicates if the storage element has neither attributes nor child elements.
        /// </summary>
        public bool IsEmpty
        {
            get { return !HasElements && !HasAttributes; }
        }

        /// <summary>
        /// Gets whether this is a full or partial save
        /// </summary>
        public bool IsFullSave
        {
            get { return isFullSave; }
        }

        /// <summary>
        /// Gets the value of the storage element.
        /// </summary>
        public string Value
        {
            get
            {
                if (element != null)
                {
                    // Value concatenates the text of all descendants, not only direct text.
                    return element.Value;
                }
                return null;
            }
        }

        /// <summary>
        /// Gets or sets user state object that can be any data that is
        /// useful for any IXPersistable object in the storage.
        /// </summary>
        public object UserState
        {
            get { return userState; }
            set { userState = value; }
        }

        #endregion

        /// <summary>
        /// Creates a new storage object from the given xml string.
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public static IXStorage Parse(string xml)
        {
            return new XStorage(XElement.Parse(xml));
        }

        #region IXStorage Members

        /// <summary>
        /// Opens the storage element at the given path and creates the
        /// full path if it does not exist. Similar to the MkDirP shell
        /// command.
        /// </summary>
        /// <param name="path">the path to the subelement</param>
        /// <returns></returns>
        public IXStorage OpenPath(string path)
        {
            XElement x = element;
            // The path is split on '/' only; an empty segment gives an empty element name, which
            // XElement rejects.
            string[] names = path.Split('/');
            for (int i = 0; i < names.Length; i++)
            {
                // Only the first child with each name is followed, so duplicates further on are
                // never opened.
                if (x.Element(names[i]) == null)
                {
                    XElement e = new XElement(names[i]);
                    x.Add(e);
                    x = e;
                }
                else
                {
                    x = x.Element(names[i]);
                }
            }
            // The new storage shares userState and isFullSave so nested objects see the same save
            // context.
            return new XStorage(x, userState, this.isFullSave);
        }

        /// <summary>
        /// Find a storage element at the given path.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public IXStorage FindPath(string path)
        {
            XElement x = element;
            string[] names = path.Split('/');
            for (int i = 0; i < names.Length; i++)
            {
                if (x.Element(names[i]) == null)
                {
                    // Nothing is created on a miss, unlike OpenPath, so FindPath never changes the
                    // tree.
                    return null;
                }
                else
                {
                    x = x.Element(names[i]);
                }
            }
            return new XStorage(x, userState, isFullSave);
        }

        /// <summary>
        /// Sets the value of the attribute.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public void SetAttributeValue(string name, object value)
        {
            // Per LINQ to XML, a null value removes the attribute instead of writing an empty one.
            this.element.SetAttributeValue(name, value);
        }

        /// <summary>
        /// Gets the value of the attribute.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public int GetAttributeValue(string name, int defaultValue)
        {
            XAttribute a = this.element.Attribute(name);
            if (a != null)
            {
                // The explicit conversion throws a FormatException for text that is not a valid
                // xml integer; the default is used only when the attribute is absent.
                return (int)a;
            }
            return defaultValue;
        }

        /// <summary>
        /// Gets the value of the attribute.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public double GetAttributeValue(string name, double defaultValue)
        {
            XAttribute a = this.element.Attribute(name);
            if (a != null)
            {
                // Culture-invariant parsing, so "1.5" reads as 1.5 under any system culture; an
                // unparsable value gives the default rather than throwing.
                return PropertyConverter.GetDoubleFromInvariantString((string)a, defaultValue);
            }
            return defaultValue;
        }

        /// <summary>
        /// Gets the value of the attribute.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public long GetAttributeValue(string name, long defaultValue)
        {
            XAttribute a = this.element.Attribute(name);
            if (a != null)
            {
                return (long)a;
            }
            return defaultValue;
        }

        /// <summary>
        /// Gets the value of the attribute.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public DateTime GetAttributeValue(string name, DateTime defaultValue)
        {
            XAttribute a = this.element.Attribute(name);
            if (a != null)
            {
                // The conversion follows xml date rules and throws on an invalid value instead of
                // returning the default.
                return (DateTime)a;
            }
            return defaultValue;
        }

        /// <summary>
        /// Gets the value of the attribute.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public Boolean GetAttributeValue(string name, Boolean defaultValue)
        {
            XAttribute a = this.element.Attribute(name);
            if (a != null)
            {
                // Xml booleans accept only lower-case true/false, 1 and 0; a leading capital
                // ("True") is lowered first so the conversion below succeeds.
                if (!string.IsNullOrEmpty(a.Value) && char.IsUpper(a.Value[0]))
                {
                    // Bool is serialized as True/False in Proteus
                    a = new XAttribute(name, a.Value.ToLowerInvariant());
                }
            }
            if (a != null)
            {
                // A value that is still not a valid xml boolean after lowering throws here.
                return (Boolean)a;
            }

            return defaultValue;
        }

        /// <summary>
        /// Gets the value of the attribute.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public string GetAttributeValue(string name, string defaultValue)
        {
            XAttribute a = this.element.Attribute(name);
            if (a != null)
            {
                // An empty attribute returns "" and not the default; only a missing attribute
                // gives the default.
                return (string)a;
            }
            return defaultValue;
        }

        /// <summary>
        /// Sets the value of the child element with the given name.
        /// If the element does not exist, it is created.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public void SetElementValue(string name, object value)
        {
            // Creating the element first looks redundant, since SetElementValue adds it anyway; it
            // is kept so new children are added through AddElementCore.
            XElement e = this.element.Element(name);
            if (e == null)
            {
                this.AddElementCore(name);
            }
            // Only the first child of that name is updated; a null value removes it, per LINQ to
            // XML.
            this.element.SetElementValue(name, value);
        }

        /// <summary>
        /// Adds a child element with the given name and value.
        /// If the element already exists, another one is added.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public void AddElementValue(string name, object value)
        {
            // Does not look for an existing child, so repeated calls add duplicate names that
            // GetElements returns in order.
            this.element.Add(new XElement(name, value));
        }

        /// <summary>
        /// Gets the value of the child element with the given name.
        /// If the element does not exist, the default value is returned.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public int GetElementValue(string name, int defaultValue)
        {
            string value = GetElementValue(name);
            // An empty element counts as missing; a non-empty invalid value throws instead of
            // returning the default.
            if (!string.IsNullOrEmpty(value))
            {
                return XmlConvert.ToInt32(value);
            }
            return defaultValue;
        }

        /// <summary>
        /// Gets the value of the child element with the given name.
        /// If the element does not exist, the default value is returned.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public long GetElementValue(string name, long defaultValue)
        {
            string value = GetElementValue(name);
            if (!string.IsNullOrEmpty(value))
            {
                return XmlConvert.ToInt64(value);
            }
            return defaultValue;
        }

        /// <summary>
        /// Gets the value of the child element with the given name.
        /// If the element does not exist, the default value is returned.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public ushort GetElementValue(string name, ushort defaultValue)
        {
            string value = GetElementValue(name);
            if (!string.IsNullOrEmpty(value))
            {
                // Values outside 0 to 65535 throw an OverflowException rather than being
                // truncated.
                return XmlConvert.ToUInt16(value);
            }
            return defaultValue;
        }

        /// <summary>
        /// Gets the value of the child element with the given name.
        /// If the element does not exist, the default value is returned.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public byte GetElementValue(string name, byte defaultValue)
        {
            string value = GetElementValue(name);
            if (!string.IsNullOrEmpty(value))
            {
                // Values outside 0 to 255 throw an OverflowException.
                return XmlConvert.ToByte(value);
            }
            return defaultValue;
        }

        /// <summary>
        /// Gets the value of the child element with the given name.
        /// If the element does not exist, the default value is returned.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public decimal GetElementValue(string name, decimal defaultValue)
        {
            string value = GetElementValue(name);
            if (!string.IsNullOrEmpty(value))
            {
                return XmlConvert.ToDecimal(value);
            }
            return defaultValue;
        }

        /// <summary>
        /// Gets the value of the child element with the given name.
        /// If the element does not exist, the default value is returned.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public double GetElementValue(string name, double defaultValue)
        {
            string value = GetElementValue(name);
            if (string.IsNullOrEmpty(value))
                return defaultValue;
            else
            {
                double ret;
                // Unlike the other numeric readers, an unparsable value returns the default
                // instead of throwing; invariant culture keeps "." as the decimal sign.
                if (false == Double.TryParse(value,
                    NumberStyles.Float, CultureInfo.InvariantCulture, out ret))
                    return defaultValue;
                else
                    return ret;
            }
        }

        /// <summary>
        /// Gets the value of the child element with the given name.
        /// If the element does not exist, the default value is returned.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public DateTime GetElementValue(string name, DateTime defaultValue)
        {
            string value = GetElementValue(name);
            // Empty or missing gives the default; otherwise PropertyConverter is given the default
            // for values it cannot read.
            return string.IsNullOrEmpty(value) ? defaultValue : PropertyConverter.GetDateTimeFromRoundTripFormatString(value, defaultValue);
        }

        /// <summary>
        /// Gets the value of the child element with the given name.
        /// If the element does not exist, the default value is returned.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public bool GetElementValue(string name, bool defaultValue)
        {
            string value = GetElementValue(name);
            if (!string.IsNullOrEmpty(value))
            {
                // Only lower-case true/false, 1 and 0 are valid here; "True" throws, unlike the
                // attribute reader.
                return XmlConvert.ToBoolean(value);
            }
            return defaultValue;
        }

        /// <summary>
        /// Gets the value of the child element with the given name.
        /// If the element does not exist, the default value is returned.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public string GetElementValue(string name, string defaultValue)
        {
            string value = GetElementValue(name);
            // An empty element returns "" and not the default; only a missing element gives the
            // default.
            return value ?? defaultValue;
        }

        /// <summary>
        /// Sets this element to the given element or storage value.
        /// If value is XElement or IXStorage... - all other contents of
        /// this element will be removed first!
        /// </summary>
        /// <param name="value"></param>
        public void SetValue(object value)
        {
            // A null value or null element leaves the storage unchanged instead of clearing it.
            if (value != null && element != null)
            {
                if (value is XElement)
                {
                    // remove all existing nodes, set the value to this element
                    element.RemoveNodes();
                    // If the element already has a parent, LINQ to XML adds a copy, so later
                    // changes to value do not show here.
                    element.AddFirst(value as XElement);
                }
                else if (value is IXStorage)
                {
                    IXStorage st = value as IXStorage;
                    // A storage whose element is not an XElement is ignored without clearing the
                    // current content.
                    if (st.StorageElement is XElement)
                    {
                        // remove all existing nodes, set the value to this element
                        element.RemoveNodes();
                        element.AddFirst(st.StorageElement as XElement);
                    }
                }
                else
                {
                    // Any other value replaces all content with its text form, including existing
                    // child elements.
                    element.SetValue(value);
                }
            }
        }

        /// <summary>
        /// Sets this element to the given element or storage value.
        /// </summary>
        /// <param name="value"></param>
        public void SetElement(object value)
        {
            if (value != null && element != null)
            {
                XElement xe;
                {
                    IXStorage st = value as IXStorage;
                    if (st != null)
                    {
                        xe = st.StorageElement as XElement;
                    }
                    else
                    {
                        xe = value as XElement;
                    }
                }

                // A value that is neither IXStorage nor XElement, or a storage without an
                // XElement, is ignored.
                if (xe != null)
                {
                    // first remove the child with the same name
                    XElement existingElement = this.element.Element(xe.Name);
                    // Only the first child with that name is replaced; further duplicates stay.
                    if (existingElement != null)
                    {
                        // The new child is appended at the end, so replacing a child changes the
                        // child order.
                        existingElement.Remove();
                    }
                    // then add it to the xml hierarchy
                    this.element.Add(xe);
                }
            }
        }

        /// <summary>
        /// Adds a new storage element to this element.
        /// No matter whether an element with the same name already exists or not.
        /// </summary>
        /// <param name="storage"></param>
        public void AddElement(IXStorage storage)
        {
            if (storage != null && element != null)
            {
                XElement x = storage.StorageElement as XElement;
                if (x != null)
                {
                    // then add it to the xml hierarchy
                    element.Add(x);
                }
            }
        }

        /// <summary>
        /// Remove child nodes of this element.
        /// </summary>
        public void RemoveNodes()
        {
            element.RemoveNodes();
        }

        /// <summary>
        /// Checks if an element with given name does already exist.
        /// </summary>
        /// <param name="elementName"></param>
        /// <returns></returns>
        public bool HasElement(string elementName)
        {
            return element.Element(elementName) != null;
        }

        /// <summary>
        /// Checks if an attribute with given name does already exist.
        /// </summary>
        /// <param name="attributeName"></param>
        /// <returns></returns>
        public bool HasAttribute(string attributeName)
        {
            return element.Attribute(attributeName) != null;
        }

        /// <summary>
        /// Gets all child elements with the given name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public IXStorage[] GetElements(string name = null)
        {
            List<IXStorage> result = new List<IXStorage>();
            // A null name returns every child element, whatever its name.
            IEnumerable<XElement> xs = name == null ? element.Elements() : element.Elements(name);
            foreach (XElement x in xs)
            {
                // The returned storages wrap the live child elements, so writing through them
                // changes this tree.
                result.Add(new XStorage(x, userState, isFullSave));
            }
            return result.ToArray();
        }

        /// <summary>
        /// Gets all the names of the attributes of this element.
        /// </summary>
        /// <returns>a list of attribute names</returns>
        public IEnumerable<string> GetAttributeNames()
        {
            // This is an iterator; the attributes are read when the sequence is enumerated, not
            // when the method is called.
            foreach (XAttribute a in element.Attributes())
            {
                yield return a.Name.LocalName;
            }
        }

        /// <summary>
        /// Gets the element with the given name. Returns null if
        /// the element does not exist.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public IXStorage GetElement(string name)
        {
            XElement x = element.Element(name);
            if (x != null)
            {
                // Only the first child with the name is returned, even when duplicates exist.
                return new XStorage(x, userState, isFullSave);
            }
            return null;
        }

        /// <summary>
        /// Gets the element with the given name. If not existing, it is
        /// created.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public IXStorage OpenElement(string name)
        {
            XElement x = this.element.Element(name);
            if (x == null)
            {
                x = this.AddElementCore(name);
            }

            return new XStorage(x, userState, isFullSave);
        }

        /// <summary>
        /// Creates a new element with the given name and adds it to the
        /// element or storage.
        /// </summary>
        /// <param name="name"></param>
        public IXStorage AddElement(string name)
        {
            XElement x = this.AddElementCore(name);
            return new XStorage(x, userState, isFullSave);
        }

        /// <summary>
        /// Saves the data of the IXPersistable-object to this storage.
        /// </summary>
        /// <param name="persistableObject"></param>
        public void SaveElementData(IXPersistable persistableObject)
        {
            persistableObject.SaveToXml(this);
        }

        /// <summary>
        /// Saves the data of the IXPersistable-object to the child element with the given name,
        /// which is created if it does not exist.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="persistableObject"></param>
        public void SaveElementData(string name, IXPersistable persistableObject)
        {
            // The object writes into the existing child when present, so its old content there
            // stays unless SaveToXml overwrites it.
            persistableObject.SaveToXml(this.OpenElement(name));
        }

        /// <summary>
        /// Saves the data of the IXPersistable-object to a new element storage with the given name and adds
        /// that element to this element, no matter whether an element with the same name already exists.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="persistableObject"></param>
        public void SaveAddElementData(string name, IXPersistable persistableObject)
        {
            if (persistableObject != null)
            {
                // The child is filled in a detached element and added only after SaveToXml
                // finishes, so a throwing save adds nothing.
                XStorage st = new XStorage(new XElement(name), userState, IsFullSave);
                st.SaveElementData(persistableObject);
                this.element.Add(st.element);
            }
        }

        /// <summary>
        /// Updates or overwrites the data of the IXPersistable-object with data from the given storage.
        /// </summary>
        /// <param name="persistableObject"></param>
        public void LoadElementData(IXPersistable persistableObject)
        {
            // A null object or null element makes this a no-op rather than an exception.
            if (element != null && persistableObject != null)
            {
                persistableObject.LoadFromXml(this);
            }
        }

        /// <summary>
        /// Updates or overwrites the data of the IXPersistable-object with data from the given storage.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="persistableObject"></param>
        public void LoadElementData(string name, IXPersistable persistableObject)
        {
            if (persistableObject != null)
            {
                XElement x = element.Element(name);
                // A missing child leaves the object unchanged; no default state is applied.
                if (x != null)
                    persistableObject.LoadFromXml(new XStorage(x, userState, isFullSave));
            }
        }

        /// <summary>
        /// Returns the xml string.
        /// </summary>
        /// <returns>the xml string</returns>
        public override string ToString()
        {
            return element.ToString();
        }

        /// <summary>
        /// Deep copy of the element; userState and isFullSave are not copied and return to their
        /// defaults.
        /// </summary>
        public IXStorage Clone()
        {
            return new XStorage(new XElement((XElement)StorageElement));
        }

        /// <summary>
        /// Saves the data to the stream.
        /// </summary>
        /// <param name="stream"></param>
        public void Save(Stream stream)
        {
            // No xml declaration settings are given, so the writer's defaults apply; the writer's
            // dispose also closes the stream.
            using (XmlWriter writer = XmlWriter.Create(stream))
            {
                element.WriteTo(writer);
            }
        }

        /// <summary>
        /// Saves the data to the file.
        /// </summary>
        /// <param name="fileName"></param>
        public void Save(string fileName)
        {
            using (XmlWriter writer = XmlWriter.Create(fileName))
            {
                element.WriteTo(writer);
            }
        }

        /// <summary>
        /// Saves the data to the stream with formatted indentation.
        /// </summary>
        /// <param name="stream"></param>
        public void SaveFormatted(Stream stream)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            // Replace turns line breaks in content into the writer's newline sequence, so files
            // are written with consistent newlines.
            settings.NewLineHandling = NewLineHandling.Replace;
            settings.Indent = true;
            using (XmlWriter writer = XmlWriter.Create(stream, settings))
            {
                element.WriteTo(writer);
            }
        }

        /// <summary>
        /// Loads the data from the given stream.
        /// </summary>
        /// <param name="stream"></param>
        public void Load(Stream stream)
        {
            using (XmlReader reader = XmlReader.Create(stream))
            {
                // Replaces the root element; storages opened on the old element before this stay
                // bound to that old tree.
                element = XElement.Load(reader);
            }
        }

        /// <summary>
        /// Loads the data from the given file.
        /// </summary>
        /// <param name="fileName"></param>
        public void Load(string fileName)
        {
            element = XElement.Load(fileName);
        }

        #endregion

        private string GetElementValue(string name)
        {
            // A null element or missing child gives null, which callers treat as missing and
            // answer with the default.
            XElement x = element?.Element(name);
            return x?.Value;
        }

        /// <summary>
        /// Creates a new element with given name and adds it to this element storage.
        /// </summary>
        /// <param name="name"></param>
        private XElement AddElementCore(string name)
        {
            XElement x = new XElement(name);
            // Always appends, never checks for an existing child of the same name.
            element.Add(x);
            return x;
        }

    }
}
