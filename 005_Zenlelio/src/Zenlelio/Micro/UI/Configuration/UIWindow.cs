/*
 * Describes a window by key, header, source, modality, resize mode, size and whether several
 * instances may exist. Values come from the constructors, from Initialize reading a ConfigNode, or
 * from Merge with another description. All constructors and Initialize go through Init, which
 * overwrites every field. UIWindowCollection holds these descriptions keyed by Key, and its
 * Initialize rebuilds it with one UIWindow per child node.
 */
using System;
using System.Xml.Serialization;
using System.Windows;
using Zenlelio.Micro.Interface;
using Zenlelio.Micro.Core;

namespace Zenlelio.Micro.UI.Configuration
{
    [Serializable()]
    public class UIWindow : IZisConfigure
    {
        private string key;
        private string header;
        private string source;
        /// <summary>
        /// These are the values the parameterless constructor leaves: modal, a NaN size, no
        /// multiple instances, and ResizeMode's default enum value.
        /// </summary>
        private bool modal = true;
        private ResizeMode resizeMode;
        /// <summary>
        /// NaN marks an unset size; NaN never equals itself, so test it with double.IsNaN rather
        /// than ==.
        /// </summary>
        private double width = Double.NaN;
        private double height = Double.NaN;
        private bool allowMultipleInstances = false;

        private ConfigNode configNode = new ConfigNode();

        internal void Init(string key, string header, string source, bool modal, ResizeMode resizeMode, double width, double height, bool allowMultipleInstances)
        {
            this.key = key;
            this.header = header;
            this.source = source;
            this.modal = modal;
            this.resizeMode = resizeMode;
            this.width = width;
            this.height = height;
            this.allowMultipleInstances = allowMultipleInstances;
        }

        // Default constructor
        public UIWindow()
        {
        }


        // Constructors with different parameter sets
        public UIWindow(string key)
        {
            // The shorter constructors fill the rest with modal true, ResizeMode.NoResize, NaN
            // width and height, and no multiple instances.
            Init(key, null, null, true, ResizeMode.NoResize, Double.NaN, Double.NaN, false);
        }

        public UIWindow(string key, string header)
        {
            Init(key, header, null, true, ResizeMode.NoResize, Double.NaN, Double.NaN, false);
        }

        public UIWindow(string key, string header, string source)
        {
            Init(key, header, source, true, ResizeMode.NoResize, Double.NaN, Double.NaN, false);
        }

        public UIWindow(string key, string header, string source, bool modal)
        {
            Init(key, header, source, modal, ResizeMode.NoResize, Double.NaN, Double.NaN, false);
        }

        public UIWindow(string key, string header, string source, bool modal, ResizeMode resizeMode)
        {
            Init(key, header, source, modal, resizeMode, Double.NaN, Double.NaN, false);
        }

        public UIWindow(string key, string header, string source, bool modal, ResizeMode resizeMode, double width, double height)
        {
            Init(key, header, source, modal, resizeMode, width, height, false);
        }

        public UIWindow(string key, string header, string source, bool modal, ResizeMode resizeMode, double width, double height, bool allowMultipleInstances)
        {
            Init(key, header, source, modal, resizeMode, width, height, allowMultipleInstances);
        }


        // Properties
        [XmlAttribute]
        public string Key
        {
            get { return key; }
            set { key = value; }
        }

        public override string ToString()
        {
            return key;
        }

        [XmlAttribute]
        public string Header
        {
            // Falls back to Key when no header is set, so it returns null only when both are null.
            get { if (header == null) return this.Key; return header; }
            set { header = value; }
        }
        [XmlAttribute]
        public string Source
        {
            get { return source; }
            set { source = value; }
        }
        [XmlAttribute]
        public bool Modal
        {
            get { return modal; }
            set { modal = value; }
        }
        [XmlAttribute]
        public ResizeMode ResizeMode
        {
            get { return resizeMode; }
            set { resizeMode = value; }
        }
        [XmlAttribute]
        public bool AllowMultipleInstances
        {
            get { return allowMultipleInstances; }
            set { allowMultipleInstances = value; }
        }
        [XmlAttribute]
        public double Width
        {
            get { return width; }
            set { width = value; }
        }
        [XmlAttribute]
        public double Height
        {
            get { return height; }
            set { height = value; }
        }


        /// <summary>
        /// Because Header falls back to other's Key, an other that has only a key still replaces
        /// this header with that key. Source is taken only when non-null, but modal, width and
        /// height are always copied, so an other with a NaN size resets this one's size. Key,
        /// resize mode and AllowMultipleInstances are left untouched, and other must not be null.
        /// </summary>
        public void Merge(UIWindow other)
        {
            // Now to merge any missing values from other source.
            if (other.Header != null) header = other.Header;
            if (other.Source != null) source = other.Source;
            modal = other.Modal;
            width = other.Width;
            height = other.Height;
        }



        public object GetConfigNode()
        {
            return configNode;
        }

        public void Initialize(object configNode)
        {
            // A null or non-ConfigNode argument leaves the field null and keeps the current
            // values.
            this.configNode = configNode as ConfigNode;
            if (this.configNode == null)
            {
                return;
            }
            // Enum.Parse ignores case, so "canresize" gives CanResize. It throws
            // ArgumentNullException when the "ResizeMode" value is missing and ArgumentException
            // when the value names no member, and in either case no field is set.
            Init
            (
                this.configNode.Key,
                 this.configNode.GetStringValue("Header"),
                 this.configNode.GetStringValue("Source"),
                 this.configNode.GetBoolValue("Modal"),
                 (ResizeMode)Enum.Parse(typeof(ResizeMode), this.configNode.GetStringValue("ResizeMode"), true),
                 this.configNode.GetDoubleValue("Width"),
                 this.configNode.GetDoubleValue("Height"),
                 this.configNode.GetBoolValue("AllowMultipleInstances")
            );
        }

    } // class UIWindow


    [Serializable()]
    public class UIWindowCollection : System.Collections.ObjectModel.KeyedCollection<string, UIWindow>, IZisConfigure
    {
        private ConfigNode configNode = new ConfigNode();

        /// <summary>
        /// A window's key is its lookup key, so two windows with the same key cannot both be added.
        /// </summary>
        protected override string GetKeyForItem(UIWindow item)
        {
            return item.Key;
        }

        public object GetConfigNode()
        {
            return configNode;
        }

        public void Initialize(object configNode)
        {
            // Clearing first makes Initialize replace the contents; a null node or one without
            // children leaves the collection empty.
            this.Clear();
            this.configNode = configNode as ConfigNode;
            if (this.configNode == null || this.configNode.ChildNodes == null)
            {
                return;
            }
            foreach (ConfigNode childConfigNode in this.configNode.ChildNodes)
            {
                UIWindow window = new UIWindow();
                window.Initialize(childConfigNode);
                // Throws ArgumentException on a duplicate key, and the windows added before that
                // stay in place.
                this.Add(window);
            }
        }

    } // class UIWindowCollection
}
