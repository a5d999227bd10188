/*
 * Abstract base for the 2.5D rendering series view models. It holds the name, frame count, and
 * preview and ready flags shared by every series kind, and raises change notifications for them.
 * XML persistence is split in two: ReadXml and WriteXml handle the Name and NumberOfFrames
 * attributes of the element the reader or writer is positioned on, then hand over to ReadXmlCore
 * and WriteXmlCore in the derived class for the rest. Derived classes also supply Clone and
 * WriteElement. The IXPersistable members route loading and saving through Render3dExtensions with
 * the storage element of the given IXStorage.
 */
using Zenlelio.Micro;
using System;
using System.Collections.Concurrent;
using System.Dynamic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Resources;

namespace CyriTix.ViewModels
{
    /// <summary>
    /// 	Base class for all View.2_5d sequeces.
    /// </summary>
    public abstract class Image2_5dSeries : Image2_5dSeriesViewModelBase, IXPersistable, IXmlSerializableElement, IXmlSerializable, ICloneable
    {
        private bool isPreviewEnabled;
        private bool isReady;
        private string name;
        /// <summary>
        /// A new series renders 8 frames until a value is set or read from XML; the setter keeps it
        /// at 1 or more.
        /// </summary>
        private int numberOfFrames = 8;

        /// <summary>
        /// 	Creates a deep copy of this instance.
        /// </summary>
        /// <returns>
        /// 	A deep copy of this instance..
        /// </returns>
        public abstract Image2_5dSeries Clone();

        /// <summary>
        /// 	Writes to an <see cref = "XmlWriter" />.
        /// </summary>
        /// <param name = "writer">
        /// 	The writer.
        /// </param>
        public abstract void WriteElement(XmlWriter writer);

        /// <summary>
        /// 	When overridden in a derived class, this methods reads all data from
        /// 	<paramref name = "reader">reader</paramref> and pepares this instance for use.<br /><br />
        /// 	Reading is complete as soon as the method returns. If reading involves reading child elements
        /// 	they have to be read completely (i.e. read the corresponding EndElement) and the reader
        /// 	has to be positioned after the child element as soon as the method returns.
        /// 	All reader methods involved need to be non destructive. If this class needs to pass the
        /// 	reader to an internal method it needs to make sure that this method does not use any write
        /// 	access i.e. one must use nex XmlReader(mlReader.CreateSubreader()) to give away
        /// 	access to the xml source.
        /// </summary>
        /// <param name = "reader">
        /// 	The <see cref = "XmlReader" /> to read data from.
        /// </param>
        protected abstract void ReadXmlCore(XmlReader reader);

        /// <summary>
        /// 	When overridden in a derived class, writes all data from
        /// 	<paramref name = "reader">reader</paramref> and pepares this instance for use.<br /><br />
        /// 	Writing is complete as soon as the method returns. If writing involves deciding to omit the
        /// 	element a derived class is expected to close any pending child elements before this
        /// 	method returns.
        /// 	Usually the base class will write the target element as soon as this method returns without
        /// 	caring if anything has been written or not.
        /// </summary>
        /// <param name = "writer">
        /// 	The <see cref = "XmlWriter" /> that implements formatting of the output.
        /// </param>
        protected abstract void WriteXmlCore(XmlWriter writer);

        /// <summary>
        /// 	Initializes a new instance of the <see cref = "Image2_5dSeries" /> class.
        /// </summary>
        protected Image2_5dSeries()
        {
        }

        /// <summary>
        /// 	Gets or sets the name of this instance.
        /// </summary>
        /// <value >
        /// 	The name of this instance.
        /// </value>
        public string Name
        {
            get { return name; }
            set
            {
                // Both Name and LocalizedName are notified because LocalizedName, and through it
                // ToString, is computed from Name. Setting the same string again raises nothing.
                string oldValue = Name;
                string newValue = value;
                if (oldValue != newValue)
                {
                    name = newValue;
                    OnPropertyChanged("Name");
                    OnPropertyChanged("LocalizedName");
                }
            }
        }

        /// <summary>
        /// 	Gets a localized name of this instance.
        /// </summary>
        /// <value >
        /// 	A localized name of this instance.
        /// </value>
        public string LocalizedName
        {
            get
            {
                // A null or empty Name falls back to "Render series". The lookup key is
                // "Image2.5dSeries_" plus the name with all whitespace removed, so "Render series"
                // gives the key "Image2.5dSeries_Renderseries". The untouched name is passed as
                // the second argument.
                string name = string.IsNullOrEmpty(Name) ? "Render series" : Name;
                return Localizer.Instance.
                    GetString("Image2.5dSeries_" + Regex.Replace(name, @"\s", string.Empty), name);
            }
        }

        /// <summary>
        /// 	Gets a flag that indicates if a new frame
        /// 	shall be created in line annotation mode.
        /// </summary>
        public bool IsPreviewEnabled
        {
            get { return isPreviewEnabled; }
            set
            {
                bool oldValue = IsPreviewEnabled;
                bool newValue = value;
                if (oldValue != newValue)
                {
                    // The field is set before the virtual hook runs, so an override of
                    // OnIsPreviewEnabledChanged already sees the new value. Overrides must call
                    // the base method or the IsPreviewEnabled notification is not raised.
                    isPreviewEnabled = newValue;
                    OnIsPreviewEnabledChanged();
                }
            }
        }

        /// <summary>
        /// 	Gets or sets the number of frames in the series.
        /// </summary>
        /// <value>
        /// 	The number of frames.
        /// </value>
        public int NumberOfFrames
        {
            get { return numberOfFrames; }
            set
            {
                int oldValue = NumberOfFrames;
                // Values below 1 are raised to 1, so setting 0 or -5 stores 1, and if the series
                // already has 1 frame no change is reported. The hook receives the clamped value,
                // not the requested one.
                int newValue = Math.Max(value, 1);
                if (oldValue != newValue)
                {
                    numberOfFrames = newValue;
                    OnNumberOfFramesChanged(oldValue, newValue);
                }
            }
        }

        /// <summary>
        /// Only derived classes can change the flag. Each change also raises a notification for
        /// "IsPreviewReady", so anything bound to that name reads it again.
        /// </summary>
        public bool IsReady
        {
            get { return isReady; }
            protected set
            {
                bool oldValue = IsReady;
                bool newValue = value;
                if (oldValue != newValue)
                {
                    isReady = newValue;
                    OnPropertyChanged("IsReady");
                    OnPropertyChanged("IsPreviewReady");
                }
            }
        }

        /// <summary>
        /// 	Gets the string representation of this instance.
        /// </summary>
        /// <returns>
        /// 	The string representation of this instance.
        /// </returns>
        public override string ToString()
        {
            // Lists and other text displays of a series show the localized name.
            return LocalizedName;
        }

        #region ICloneable Members

        /// <summary>
        /// The untyped ICloneable entry point forwards to the abstract typed Clone, so both return
        /// the derived class's copy.
        /// </summary>
        object ICloneable.Clone()
        {
            return Clone();
        }

        #endregion

        #region IXmlSerializable Members

        /// <summary>
        /// 	Gets the schema.
        /// </summary>
        /// <returns>
        /// 	Always <c>null</c>, so no explicit schema validation will be performed.
        /// </returns>
        XmlSchema IXmlSerializable.GetSchema()
        {
            return null;
        }

        /// <summary>
        /// 	Reads from the supplied <see cref = "XmlReader" />.
        /// </summary>
        /// <param name = "reader">
        /// 	The <see cref = "XmlReader" /> to read.
        /// </param>
        /// <exception cref = "ArgumentNullException">
        /// 	<paramref name = "reader" /> is <c>null</c>.
        /// </exception>
        /// <exception cref = "XmlException">
        /// 	There is a syntax or format error in <paramref name = "reader" />.
        /// </exception>
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            // Attributes are read first, while the reader is still on the series element and
            // before ReadXmlCore moves it on. A missing attribute leaves the current value in
            // place, for instance the 8-frame default.
            string name = reader.GetAttribute("Name");
            if (name != null)
            {
                Name = name;
            }

            // The name variable is reused for the frame count text. XmlConvert.ToInt32 throws on
            // text that is not an integer or is out of Int32 range. The result goes through the
            // NumberOfFrames setter, so "0" is stored as 1.
            name = reader.GetAttribute("NumberOfFrames");
            if (name != null)
            {
                NumberOfFrames = XmlConvert.ToInt32(name);
            }

            // ReadXmlCore must consume the rest of the element, including its end tag, and leave
            // the reader after it, as the abstract method's contract describes.
            ReadXmlCore(reader);
        }

        /// <summary>
        /// 	Writes to the supplied <see cref = "XmlWriter" />.
        /// </summary>
        /// <param name = "writer">
        /// 	The <see cref = "XmlWriter" /> to write to.
        /// </param>
        /// <exception cref = "ArgumentNullException">
        /// 	<paramref name = "writer" /> is <c>null</c>.
        /// </exception>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // The attributes have to be written before WriteXmlCore emits any child content,
            // because XmlWriter cannot add attributes to an element once content has followed.
            writer.WriteAttributeString("Name", Name);
            writer.WriteAttributeString("NumberOfFrames", XmlConvert.ToString(NumberOfFrames));
            WriteXmlCore(writer);
        }

        #endregion

        #region IXPersistable Members

        /// <summary>
        /// 	Loads the serializable object's state from an XML storage.
        /// </summary>
        /// <param name = "st">
        /// 	The XML storage to load from.
        /// </param>
        public void LoadFromXml(IXStorage st)
        {
            // The storage element is cast with as, so a storage whose element is not an XElement
            // passes null on to Render3dExtensions.
            Render3dExtensions.ReadFromElement(this, st.StorageElement as System.Xml.Linq.XElement);
        }

        /// <summary>
        /// 	Saves this serializable object's state into an XML storage.
        /// </summary>
        /// <param name = "st">
        /// 	The XML storage to save into.
        /// </param>
        public void SaveToXml(IXStorage st)
        {
            Render3dExtensions.WriteToElement(this, st.StorageElement as System.Xml.Linq.XElement);
        }

        #endregion

        /// <summary>
        /// 	Called when the value of the <see cref = "NumberOfFrames" /> property has changed.
        /// </summary>
        /// <param name = "oldValue">
        /// 	The previous value.
        /// </param>
        /// <param name = "newValue">
        /// 	The new value.
        /// </param>
        protected virtual void OnNumberOfFramesChanged(int oldValue, int newValue)
        {
            // Overrides that react to a frame count change must call the base method to keep the
            // NumberOfFrames notification.
            OnPropertyChanged("NumberOfFrames");
        }

        /// <summary>
        /// 	Called when the value of the <see cref = "IsPreviewEnabled" /> property has changed.
        /// </summary>
        protected virtual void OnIsPreviewEnabledChanged()
        {
            OnPropertyChanged("IsPreviewEnabled");
        }
    }
}
