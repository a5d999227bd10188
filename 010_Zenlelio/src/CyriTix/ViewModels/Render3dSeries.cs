/*
 * Base for the animation series kinds. It holds the name, frame count, preview and ready flags, an
 * optional fixed output resolution and the render mode, and raises change notifications for them.
 * XML reading and writing handle the shared Name and NumberOfFrames attributes, then hand the
 * reader or writer to ReadXmlCore or WriteXmlCore. Subclasses write their own wrapping element and
 * provide Clone. The storage load and save members go through the storage's XElement.
 */
namespace CyriTix.ViewModels
{
    using Zenlelio.Micro;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Xml;
    using System.Xml.Serialization;

    using Zenlelio.Micro.Reflection;

    public abstract class Render3dSeries : LightweightViewModelBase, IXPersistable, IXmlSerializableElement, IXmlSerializable, ICloneable
    {
        private bool isPreviewEnabled;
        private bool isReady;
        private string name;
        private Render3dMode renderMode;
        private Size? outputSize;

        [CanBeNull]
        public string Name
        {
            get
            {
                return this.name;
            }

            set
            {
                var before = this.Name;
                var after = value;
                // Both Name and LocalizedName are raised, since the localized name is derived from
                // Name.
                if (before != after)
                {
                    this.name = after;
                    this.OnPropertyChanged("Name");
                    this.OnPropertyChanged("LocalizedName");
                }
            }
        }

        [NotNull]
        public string LocalizedName
        {
            get
            {
                // Builds a resource key from the name with all whitespace removed and falls back
                // to the name itself. Example: a null or empty name uses Render series and gives
                // the key Render3dSeries_Renderseries; Start/Stop gives Render3dSeries_Start/Stop.
                var displayName = string.IsNullOrEmpty(this.Name) ? "Render series" : this.Name;
                return Localizer.Instance.GetString("Render3dSeries_" + Regex.Replace(displayName, @"\s", string.Empty), displayName);
            }
        }

        public bool IsPreviewEnabled
        {
            get
            {
                return this.isPreviewEnabled;
            }

            set
            {
                var before = this.IsPreviewEnabled;
                var after = value;
                if (before != after)
                {
                    this.isPreviewEnabled = after;
                    // The notification is raised by the virtual hook, so an override that skips
                    // the base call also drops the IsPreviewEnabled notification.
                    this.OnIsPreviewEnabledChanged();
                }
            }
        }

        /// <summary>
        /// Defaults to 30 frames.
        /// </summary>
        private int numberOfFrames = 30;

        public int NumberOfFrames
        {
            get { return this.numberOfFrames; }

            set
            {
                int before = this.NumberOfFrames;
                // Values below one are clamped, so 0 or -5 become 1 and the frame count never
                // drops below one.
                int after = Math.Max(value, 1);
                if(before != after)
                {
                    this.numberOfFrames = after;
                    this.OnNumberOfFramesChanged(before, after);
                }
            }
        }

        public bool IsReady
        {
            get
            {
                return this.isReady; 
            }

            // IsPreviewReady is raised too, because by default it is derived from IsReady.
            protected set
            {
                var oldValue = this.IsReady;
                var newValue = value;
                if (newValue != oldValue)
                {
                    this.isReady = newValue;
                    this.OnPropertyChanged("IsReady");
                    this.OnPropertyChanged("IsPreviewReady");
                }
            }
        }

        public virtual bool IsPreviewReady
        {
            get { return this.IsReady; }
        }

        public Size? FixedResolution
        {
            get { return this.outputSize; }
            set
            {
                var after = value;
                var before = this.outputSize;
                // Changes only when exactly one side is null or both hold different sizes; two
                // nulls or two equal sizes raise nothing.
                if (after.HasValue != before.HasValue || // one value is null, the other not
                    (after.HasValue && after.GetValueOrDefault() != before.GetValueOrDefault())) // both have a value
                {
                    this.outputSize = value;
                    this.OnPropertyChanged("FixedResolution");
                }
            }
        }

        /// <summary>
        /// Unlike the other properties, this raises no PropertyChanged. Subclasses react through
        /// OnRenderModeChanged, which does nothing here.
        /// </summary>
        internal Render3dMode RenderMode
        {
            get
            {
                return this.renderMode;
            }

            set
            {
                var oldValue = this.RenderMode;
                var newValue = value;
                if (oldValue != newValue)
                {
                    this.renderMode = newValue;
                    this.OnRenderModeChanged(oldValue, newValue);
                }
            }
        }

        public override string ToString()
        {
            return this.LocalizedName;
        }

        #region IXmlSerializable Members

        System.Xml.Schema.XmlSchema IXmlSerializable.GetSchema()
        {
            return null;
        }

        public void ReadXml([NotNull] XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }
            // Attributes are read while the reader is still on the series element, before
            // ReadXmlCore moves it. Missing attributes keep the current values.
            var name = reader.GetAttribute("Name");
            if (name != null)
            {
                this.Name = name;
            }

            var numberOfFrames = reader.GetAttribute("NumberOfFrames");
            if (numberOfFrames != null)
            {
                // XmlConvert.ToInt32 throws on text that is not an integer, and the setter clamps
                // the parsed value to at least one.
                this.NumberOfFrames = XmlConvert.ToInt32(numberOfFrames);
            }

            this.ReadXmlCore(reader);
        }

        public void WriteXml([NotNull] XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // The shared attributes must be written before WriteXmlCore adds any child content. A
            // null Name is written as an empty attribute and reads back as an empty string, which
            // LocalizedName treats like null.
            writer.WriteAttributeString("Name", this.Name);
            writer.WriteAttributeString("NumberOfFrames", System.Xml.XmlConvert.ToString(this.NumberOfFrames));
            this.WriteXmlCore(writer);
        }
        #endregion
        #region IXmlSerializableElement members

        public abstract void WriteElement([NotNull] System.Xml.XmlWriter writer);

        #endregion
        #region IXStorable members

        public void LoadFromXml([NotNull] IXStorage st)
        {
            if (st == null)
            {
                throw new ArgumentNullException("st");
            }

            this.ReadFromElement(st.StorageElement as System.Xml.Linq.XElement);
        }

        public void SaveToXml([NotNull] IXStorage st)
        {
            if (st == null)
            {
                throw new ArgumentNullException("st");
            }

            this.WriteToElement(st.StorageElement as System.Xml.Linq.XElement);
        }
        #endregion
        #region ICloneable Members

        public abstract Render3dSeries Clone();

        /// <summary>
        /// The explicit ICloneable implementation returns the typed Clone of the concrete subclass.
        /// </summary>
        object ICloneable.Clone()
        {
            return this.Clone();
        }

        #endregion
        #region Protected methods

        protected abstract void ReadXmlCore([NotNull] System.Xml.XmlReader reader);

        protected abstract void WriteXmlCore([NotNull] System.Xml.XmlWriter writer);

        internal virtual void OnRenderModeChanged(Render3dMode oldValue, Render3dMode newValue)
        {
        }

        protected virtual void OnNumberOfFramesChanged(int oldValue, int newValue)
        {
            // Overrides must call this base method to keep the NumberOfFrames notification.
            this.OnPropertyChanged("NumberOfFrames");
        }

        protected virtual void OnIsPreviewEnabledChanged()
        {
            this.OnPropertyChanged("IsPreviewEnabled");
        }
        #endregion
    }
}
